// Stand-in for the Unity engine (a host that is not rebuilt): the frame loop that the host drives,
// object lifetimes, cloning and coroutines. Engine is the stand-in's own small API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly object sync = new object();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static Thread mainThread = Thread.CurrentThread;
		static readonly MainThreadContext mainContext = new MainThreadContext();

		/// <summary>The size a root canvas takes when the host does not set one.</summary>
		public static Vector2 screenSize = new Vector2(1080, 1920);

		public static bool isMainThread { get { return Thread.CurrentThread == mainThread; } }

		/// <summary>Runs one frame: Start, Update, coroutines, animations, end of frame, destroys.</summary>
		public static void Step(float deltaTime = 1f / 60f)
		{
			mainThread = Thread.CurrentThread;
			if (SynchronizationContext.Current != mainContext) SynchronizationContext.SetSynchronizationContext(mainContext);
			Time.advance(deltaTime);
			Input.beginFrame();
			Component[] all = liveComponents();
			foreach (Component c in all)
				if (!c.m_started && c.m_awoken && active(c))
				{
					c.m_started = true;
					call(c, "Start", new object[0], false);
				}
			foreach (Component c in all)
				if (c.m_started && active(c)) call(c, "Update", new object[0], false);
			mainContext.run();
			tickCoroutines(false);
			foreach (Component c in liveComponents())
				if (c is Animation && active(c)) guard(((Animation)c).advance);
			tickCoroutines(true);
			flushDestroys();
		}

		/// <summary>Runs frames of the given length until the seconds have passed.</summary>
		public static void Run(float seconds, float deltaTime = 0.05f)
		{
			for (float t = 0; t < seconds - 1e-4f; t += deltaTime) Step(deltaTime);
		}

		/// <summary>Runs frames until the condition holds; false when the seconds ran out first.</summary>
		public static bool RunUntil(Func<bool> condition, float seconds = 10f, float deltaTime = 0.05f)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.UtcNow > end) return false;
				Step(deltaTime);
				Thread.Sleep(2);
			}
			return true;
		}

		/// <summary>Destroys every object in the scene, as unloading it would.</summary>
		public static void Reset()
		{
			for (int pass = 0; pass < 3; pass++)
			{
				foreach (Component c in liveComponents().Where(c => c.m_gameObject.m_transform.m_parent == null))
					destroyLater(c.gameObject);
				flushDestroys();
			}
			lock (sync) coroutines.Clear();
			Input.reset();
		}

		/// <summary>Marks an object tree as an asset (a prefab): it is cloned, but never runs.</summary>
		public static GameObject MakeAsset(GameObject go)
		{
			go.m_isAsset = true;
			return go;
		}

		public static void RegisterResource(string path, Object obj) { lock (sync) resources[path] = obj; }
		internal static Object resource(string path) { lock (sync) { Object o; resources.TryGetValue(path, out o); return o; } }

		internal static void register(Component c) { lock (sync) components.Add(c); }

		internal static Component[] liveComponents()
		{
			lock (sync) return components.Where(c => !c.m_destroyed && c.m_gameObject.inScene).ToArray();
		}

		static bool active(Component c)
		{
			if (c.m_destroyed) return false;
			Behaviour b = c as Behaviour;
			return b != null ? b.isActiveAndEnabled : c.gameObject.activeInHierarchy;
		}

		internal static void awake(Component c)
		{
			if (c.m_awoken) return;
			c.m_awoken = true;
			call(c, "Awake", new object[0], false);
			if (active(c)) call(c, "OnEnable", new object[0], false);
		}

		/// <summary>
		/// Wakes every component of an object tree that is active and not awake yet; on activation
		/// (enable), the awake ones that are enabled get OnEnable again.
		/// </summary>
		internal static void wake(GameObject go, bool enable = false)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_components.ToArray()) {
				if (enable && c.m_awoken && active(c)) call(c, "OnEnable", new object[0], false);
				else awake(c);
			}
			foreach (Transform child in go.transform.m_children.ToArray()) wake(child.gameObject, enable);
		}

		/// <summary>Calls a method by name on a component; exceptions are logged, as the engine does.</summary>
		internal static bool call(Component c, string name, object[] args, bool anyArity)
		{
			MethodInfo m = find(c.GetType(), name, args.Length, anyArity);
			if (m == null) return false;
			object[] pass = m.GetParameters().Length == args.Length ? args : new object[0];
			guard(() => m.Invoke(c, pass));
			return true;
		}

		static MethodInfo find(Type type, string name, int arity, bool anyArity)
		{
			string key = type.FullName + "." + name + "/" + arity + anyArity;
			lock (sync)
			{
				MethodInfo found;
				if (methods.TryGetValue(key, out found)) return found;
				for (Type t = type; t != null && found == null; t = t.BaseType)
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && (m.GetParameters().Length == arity || (anyArity && m.GetParameters().Length == 0)))
						.OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
				methods[key] = found;
				return found;
			}
		}

		internal static void guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}

		#region destroy
		internal static void destroyLater(Object obj)
		{
			if (ReferenceEquals(obj, null)) return;
			lock (sync) if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
		}

		static void flushDestroys()
		{
			Object[] queue;
			lock (sync) { queue = destroyQueue.ToArray(); destroyQueue.Clear(); }
			foreach (Object o in queue)
			{
				if (o.m_destroyed) continue;
				if (o is GameObject) destroyTree((GameObject)o);
				else if (o is Transform) destroyTree(((Transform)o).gameObject);
				else if (o is Component) destroyComponent((Component)o);
				else o.m_destroyed = true;
			}
			lock (sync) components.RemoveAll(c => c.m_destroyed);
		}

		static void destroyTree(GameObject go)
		{
			if (go.m_destroyed) return;
			foreach (Transform child in go.transform.m_children.ToArray()) destroyTree(child.gameObject);
			foreach (Component c in go.m_components.ToArray()) destroyComponent(c);
			go.transform.SetParent(null, false);
			go.m_destroyed = true;
		}

		static void destroyComponent(Component c)
		{
			if (c.m_destroyed) return;
			if (c.m_awoken) call(c, "OnDestroy", new object[0], false);
			c.m_destroyed = true;
			if (!(c is Transform)) c.m_gameObject.m_components.Remove(c);
			stopCoroutines(c);
		}
		#endregion

		#region instantiate
		/// <summary>
		/// Clones an object tree: each component gets its serialized fields (public or marked
		/// SerializeField) copied, and references into the original tree point at the clone's parts.
		/// </summary>
		internal static Object instantiate(Object original)
		{
			GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = cloneTree(source, null, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component) copyFields(pair.Key, pair.Value, map);
			wake(clone);
			return map[original];
		}

		static GameObject cloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(true);
			go.name = source.name;
			map[source] = go;
			foreach (Component c in source.m_components)
			{
				if (c.m_destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_gameObject = go;
				go.m_components.Add(copy);
				if (c is Transform) go.m_transform = (Transform)copy;
				map[c] = copy;
			}
			go.m_transform.m_parent = parent;
			if (parent != null) parent.m_children.Add(go.m_transform);
			foreach (Transform child in source.transform.m_children)
				if (!child.m_destroyed) cloneTree(child.gameObject, go.m_transform, map);
			go.SetActiveRaw(source.activeSelf);
			foreach (Component c in go.m_components) register(c);
			return go;
		}

		static void copyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (serialized(f)) f.SetValue(to, copyValue(f.GetValue(from), map));
		}

		static bool serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return serializable(f.FieldType);
		}

		static bool serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0]);
			// A Dictionary is marked serializable, so a Dictionary field is copied when cloned
			// here; Unity never serializes dictionaries.
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object copyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			Object unityObject = value as Object;
			if (!ReferenceEquals(unityObject, null))
			{
				Object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(copyValue(array.GetValue(i), map), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(copyValue(item, map));
				return copy;
			}
			if (value.GetType().IsValueType) return value;
			object clone = Activator.CreateInstance(value.GetType(), true);
			copyFields(value, clone, map);
			return clone;
		}
		#endregion

		#region coroutines
		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			lock (sync) coroutines.Add(co);
			resume(co);
			return co;
		}

		internal static void stopCoroutines(Component owner)
		{
			lock (sync) foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner)) co.done = true;
		}

		static void tickCoroutines(bool endOfFrame)
		{
			Coroutine[] all;
			lock (sync) all = coroutines.ToArray();
			foreach (Coroutine co in all)
			{
				if (co.done) continue;
				if (co.owner.m_destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
				if (co.ready(endOfFrame)) resume(co);
			}
			lock (sync) coroutines.RemoveAll(c => c.done);
		}

		static void resume(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; return; }
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.LogException(e);
				return;
			}
			object wait = co.routine.Current;
			IEnumerator nested = wait as IEnumerator;
			co.wait(nested != null ? startCoroutine(co.owner, nested) : wait);
		}
		#endregion
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal volatile bool done;
		object waitingOn;
		int frame;
		float until;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

		internal void wait(object on)
		{
			waitingOn = on;
			frame = Time.frameCount;
			WaitForSeconds seconds = on as WaitForSeconds;
			if (seconds != null) until = Time.time + seconds.seconds;
		}

		internal bool ready(bool endOfFrame)
		{
			if (waitingOn is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (waitingOn is WaitForSeconds) return Time.time >= until - 1e-5f;
			if (waitingOn is WWW) return ((WWW)waitingOn).isDone;
			if (waitingOn is Coroutine) return ((Coroutine)waitingOn).done;
			// Any other yielded value waits one frame, as null does; Unity instead waits until an
			// AsyncOperation is done.
			return Time.frameCount > frame;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
