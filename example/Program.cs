using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: does the host's part, as the engine does when the app opens. Usage:
/// Example.exe SERVER_ADDRESS DATA_FOLDER [SECONDS]; without SECONDS it runs until its input closes.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length < 2) {
			Console.Error.WriteLine("usage: Example.exe SERVER_ADDRESS DATA_FOLDER [SECONDS]");
			return 2;
		}
		NetworkManager.serverAddress = args[0].TrimEnd('/');
		Directory.CreateDirectory(args[1]);
		Application.persistentDataPath = Path.GetFullPath(args[1]);
		Application.streamingAssetsPath = Application.persistentDataPath;
		bool running = true;
		if (args.Length > 2) {
			float seconds = float.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture);
			new Timer(_ => running = false, null, (int)(seconds * 1000), Timeout.Infinite);
		} else {
			new Thread(() => { while (Console.In.ReadLine() != null) { } running = false; }) { IsBackground = true }.Start();
		}

		MainScene scene = MainScene.Build();
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		string shown = null;
		while (running) {
			double now = clock.Elapsed.TotalSeconds;
			Engine.Step((float)(now - last));
			last = now;
			GameObject current = scene.navigation.m_currentScreenGameObject;
			if (current && current.name != shown) {
				shown = current.name;
				UnityEngine.Debug.Log("Screen shown: " + shown);
			}
			Thread.Sleep(16);
		}
		Engine.Reset();
		return 0;
	}
}
