/*
 * Opens a purchased item's file through GalveLioPlugin.SharedManager, or appends the product
 * screen for it otherwise. Taps come from clicks or from short, nearly still pointer gestures, and
 * a shared 1.2 s lockout spans all program cells.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class ProgramCell : MonoBehaviour, IPointerClickHandler 
{
	public Button button;
	public Text text;
	public Image image;
	public ZaltaZa.Purchase purchase;
	public Text priceLabel;
	public GameObject productScreenPrefab;
	private static float m_lastPressTime = float.NegativeInfinity;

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
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		if(Vector2.Distance(eventData.position, eventData.pressPosition) < m_movementTolerence && Time.time - m_touchStartTime < 0.2f){
			selectItem();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		selectItem ();
	}
	public void selectItem()
	{
		Debug.Log ("product cell clicked ");
		// Bought when any of the current user's purchased products has this purchase's id.
		bool hasPurchased = ZaltaZa.User.currentUser.purchased_products.Any (u => u.id == purchase.id);
		// A file opens only if it exists, is bought and its type is "pdf" or "program"; any other
		// case shows the product screen.
		if (purchase.fileExists && purchase.type == "pdf" && hasPurchased) {
			if(Time.time - m_lastPressTime > 1.2f){
				m_lastPressTime = Time.time;
				GalveLioPlugin.SharedManager.OpenPDF (purchase.filePath);
			}
		} else if (purchase.fileExists && purchase.type == "program" && hasPurchased) {
			if(Time.time - m_lastPressTime > 1.2f){
				m_lastPressTime = Time.time;
				GalveLioPlugin.SharedManager.OpenPogram (purchase.filePath);
			}
		} else {
			// If both OnPointerClick and OnPointerExit call selectItem within 1.2 s, only the
			// first acts.
			if(Time.time - m_lastPressTime > 1.2f){
				m_lastPressTime = Time.time;
				NavigationController.Instance.appendScreenWithGameObject(productScreenPrefab, purchase);
			}
		}

	}
}
