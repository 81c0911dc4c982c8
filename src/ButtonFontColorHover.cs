/*
 * Switches a Text's color to hoverColor while the pointer is over the object and back to
 * normalColor on exit or re-enable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonFontColorHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Text theText;
	public Color normalColor = Color.white;
	public Color hoverColor = Color.gray;
	public void OnEnable()
	{
		theText.color = normalColor;
	}
	public void OnPointerEnter(PointerEventData eventData)
	{
		theText.color = hoverColor;
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		theText.color = normalColor;
	}
}
