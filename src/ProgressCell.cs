/*
 * Shows one progress photo entry and, on a tap, appends the share photo screen with that photo.
 * Taps come from clicks or from short, nearly still pointer gestures that exit within 0.2 s and 1%
 * of canvas width.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ProgressCell : MonoBehaviour, IPointerClickHandler 
{
	/// <summary>
	/// Static, so the 1.2 s lockout spans all progress cells.
	/// </summary>
	private static float m_lastPressTime = float.NegativeInfinity;
	public GameObject sharePhototScreenPrefab;
	public ZaltaZa.ProgressPhoto progressPhoto;
	public LayoutElement layout;
	public LayoutElement frontLayout;
	public LayoutElement sideLayout;
	public Image frontImage;
	public Image sideImage;
	public Text dayLabel;
	public Text monthLabel;
	public Image facebookImage;

	private float m_touchStartTime;
	private float m_movementTolerence;
	// Use this for initialization
	void Start ()
	{
		m_touchStartTime = Time.time;

		m_movementTolerence = NavigationController.Instance.canvasRectTransform.rect.width * 0.01f;
	}
	
	public void OnPointerEnter(PointerEventData eventData)
	{
		m_touchStartTime = Time.time;
		Debug.Log ("progress cell enter ");
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		Debug.Log ("progress exit "+ (Time.time - m_touchStartTime));
		// E.g. on a 1080-wide canvas the pointer must stay within 10.8 units of the press.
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
		Debug.Log ("progress cell clicked ");
		ZaltaZa.User user = ZaltaZa.User.currentUser;
		// Nothing opens without a current user or with fewer than two progress photos.
		if(user != null && user.progressPhotos.Count > 1 && Time.time - m_lastPressTime > 1.2f){
			m_lastPressTime = Time.time;
			NavigationController.Instance.appendScreenWithGameObject(sharePhototScreenPrefab, progressPhoto);
		}
	}
}
