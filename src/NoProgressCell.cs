/*
 * On click, appends the progress photo screen through NavigationController with no data passed
 * along.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class NoProgressCell : MonoBehaviour, IPointerClickHandler 
{
	public LayoutElement layoutElement;
	public GameObject progressPhotoScreenGameObject;
	public void OnPointerClick(PointerEventData eventData)
	{
		Debug.Log("No Progess cell clicked");
		NavigationController.Instance.appendScreenWithGameObject(progressPhotoScreenGameObject, null);
	}
}
