/*
 * Holds the circle and title Text references for one info cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleInfoCell : MonoBehaviour 
{
	public Text circleLabel;
	public Text titleLabel;
}
