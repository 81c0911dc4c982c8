/*
 * Moves a RectTransform's anchoredPosition in a straight line from startPosition to endPosition
 * each frame, then calls animation_didComplete and removes itself.
 */
using UnityEngine;

public class LinearAnimation : MonoBehaviour
{
	public delegate void LinearAnimationEvent(GameObject go);
	
	public  LinearAnimationEvent animation_didComplete;
	
	private RectTransform m_rectTransform;
	
	private float m_startTime;
	private float m_duration = 5;
	
	public Vector2 startPosition;
	public Vector2 endPosition;
	
	public static LinearAnimation attachLinearAnimation(GameObject go, Vector2 startPosition, Vector2 endPosition)
	{
		LinearAnimation anim = go.GetComponent<LinearAnimation>();
		if(anim == null){
			anim = go.AddComponent<LinearAnimation>();
		}
		
		// Positions must be set before speed, since the speed setter derives the duration from
		// their distance.
		anim.startPosition = startPosition;
		anim.endPosition = endPosition;
		anim.speed = 1000;//pixel per second
		anim.m_startTime = UnityEngine.Time.time;
		
		return anim;
	}
	
	public float speed{
		get{return Vector2.Distance(startPosition, endPosition) / m_duration;}
		set{
			// For example 500 units at 1000 per second gives a duration of 0.5 s.
			m_duration = Vector2.Distance(startPosition, endPosition) / value;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		m_startTime = Time.time;
		
		m_rectTransform = transform as RectTransform;
	}
	
	// Update is called once per frame
	void Update ()
	{
		float t = (Time.time - m_startTime)/ m_duration;
		
		// Vector2.Lerp clamps t to 0..1, so frames past the end land exactly on endPosition.
		m_rectTransform.anchoredPosition = Vector2.Lerp(startPosition, endPosition, t);
		
		if(t >= 1){
			if(animation_didComplete != null){
				animation_didComplete(gameObject);	
			}
			Destroy(this);
		}
	}
}
