using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using ZaltaZa;

/// <summary>
/// Lists the current user's progress photos, newest first, as ProgressCells; with no photos, one
/// NoProgressCell that opens the progress photo screen.
/// </summary>
public class ProgressPanel : MonoBehaviour {

	public VerticalLayoutGroup progressGrid;
	public GameObject progressCellPrefab;
	public GameObject noProgressCellPrefab;

	void Start ()
	{
		List<ProgressPhoto> photos = User.currentUser.progressPhotos;
		if (photos.Count == 0) {
			Instantiate (noProgressCellPrefab).transform.SetParent (progressGrid.transform, false);
		}
		foreach (ProgressPhoto photo in photos) {
			ProgressCell cell = Instantiate (progressCellPrefab).GetComponent<ProgressCell> ();
			cell.transform.SetParent (progressGrid.transform, false);
			cell.progressPhoto = photo;
			cell.dayLabel.text = photo.date.Day.ToString () + SharePhototScreen.daySuffix (photo.date.Day);
			cell.monthLabel.text = photo.date.ToString ("MMMM");
			if (photo.frontTextureExists) {
				cell.frontImage.sprite = photo.frontSprite;
			}
			if (photo.sideTextureExists) {
				cell.sideImage.sprite = photo.sideSprite;
			}
		}
	}
}
