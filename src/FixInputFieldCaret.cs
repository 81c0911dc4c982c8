/*
 * When selected, deactivates the child whose name is this object's name followed by " Input
 * Caret".
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FixInputFieldCaret : MonoBehaviour, ISelectHandler {

	public FixInputFieldCaret()
    {
    }

    public void OnSelect(BaseEventData eventData)
    {
        transform.Find(gameObject.name + " Input Caret").gameObject.SetActive(false);
    }
}
