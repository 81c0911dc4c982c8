// Stand-in for the Unity engine (a host that is not rebuilt): objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>Base of engine objects; a destroyed object equals null and is false in a test.</summary>
	public class Object
	{
		[SerializeField] string m_Name;
		internal bool m_destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		static bool alive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
		public static implicit operator bool(Object o) { return alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (!alive(a) || !alive(b)) return !alive(a) && !alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && !alive(this)); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Engine.destroyLater(obj); }
		/// <summary>
		/// Has an empty body in this stub, while Unity keeps the given object alive through later
		/// scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.instantiate(original); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (Component c in Engine.liveComponents())
				if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		[SerializeField] bool m_IsActive = true;
		internal bool m_isAsset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.register(m_transform);
			foreach (Type t in components)
				if (t != typeof(RectTransform)) AddComponent(t);
		}

		internal GameObject(bool bare) { }

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_IsActive; } }
		public bool activeInHierarchy { get { return m_IsActive && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); } }
		internal bool inScene { get { return !m_transform.root.gameObject.m_isAsset && !m_destroyed; } }

		internal void SetActiveRaw(bool value) { m_IsActive = value; }

		/// <summary>
		/// Switching an object off only clears the flag in this stub, while Unity also calls
		/// OnDisable on the behaviours that were active.
		/// </summary>
		public void SetActive(bool value)
		{
			if (m_IsActive == value) return;
			m_IsActive = value;
			if (value && activeInHierarchy && inScene) Engine.wake(this, true);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && !(m_transform is RectTransform))
			{
				RectTransform rt = new RectTransform();
				rt.m_gameObject = this;
				rt.adopt(m_transform);
				m_components[m_components.IndexOf(m_transform)] = rt;
				m_transform.m_destroyed = true;
				m_transform = rt;
				Engine.register(rt);
				return rt;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			Engine.register(c);
			if (inScene && activeInHierarchy) Engine.awake(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			return null;
		}

		public T[] GetComponents<T>() { return m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray(); }

		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
				received |= Engine.call(c, methodName, value == null ? new object[0] : new[] { value }, true);
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken, m_started;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public void SendMessage(string methodName, object value = null) { m_gameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			// Setting false only clears the flag in this stub, while Unity also calls OnDisable on
			// a behaviour that was active and enabled.
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (value && m_awoken && isActiveAndEnabled) Engine.call(this, "OnEnable", new object[0], false);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && !m_destroyed && m_gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.startCoroutine(this, routine); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] Vector3 m_LocalScale = new Vector3(1, 1, 1);

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		public Transform parent { get { return m_parent; } set { SetParent(value); } }
		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		/// <summary>No world space is computed here, so the local values are kept either way.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = parent;
			if (parent != null) parent.m_children.Add(this);
			if (gameObject.inScene && gameObject.activeInHierarchy) Engine.wake(gameObject);
		}

		public void SetAsLastSibling()
		{
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Add(this);
		}

		/// <summary>Finds a child by name, or by a path of names joined with '/'.</summary>
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.m_children.FirstOrDefault(c => c.gameObject.name == part && !c.m_destroyed);
				if (t == null) return null;
			}
			return t;
		}

		internal void adopt(Transform old)
		{
			m_LocalPosition = old.m_LocalPosition; m_LocalRotation = old.m_LocalRotation; m_LocalScale = old.m_LocalScale;
			m_parent = old.m_parent;
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
			m_children.AddRange(old.m_children);
			foreach (Transform c in m_children) c.m_parent = this;
		}
	}

	/// <summary>
	/// A UI transform. Its rect follows from the parent's rect, the anchors and sizeDelta; a root
	/// (such as the canvas) is as big as its sizeDelta.
	/// </summary>
	public class RectTransform : Transform
	{
		[SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] Vector2 m_AnchoredPosition;
		[SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		public Vector2 offsetMin
		{
			get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		public Rect rect
		{
			get
			{
				RectTransform parentRect = m_parent as RectTransform;
				Vector2 size = parentRect == null ? m_SizeDelta : Vector2.Scale(parentRect.rect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
}
