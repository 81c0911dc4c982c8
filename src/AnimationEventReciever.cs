/*
 * Fires a stored callback when an animation event calls animationComplete, then removes the
 * Animation component and itself, so each setup serves one completion.
 */
using UnityEngine;
using System;

public class AnimationEventReciever : MonoBehaviour 
{
	public  string CompleteEventName = "animationComplete";
	private Action m_completeAction;
	private Animation m_animation;
	
	public void setAnimationCompleteAction(Animation animation, Action action)
	{
		m_completeAction = action;
		m_animation = animation;
	}
	public void animationComplete()
	{
		if(m_completeAction != null){
			m_completeAction();
		}
		
		if(m_animation != null){
			Destroy(m_animation);
		}
		
		Destroy(this);
	}
}
