/*
 * Slides a popup panel vertically between anchored y 0 (shown) and a hidden position below, via
 * AnimationUtil.anchorY. Start must run first because it caches the canvas rect used for the
 * hidden position, then hides the panel and insets the inner panel.
 */
using UnityEngine;
using System.Collections;
using System;

public class Popup : MonoBehaviour
{
	public enum AnimationSpeed{FAST = 0, SLOW};
	public enum HiddenAnchor {UP, DOWN, TOP, BOTTOM}; 
	
	public AnimationSpeed animationSpeed;
	
	
	public RectTransform popupRectTransform;
	public RectTransform popupInnerRectTransform;
	
	public HiddenAnchor hiddenAnchor = HiddenAnchor.DOWN;
	private RectTransform m_canvasRectTransform;
	
	void Start()
	{
		// Forces layout so the canvas rect has its real size before it is read.
		Canvas.ForceUpdateCanvases();
		m_canvasRectTransform = NavigationController.Instance.canvasRectTransform;
		
		float width = m_canvasRectTransform.rect.width;

		
		
		setShowOrHide(false);

		// Inset on every side is 2% of canvas width, e.g. 21.6 on a 1080-wide canvas.
		float borderSize =width * 0.02f;
		popupInnerRectTransform.offsetMin = new Vector2(borderSize, borderSize);
		popupInnerRectTransform.offsetMax = new Vector2(-borderSize, -borderSize);
	}
	
	public void showWithDelay(float seconds)
	{
		StartCoroutine(showPopInSeconds(seconds));
	}
	
	IEnumerator showPopInSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		
		this.animateShowOrHide(true);
	}
	
	public void animateShowOrHide(bool show)
	{
		if(show){
			AnimationUtil.anchorY (popupRectTransform.gameObject, popupRectTransform.anchoredPosition.y, 0, null, animationSpeed.Equals(AnimationSpeed.SLOW) ? 1000 : 3000);	
		}else{
			AnimationUtil.anchorY (popupRectTransform.gameObject, popupRectTransform.anchoredPosition.y, getPopupPanelHiddenPosition(), null, 3000);	
		}
	}
	
	private float getPopupPanelHiddenPosition()
	{
		// Equals minus height times anchorMax.y, e.g. 1920 tall with anchorMax.y 0.5 gives -960.
		return m_canvasRectTransform.rect.height * (1 - popupRectTransform.anchorMax.y) - m_canvasRectTransform.rect.height;
	}
	public void setShowOrHide(bool show)
	{
		popupRectTransform.anchoredPosition = show ? Vector2.zero : new Vector2(0, getPopupPanelHiddenPosition());
	}
	
	public void hidePopUp_clicked()
	{
		animateShowOrHide(false);
	}
}
