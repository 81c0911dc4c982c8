/*
 * Holds the UI references, layout element and comment shown in one comment cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommentCell : MonoBehaviour 
{
	public Image image;
	public Text commentLabel;
	public RectTransform commentLabelTransform;
	public LayoutElement layout;
	public ZaltaZa.Comment comment;
}
