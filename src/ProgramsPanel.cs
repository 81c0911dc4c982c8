using UnityEngine;
using UnityEngine.UI;

using ZaltaZa;

/// <summary>
/// Lists every product as a ProgramCell; a tap opens the bought file or the product screen.
/// </summary>
public class ProgramsPanel : MonoBehaviour {

	public GridLayoutGroup gridLayout;
	public GameObject programCellPrefab;

	void Start ()
	{
		foreach (Purchase purchase in Purchase.allProducts) {
			ProgramCell cell = Instantiate (programCellPrefab).GetComponent<ProgramCell> ();
			cell.transform.SetParent (gridLayout.transform, false);
			cell.purchase = purchase;
			cell.text.text = purchase.title;
			cell.priceLabel.text = "$" + purchase.price;
			if (purchase.textureExists) {
				cell.image.sprite = purchase.sprite;
			}
		}
	}
}
