/*
 * Passes its progress photo to the owning share photo screen when tapped, by click or by a short,
 * nearly still pointer gesture.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ProgressSelectCell : MonoBehaviour, IPointerClickHandler 
{
	/// <summary>
	/// Static, so one select within 1.2 s blocks the rest across all select cells.
	/// </summary>
	private static float m_lastPressTime = float.NegativeInfinity;
	public ZaltaZa.ProgressPhoto progressPhoto;
	public SharePhototScreen sharePhotoScreen;
	public LayoutElement layout;
	public LayoutElement frontLayout;
	public LayoutElement sideLayout;
	public Image frontImage;
	public Image sideImage;
	public Text dayLabel;
	public Text monthLabel;
	

	private float m_touchStartTime;
	private float m_movementTolerence;
	// Use this for initialization
	void Start ()
	{
		m_touchStartTime = Time.time;

		// Tap tolerance is 1% of canvas width, read once at Start.
		m_movementTolerence = NavigationController.Instance.canvasRectTransform.rect.width * 0.01f;
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		m_touchStartTime = Time.time;
		Debug.Log ("progress select cell enter ");
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		Debug.Log ("progress select exit "+ (Time.time - m_touchStartTime));
		// A tap needs under 0.2 s since enter and movement within tolerance of the press position.
		if(Vector2.Distance(eventData.position, eventData.pressPosition) < m_movementTolerence && Time.time - m_touchStartTime < 0.2f){
			selectItem();
		}
	}
	public void OnPointerClick(PointerEventData eventData)
	{
		selectItem();
	}

	void selectItem()
	{
		Debug.Log ("progress select cell clicked ");
		if(Time.time - m_lastPressTime > 1.2f){
			m_lastPressTime = Time.time;
			sharePhotoScreen.progressPhotoSelected(progressPhoto);
		}
	}
}
