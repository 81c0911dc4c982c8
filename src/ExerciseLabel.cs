/*
 * Holds the reps and title Text references for an exercise label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExerciseLabel : MonoBehaviour 
{
	public Text repsText;
	public Text titleText;
}
