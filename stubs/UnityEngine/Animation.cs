// Stand-in for the Unity engine (a host that is not rebuilt): legacy animation of component
// properties along curves, with events called by function name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AnimationCurve
	{
		readonly float t0, v0, t1, v1;
		AnimationCurve(float t0, float v0, float t1, float v1) { this.t0 = t0; this.v0 = v0; this.t1 = t1; this.v1 = v1; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(timeStart, valueStart, timeEnd, valueEnd);
		}

		internal float end { get { return t1; } }

		public float Evaluate(float time)
		{
			if (time >= t1) return v1;
			if (time <= t0) return v0;
			return v0 + (v1 - v0) * (time - t0) / (t1 - t0);
		}
	}

	public class AnimationEvent
	{
		public string functionName;
		public float time;
	}

	public class AnimationClip : Object
	{
		internal readonly List<KeyValuePair<Type, KeyValuePair<string, AnimationCurve>>> curves = new List<KeyValuePair<Type, KeyValuePair<string, AnimationCurve>>>();
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
		public bool legacy { get; set; }

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			curves.Add(new KeyValuePair<Type, KeyValuePair<string, AnimationCurve>>(type, new KeyValuePair<string, AnimationCurve>(propertyName, curve)));
		}

		public void AddEvent(AnimationEvent evt) { events.Add(evt); }

		public float length
		{
			get { return Math.Max(curves.Select(c => c.Value.Value.end).DefaultIfEmpty(0).Max(), events.Select(e => e.time).DefaultIfEmpty(0).Max()); }
		}
	}

	/// <summary>
	/// Plays one clip at a time, once: each frame the curves set their properties and the events whose
	/// time has come are sent to the object; at the clip's end it stops.
	/// </summary>
	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		AnimationClip playing;
		float time, previous;

		public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }

		public bool Play(string animation)
		{
			if (!clips.TryGetValue(animation, out playing)) return false;
			time = 0;
			previous = -1;
			return true;
		}

		internal void advance()
		{
			AnimationClip clip = playing;
			if (clip == null) return;
			if (previous >= 0) time += Time.deltaTime;
			float length = clip.length;
			if (time > length) time = length;
			foreach (var curve in clip.curves)
			{
				Component target = gameObject.GetComponent(curve.Key);
				if (target != null) setProperty(target, curve.Value.Key, curve.Value.Value.Evaluate(time));
			}
			float from = previous;
			previous = time;
			if (time >= length) playing = null;
			foreach (AnimationEvent evt in clip.events.Where(e => e.time > from && e.time <= time).ToList())
				gameObject.SendMessage(evt.functionName);
		}

		/// <summary>
		/// Sets a property path such as "m_AnchoredPosition.x", "m_Color.a", "localPosition.y" or
		/// "fillPercent": the serialized name maps to the property of the same name without "m_".
		/// </summary>
		static void setProperty(Component target, string path, float value)
		{
			string[] parts = path.Split('.');
			string member = parts[0].StartsWith("m_") ? char.ToLowerInvariant(parts[0][2]) + parts[0].Substring(3) : parts[0];
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
			PropertyInfo property = target.GetType().GetProperty(member, flags);
			FieldInfo field = property == null ? target.GetType().GetField(member, flags) : null;
			object current = property != null ? property.GetValue(target, null) : field.GetValue(target);
			object next = value;
			if (parts.Length > 1)
			{
				FieldInfo part = current.GetType().GetField(parts[1]);
				part.SetValue(current, value);
				next = current;
			}
			if (property != null) property.SetValue(target, next, null);
			else field.SetValue(target, next);
		}
	}
}
