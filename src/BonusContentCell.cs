/*
 * Shows a bonus content item's title, price and sprite, and reports clicks to whoever subscribed
 * to OnCellClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BonusContentCell : MonoBehaviour, IPointerClickHandler 
{
	public delegate void BonusConentCellEvent(ZaltaZa.BonusContent bonusContent);
	public BonusConentCellEvent OnCellClicked;
	
	public Image image;
	public Text  label;
	public Text tokensLabel;
	public GameObject tokensGameObject;
	private ZaltaZa.BonusContent m_bonusContent;
	
	public ZaltaZa.BonusContent bonusContent{
		set{
			m_bonusContent = value;
			label.text = m_bonusContent.title;
			// For example a price of 5 displays as "5 Tokens".
			tokensLabel.text = m_bonusContent.price.ToString()+" Tokens";
			if(m_bonusContent.textureExists){
				// Without a texture the image keeps whatever sprite it already had.
				image.sprite = m_bonusContent.sprite;
			}
			
			//hack but this list layout isn't very good for the bonus content cells
			if(label.text.Length < 24){
				label.text = label.text+"\n";
			}
		}
		get{return m_bonusContent;}
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		// With no subscriber a click does nothing.
		if(OnCellClicked != null){
			OnCellClicked(bonusContent);
		}
	}
}
