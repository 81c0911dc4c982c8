/*
 * Lists bonus content in a three-column grid and drives a slide-in popup for login,
 * insufficient-token and purchase prompts. Clicking a cell either opens owned content in a web
 * view or shows the popup. Confirming sends a purchase request through the network manager. The
 * response callback saves the returned user, reloads the current user, refreshes both token labels
 * and hides the token badge on owned cells. Ownership is always checked by matching ids in the
 * user's bonusContents list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using ZaltaZa;

public class BonusContentPanel : MonoBehaviour {
	
	private List<BonusContent> m_bonusContentList;
	private List <BonusContentCell> m_bonusContentCellList = new List<BonusContentCell>();
	private User m_currentUser;
	
	public ScrollRect scrollRect;
	public GridLayoutGroup gridLayout;
	public RectTransform gridRectTransform;
	public GameObject bonusContentCellPrefab;
	
	public RectTransform popupRectTransform;
	public RectTransform popupInnerRectTransform;
	public Text popupTitleLabel;
	public Text popupMessageLabel;
	public Button purchaseButton;
	public Text tokensLabel;
	
	/// <summary>
	/// Bottom anchor of a cell's image, i.e. the fraction of the cell height below the image. The
	/// layout uses it to extend the cell height.
	/// </summary>
	private float m_imageCellStartY;
	/// <summary>
	/// Image height over width, taken from the cell textures. The value from the last cell created
	/// is the one used.
	/// </summary>
	private float m_imageRatio = 1.0f;
	
	private RectTransform m_canvasRectTransform;
	
	private BonusContent m_selectedBonuseContent;
	
	void Start ()
	{
		m_canvasRectTransform = NavigationController.Instance.canvasRectTransform;

		// The popup starts off-screen and is slid in or out later.
		popupRectTransform.anchoredPosition = new Vector2 (0.0f, getPopupPanelHiddenPosition ());
		m_currentUser = ZaltaZa.User.currentUser;
		if (m_currentUser != null) {
			tokensLabel.text = "Store Tokens:  " + m_currentUser.tokens.ToString ();
		}
		m_bonusContentList = BonusContent.allBonusContents;
		// With no content, no cells are created and layout is skipped.
		if (m_bonusContentList == null || m_bonusContentList.Count < 1) {
			return;
		}
		
		addCells ();
		layout ();
	}
	
	void addCells ()
	{
		foreach (BonusContent bc in m_bonusContentList) {
			// Local copy captured by the Exists lambda.
			BonusContent localBC = bc;
			BonusContentCell cell = Instantiate (bonusContentCellPrefab).GetComponent<BonusContentCell> ();
			cell.transform.SetParent (gridLayout.transform, false);
			cell.bonusContent = localBC;
			cell.OnCellClicked += bonusContentCell_clicked;
			
			// Cells for content the user already owns hide their token price badge.
			if (m_currentUser != null && m_currentUser.bonusContents.Exists (u => u.id == localBC.id)) {
				cell.tokensGameObject.SetActive (false);
			}
			
			m_bonusContentCellList.Add (cell);
			m_imageCellStartY = cell.image.rectTransform.anchorMin.y;
			m_imageRatio = cell.image.sprite.texture.height / (float)cell.image.sprite.texture.width;
		}
	}
	
	void setReadableCells ()
	{
		foreach (BonusContentCell cell in m_bonusContentCellList) {
			// Re-evaluates every cell so that a newly bought item loses its badge and all others
			// show theirs.
			if (m_currentUser != null && m_currentUser.bonusContents.Exists (u => u.id == cell.bonusContent.id)) {
				cell.tokensGameObject.SetActive (false);
			} else {
				cell.tokensGameObject.SetActive (true);
			}
		}
	}
	
	void layout ()
	{
		int canvasWidth = (int)NavigationController.Instance.canvasRectTransform.rect.width;
		int gap = (int)(canvasWidth * 0.02f);
		float popupInnerPadding = canvasWidth * 0.02f;
		popupInnerRectTransform.offsetMin = new Vector2 (popupInnerPadding, popupInnerPadding);
		popupInnerRectTransform.offsetMax = new Vector2 (-popupInnerPadding, -popupInnerPadding);
		popupMessageLabel.resizeTextMaxSize = (int)(canvasWidth * 0.05f);
		gridLayout.padding = new RectOffset (gap, gap, gap, gap);
		gridLayout.spacing = new Vector2 (gap, gap);
		
		// Three columns separated by four gaps, two outer and two between, in integer arithmetic.
		// Example: canvas 1080 gives gap 21 and width (1080-84)/3 = 332. With ratio 1 and image
		// start 0.25, height = 332 × 1/0.75 ≈ 442, so the image part keeps its aspect ratio.
		float width = (canvasWidth - (gap * 4)) / 3;
		float height = width * m_imageRatio;
		float heightExtender = 1 / (1 - m_imageCellStartY);
		height *= heightExtender;
		gridLayout.cellSize = new Vector2 ((int)width, (int)height);
		Canvas.ForceUpdateCanvases ();
		scrollRect.verticalNormalizedPosition = 1.0f;
		Canvas.ForceUpdateCanvases ();
	}

	void bonusContentCell_clicked (BonusContent bonusContent)
	{
		selectBonusContent (bonusContent);
	}
	
	public void closePopup_click ()
	{
		showHidePopUp (false);
	}
	
	public void purchaseItem_clicked ()
	{
		purchaseBonusContent ();
	}
	
	void showPopup (bool showButton, string title, string message)
	{
		purchaseButton.gameObject.SetActive (showButton);
		popupTitleLabel.text = title;
		popupMessageLabel.text = message;
		showHidePopUp (true);
	}
	
	void showHidePopUp (bool show)
	{
		if (show) {
			AnimationUtil.anchorY (popupRectTransform.gameObject, popupRectTransform.anchoredPosition.y, 0.0f);
		} else {
			AnimationUtil.anchorY (popupRectTransform.gameObject, popupRectTransform.anchoredPosition.y, getPopupPanelHiddenPosition ());
		}
	}
	
	float getPopupPanelHiddenPosition ()
	{
		// Shifts the popup down by the canvas height, less the space above its top anchor.
		// Example: height 1920 with anchorMax.y 0.9 gives 192 - 1920 = -1728.
		return m_canvasRectTransform.rect.height * (1 - popupRectTransform.anchorMax.y) - m_canvasRectTransform.rect.height;
	}
	
	
	void showBonuseConent (BonusContent bonusContent)
	{
		GalveLioPlugin.SharedManager.InitWebview ();
		GalveLioPlugin.SharedManager.LoadURL (bonusContent.url);
		GalveLioPlugin.SharedManager.ShowWebView ();
	}
	
	/// <summary>
	/// Checks run in this order: no user, already owned (open it), too few tokens, otherwise
	/// confirm. The selection is stored for purchaseBonusContent. "Token" gets an "s" only when the
	/// price is above 1.
	/// </summary>
	void selectBonusContent (BonusContent bonusContent)
	{
		Debug.Log ("cell: " + bonusContent.title);
		m_selectedBonuseContent = bonusContent;
		if (m_currentUser == null) {
			showPopup (false, "Login Required", "\nPlease Login to purcahse bonus content");
		} else if (m_currentUser.bonusContents.Exists (u => u.id == bonusContent.id)) {
			showBonuseConent (bonusContent);
		} else if (m_currentUser.tokens < bonusContent.price) {
			showPopup (false, "Insufficent Tokens", "You do not have enought Tokens to purchase this item. Do a few Daily Workouts to earn Tokens to spend in the Store.");
		} else {
			showPopup (true, "Purchase Item", "Would you like to purchase this item for " + bonusContent.price + " Token" + (bonusContent.price > 1 ? "s" : string.Empty));
		}
	}
	
	void purchaseBonusContent ()
	{
		// The purchase button is hidden while the request is pending, so it cannot be pressed
		// again.
		purchaseButton.gameObject.SetActive (false);
		popupTitleLabel.text = "Purchasing Item";
		popupMessageLabel.text = "Please Wait...";
		NetworkManager.Instance.purchaseContent(onPurchaseConentResponse, m_currentUser, m_selectedBonuseContent);
	}
	
	void onPurchaseConentResponse (PurchaseBonusContentResponse response)
	{
		// An error string longer than two characters counts as failure and is shown in red rich
		// text. Otherwise the response's user is saved.
		if (response.error.Length > 2) {
			popupTitleLabel.text = "Could Not Purchase Item";
			popupMessageLabel.text = "<color=#f00000ff>" + response.error + "</color>";
			return;
		}
		DatabaseManager.SharedManager.save (response.user);
		// Reloaded after saving so that the token count and owned list reflect the purchase.
		m_currentUser = ZaltaZa.User.currentUser;
		NavigationController.Instance.tokensLabel.text = m_currentUser.tokens.ToString() + " Store Tokens";
		tokensLabel.text = "Store Tokens:  " + m_currentUser.tokens.ToString ();
		setReadableCells ();
		popupTitleLabel.text = "Item Purchased";
		popupMessageLabel.text = "You have succesfully purchased \"" + m_selectedBonuseContent.title + "\". You can now view the item.";
	}

	void Update ()
	{
	}
}
