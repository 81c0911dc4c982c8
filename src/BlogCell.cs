/*
 * Treats a short, nearly still pointer gesture on a blog cell as a tap and opens the cell's url
 * through GalveLioPlugin.SharedManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BlogCell : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler 
{
	/// <summary>
	/// Static, so the 1.2 s lockout in selectItem spans all blog cells.
	/// </summary>
	private static float m_lastPressTime = float.NegativeInfinity;
	
	public Image image;
	public string url;
	
	private float m_touchStartTime;
	private float m_movementTolerence;
	// Use this for initialization
	void Start ()
	{
		m_touchStartTime = Time.time;

		// Tap tolerance is 1% of canvas width, e.g. 10.8 units on a 1080-wide canvas.
		m_movementTolerence = NavigationController.Instance.canvasRectTransform.rect.width * 0.01f;
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		m_touchStartTime = Time.time;
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		// A tap needs the pointer within tolerance of where it was pressed and less than 0.2 s
		// since it entered.
		if(Vector2.Distance(eventData.position, eventData.pressPosition) < m_movementTolerence && Time.time - m_touchStartTime < 0.2f){
			Debug.Log("hit: " + Vector2.Distance(eventData.position, eventData.pressPosition) + " < " +m_movementTolerence +" && " + (Time.time - m_touchStartTime) + " <  "+0.2f);
			selectItem();
		}else{
			Debug.Log("missed: " + Vector2.Distance(eventData.position, eventData.pressPosition) + " < " +m_movementTolerence +" && " + (Time.time - m_touchStartTime) + " <  "+0.2f);	
		}
	}
	void selectItem()
	{
		Debug.Log ("blog cell clicked");
		if(Time.time - m_lastPressTime > 1.2f){
			m_lastPressTime = Time.time;
			GalveLioPlugin.SharedManager.InitWebview ();
			GalveLioPlugin.SharedManager.LoadURL(url);
			GalveLioPlugin.SharedManager.ShowWebView();
		}
	}
}
