/*
 * Plays one-off legacy clips that tween a single float property on a GameObject and runs a
 * callback when the clip ends. Each public helper names a component type and a serialized property
 * path, and the two private animate overloads turn a speed into a duration and then build the
 * clip. Each run adds or reuses an Animation and an AnimationEventReciever; the receiver holds the
 * callback and, at the clip's final event, removes both components.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AnimationUtil
{
	private const float DefaultSpeed = 3000f;
	
	public static void transformY(GameObject go, float from, float to, Action action = null, float speed = DefaultSpeed)
	{		
		animate(go, typeof(Transform), "localPosition.y", from, to, action, speed);
	}
	public static void transformY(GameObject go, float from, float to, float duration, Action action = null)
	{
		animate(go, typeof(Transform), "localPosition.y", from, to, duration, action);
	}
	
	public static void anchorX(GameObject go, float from, float to, Action action = null, float speed = DefaultSpeed)
	{
		animate(go, typeof(RectTransform), "m_AnchoredPosition.x", from, to, action, speed);
	}
	public static void anchorY(GameObject go, float from, float to, Action action = null, float speed = DefaultSpeed)
	{
		animate(go, typeof(RectTransform), "m_AnchoredPosition.y", from, to, action, speed);
	}
	public static void anchorY(GameObject go, float from, float to, float duration, Action action = null)
	{
		animate(go, typeof(RectTransform), "m_AnchoredPosition.y", from, to, duration, action);
	}
	
	public static void offsetY(GameObject go, float from, float to, float duration, Action action = null)
	{
		animate(go, typeof(RectTransform), "m_offsetMin.y", from, to, duration, action);
	}

	public static void fillPercent(CircleGraphic go, float duration, Action action = null)
	{
		animate(go.gameObject, typeof(CircleGraphic), "fillPercent", 0, 1, duration, action);
	}	
		
	/// <summary>
	/// Note the argument order: duration comes before from and to, unlike the other helpers.
	/// </summary>
	public static void alpha(GameObject go, float duration, float from, float to, Action action = null)
	{
		animate(go, typeof(Image), "m_Color.a", from, to, duration, action);
	}
	
	/// <summary>
	/// Duration is distance over speed in units per second, e.g. from 0 to 1500 at the default 3000
	/// gives 0.5 s.
	/// </summary>
	private static void animate(GameObject go, System.Type type, string name, float from, float to,  Action action, float speed)
	{
		animate (go, type, name, from, to, Mathf.Abs (from-to)/speed, action);
	}
	private static void animate(GameObject go, System.Type type, string name, float from, float to, float duration, Action action)
	{
		Animation animation = go.GetComponent<Animation>();
		if(animation == null){
			animation = go.AddComponent<Animation>();
		}
		
		AnimationEventReciever receiver = go.GetComponent<AnimationEventReciever>();
		if(receiver == null){
			receiver = go.AddComponent<AnimationEventReciever>();	
		}
		
		// The receiver keeps one action, so a new call before the last clip ends replaces its
		// callback.
		receiver.setAnimationCompleteAction(animation, action);
		
		
		AnimationCurve aCurve = AnimationCurve.Linear(0, from, duration, to);
		AnimationClip clip = new AnimationClip();



		// The event at the clip's end time invokes the receiver method by name, which runs the
		// callback and cleans up.
		AnimationEvent evt = new AnimationEvent ();
		evt.functionName = receiver.CompleteEventName;
		evt.time = duration;
		clip.AddEvent (evt);

		// The legacy Animation component plays only legacy clips; the empty path targets the
		// GameObject itself.
		clip.legacy = true;
		clip.SetCurve (string.Empty, type, name, aCurve);
		// The clip is stored under the property path, so calls on the same property reuse that
		// name.
		animation.AddClip (clip, name);
		animation.Play (name);
	}
	
	public static void scale(GameObject go, float from, float to, float speed = DefaultSpeed, Action action = null)
	{
		Animation animation = go.GetComponent<Animation>();
		if(animation == null){
			animation = go.AddComponent<Animation>();
		}
		AnimationEventReciever receiver = go.GetComponent<AnimationEventReciever>();
		if(receiver == null){
			receiver = go.AddComponent<AnimationEventReciever>();	
		}
		
		receiver.setAnimationCompleteAction(animation, action);
		
		// This clip always lasts 3 seconds and tweens the width in m_SizeDelta.x.
		float time = 3;
		AnimationCurve aCurve = AnimationCurve.Linear(0, from, time, to);
		AnimationClip clip = new AnimationClip();
		
		AnimationEvent evt = new AnimationEvent();
		evt.functionName = receiver.CompleteEventName;
		evt.time = time;
		clip.AddEvent(evt);
		
		
		clip.legacy = true;
		clip.SetCurve(string.Empty, typeof(RectTransform), "m_SizeDelta.x", aCurve);
		animation.AddClip(clip, "scale");
		animation.Play("scale");
	}

	public static void done()
	{
		Debug.Log ("done");
	}
}
