// Stand-in for the Unity engine (a host that is not rebuilt): time, input, logging, application
// settings, resources, and the renderer and Java calls that do nothing here but log.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }

		internal static void advance(float dt)
		{
			deltaTime = dt;
			time += dt;
			frameCount++;
		}
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

	/// <summary>Mouse and keys as the host sets them (SetMouse, PressKey) for the next frame.</summary>
	public static class Input
	{
		static bool s_pressed, s_wasPressed, s_nextPressed;
		static Vector3 s_position, s_nextPosition;
		static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>(), s_nextKeys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return s_position; } }
		public static bool GetMouseButton(int button) { return button == 0 && s_pressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_pressed && !s_wasPressed; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !s_pressed && s_wasPressed; }
		public static bool GetKeyDown(KeyCode key) { return s_keysDown.Contains(key); }

		public static void SetMouse(bool pressed, Vector2 position) { s_nextPressed = pressed; s_nextPosition = position; }
		public static void PressKey(KeyCode key) { lock (s_nextKeys) s_nextKeys.Add(key); }

		internal static void beginFrame()
		{
			s_wasPressed = s_pressed;
			s_pressed = s_nextPressed;
			s_position = s_nextPosition;
			s_keysDown.Clear();
			lock (s_nextKeys) { s_keysDown.UnionWith(s_nextKeys); s_nextKeys.Clear(); }
		}

		internal static void reset()
		{
			s_pressed = s_wasPressed = s_nextPressed = false;
			s_keysDown.Clear();
			lock (s_nextKeys) s_nextKeys.Clear();
		}
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static readonly object sync = new object();

		public static void Log(object message) { write(LogType.Log, message); }
		public static void LogWarning(object message) { write(LogType.Warning, message); }
		public static void LogError(object message) { write(LogType.Error, message); }
		public static void LogException(Exception exception) { write(LogType.Exception, exception); }

		static void write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (sync)
			{
				Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
				Console.Out.Flush();
			}
			Application.raise(text, type);
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		/// <summary>The app's data folder; the host sets it.</summary>
		public static string persistentDataPath { get; set; }
		/// <summary>The folder of files shipped with the app; the host sets it.</summary>
		public static string streamingAssetsPath { get; set; }
		/// <summary>The scripts run as on the phone, not in an editor.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		internal static void raise(string text, LogType type)
		{
			LogCallback callback = logMessageReceived;
			if (callback != null) callback(text, string.Empty, type);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class Resources
	{
		/// <summary>Returns what the host registered under the path (Engine.RegisterResource).</summary>
		public static Object Load(string path) { return Engine.resource(path); }
	}

	public class Material : Object { }

	public static class Graphics
	{
		/// <summary>There is no renderer here: the copy is only logged.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Debug.Log("Graphics.Blit: no renderer in the stand-in");
		}
	}

	public class AndroidJavaClass
	{
		readonly string className;
		public AndroidJavaClass(string className) { this.className = className; }

		/// <summary>There is no Java VM here: the call is only logged.</summary>
		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaClass " + className + "." + methodName + ": no Java VM in the stand-in");
		}
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Named by the scripts' usings only; nothing of it is called.</summary>
	public static class SceneManager { }
}

namespace UnityEngine.iOS
{
	/// <summary>Named by the scripts' usings only; nothing of it is called.</summary>
	public static class Device { }
}
