/*
 * Lets the user compare two progress photos side by side and post the comparison to Facebook.
 * leftPhoto comes from SetParameters or defaults to the user's first stored photo, and rightPhoto
 * defaults to the last one. A list of selectable cells replaces the right photo, and a type switch
 * chooses front, side or both. setPhotosGrid rebuilds the preview images and setGridSize fits
 * their cells inside the grid's original area. Sharing waits for the end of the frame, initializes
 * the SDK and logs in with publish_actions as needed, then createImage writes a bordered JPG under
 * persistent data and postPhotoToFacebook uploads it to me/photos.
 */
using ZaltaZa;
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.iOS;
using UnityEngine.UI;

public class SharePhototScreen : MonoBehaviour
{
	public ScrollRect scrollRect;
	public RectTransform scrollRectTransform;

	public VerticalLayoutGroup progressGrid;
	public RawImage switchImage;
	public Text messageLabel;

	public GridLayoutGroup photoGrid;
	public RectTransform photoGridRectTransfrom;

	public GameObject progressCellPrefab;
	public GameObject photoCellPrefab;

	/// <summary>
	/// Indexed by the same int that typeSwitch_click casts to PhotoType, so the array order must
	/// follow the enum's values.
	/// </summary>
	public Texture2D[] switchTexures;

	ZaltaZa.User m_user;
	ProgressPhoto leftPhoto;
	ProgressPhoto rightPhoto;
	PhotoType m_selectedPhotoType = PhotoType.FRONT_AND_SIDE;

	List<Image> photoImages = new List<Image>();
	/// <summary>
	/// Captured in Start after a forced canvas update; setGridSize restores them each time so
	/// sizing starts from the full area and not from the last shrunk one.
	/// </summary>
	Vector2 defaultGridMin = Vector2.zero;
	Vector2 defaultGridMax = Vector2.zero;

	void Start()
	{
		m_user = User.currentUser;
		Canvas.ForceUpdateCanvases();
		defaultGridMin = photoGridRectTransfrom.offsetMin;
		defaultGridMax = photoGridRectTransfrom.offsetMax;
		setDefaultPhotos ();
		setPhotosGrid();
		setProgressCells();
	}

	/// <summary>
	/// Start builds the grid and progress cells from leftPhoto, so this must be called before Start
	/// to affect them.
	/// </summary>
	public void SetParameters(ProgressPhoto photo)
	{
		this.leftPhoto = photo;
	}



	public void typeSwitch_click(int photoType)
	{
		switchImage.texture = switchTexures[photoType];
		m_selectedPhotoType = (PhotoType)photoType;
		setPhotosGrid();
	}

	public void progressPhoto_click(GameObject progressPhotoPrefab)
	{
		NavigationController.Instance.appendScreenWithGameObject(progressPhotoPrefab, null);
	}

	public void shareButton_click()
	{
		messageLabel.text = "Posting image to Facebook";
		StartCoroutine(initFacebookShare());
	}



	void setDefaultPhotos()
	{
		// photos[0] and the last entry are used without a count check, so at least one stored
		// photo is expected; with exactly one, both sides show it.
		List<ProgressPhoto> photos = m_user.progressPhotos;

		if (leftPhoto == null) {
			leftPhoto = photos[0];
		}

		rightPhoto = photos[photos.Count-1];
	}

	void setPhotosGrid()
	{
		// Textures of the previous sprites are destroyed along with their images before new cells
		// are added.
		foreach (Image img in photoImages)
		{
			Destroy(img.sprite.texture);
			Destroy(img.gameObject);
		}
		photoImages.Clear();

		// Images are added as left front, right front, left side, right side; setGridSize makes
		// cells two to a row, and sizing uses only the left image's texture.
		if (m_selectedPhotoType.Equals(PhotoType.FRONT_AND_SIDE))
		{
			Image leftFrontImage = addPhotoImage(leftPhoto.frontSprite);
			Image rightFrontImage = addPhotoImage(rightPhoto.frontSprite);
			Image leftSideImage = addPhotoImage(leftPhoto.sideSprite);
			Image rightSideImage = addPhotoImage(rightPhoto.sideSprite);
			setGridSize(new Vector2(leftFrontImage.sprite.texture.width, leftFrontImage.sprite.texture.height), true);
		}
		else
		{
			Image leftImage = addPhotoImage(m_selectedPhotoType.Equals(PhotoType.FRONT) ? leftPhoto.frontSprite : leftPhoto.sideSprite);
			Image rightImage = addPhotoImage(m_selectedPhotoType.Equals(PhotoType.FRONT) ? rightPhoto.frontSprite : rightPhoto.sideSprite);
			setGridSize(new Vector2(leftImage.sprite.texture.width, leftImage.sprite.texture.height), false);
		}
	}



	Image addPhotoImage(Sprite sprite)
	{
		Image image = Instantiate(photoCellPrefab).GetComponent<Image>();
		image.transform.SetParent(photoGrid.transform, false);
		image.sprite = sprite;
		photoImages.Add(image);

		return image;
	}

	/// <summary>
	/// Example for one row: a grid of 1000 by 600 gives padding 15 and a maximum cell of 478 by 570
	/// (ratio about 0.84). A 1200 by 800 texture (ratio 1.5) is wider, so the width fills and the
	/// cell is 478 by about 318.7. The required size is 1001 by about 348.7, and the offsets become
	/// (-0.5, about 125.7) and their negatives, which centres the grid.
	/// </summary>
	void setGridSize(Vector2 texSize, bool hasTwoRows)
	{
		photoGridRectTransfrom.offsetMin = defaultGridMin;
		photoGridRectTransfrom.offsetMax = defaultGridMax;
		Canvas.ForceUpdateCanvases();

		Vector2 gridSize = photoGridRectTransfrom.rect.size;
		int padding = (int)(gridSize.x * 0.015f);
		photoGrid.spacing = new Vector2(padding, padding);
		photoGrid.padding = new RectOffset(padding, padding, padding, padding);

		Vector2 requiredSize = Vector2.zero;
		float texRatio = texSize.x/texSize.y;
		// padding/2 is integer division, so a padding of 15 takes off 7 here.
		Vector2 maxRequiredSize = new Vector2(Mathf.FloorToInt(gridSize.x/2) - padding/2 - padding,
			                      hasTwoRows ? Mathf.FloorToInt(gridSize.y/2) - padding/2 - padding : gridSize.y - padding*2);
		float maxRequiredSizeRatio = maxRequiredSize.x/maxRequiredSize.y;
		bool gridHeightRequireAdjusting = (texRatio > maxRequiredSizeRatio);
		Debug.Log("texRatio " + texRatio + " " + maxRequiredSizeRatio + " gridHeightRequireAdjusting " + gridHeightRequireAdjusting);

		if (gridHeightRequireAdjusting) {
			photoGrid.cellSize = new Vector2 (maxRequiredSize.x, (maxRequiredSize.x / texSize.x) * texSize.y);

		} else {
			photoGrid.cellSize = new Vector2 ((maxRequiredSize.y / texSize.y) * texSize.x, maxRequiredSize.y);
		}

		requiredSize.x = photoGrid.cellSize.x * 2 + padding*3;
		requiredSize.y = hasTwoRows ? photoGrid.cellSize.y * 2 + padding*3 : photoGrid.cellSize.y + padding*2;


		Debug.Log ("gridSize.y " + gridSize.y  + " requiredSize.y " + requiredSize.y + " dif " + (gridSize.y - requiredSize.y));

		photoGridRectTransfrom.offsetMin = new Vector2 ((gridSize.x - requiredSize.x)/2f, (gridSize.y - requiredSize.y)/2f);
		photoGridRectTransfrom.offsetMax = new Vector2 ((gridSize.x - requiredSize.x)/-2f, (gridSize.y - requiredSize.y)/-2f);
	}

	void setProgressCells()
	{
		float width = NavigationController.Instance.canvasRectTransform.rect.width;
		// Rows are 0.3 of the canvas width tall; the same value caps the thumbnail width.
		float cellWidth = width * 0.3f;
		List<ProgressPhoto> photos = null;



		if (m_user != null) {
			photos = m_user.progressPhotos;
		}

		// Each read of progressPhotos is a new query, so removing the left photo here leaves the
		// user's stored photos as they are.
		photos.RemoveAll (u => u.id == leftPhoto.id);

		// With one photo or none left after removing leftPhoto, no cells are shown.
		if (photos.Count <= 1) {
			return;
		}

		foreach (ProgressPhoto photo in photos)   {
			ProgressSelectCell progressCell = Instantiate (progressCellPrefab).GetComponent<ProgressSelectCell> ();
			progressCell.sharePhotoScreen = this;
			progressCell.progressPhoto = photo;
			progressCell.transform.SetParent (progressGrid.transform, false);
			progressCell.GetComponent<LayoutElement> ().preferredHeight = cellWidth;
			progressCell.dayLabel.text = photo.date.Day.ToString () + daySuffix(photo.date.Day);
			// "MMMM" gives the full month name in the current culture.
			progressCell.monthLabel.text = photo.date.ToString ("MMMM");

			if (photo.frontTextureExists)
			{
				progressCell.frontImage.sprite = photo.frontSprite;
				progressCell.frontImage.color = Color.white;
			}

			if (photo.sideTextureExists)
			{
				progressCell.sideImage.sprite = photo.sideSprite;
				progressCell.sideImage.color = Color.white;
			}

			float w = progressCell.frontImage.sprite.texture.width;
			float h = progressCell.frontImage.sprite.texture.height;

			// Example with a canvas 1000 wide: a 600 by 800 front texture gives 300/800*600 = 225,
			// while a 1200 by 800 texture gives 450 and is capped at 300. The side image reuses
			// the front's width.
			progressCell.frontLayout.preferredWidth = Mathf.Min(cellWidth/h * w, width * 0.3f);
			progressCell.sideLayout.preferredWidth = progressCell.frontLayout.preferredWidth;
		}

		Canvas.ForceUpdateCanvases();
		scrollRect.verticalNormalizedPosition = 1;
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Days 11 to 13 take "th" before the last digit is checked, so 11 gives "11th" while 21 gives
	/// "21st" and 22 gives "22nd".
	/// </summary>
	public static string daySuffix(int day)
	{
		if (day % 100 >= 11 && day % 100 <= 13) return "th";
		switch (day % 10)
		{
			case 1: return "st";
			case 2: return "nd";
			case 3: return "rd";
			default: return "th";
		}
	}

	public void progressPhotoSelected(ProgressPhoto photo)
	{
		// A photo already shown on either side is ignored, so the grid is rebuilt only for a new
		// choice.
		if (rightPhoto.id != photo.id && leftPhoto.id != photo.id) {
			rightPhoto = photo;
			setPhotosGrid();
		}
	}

	string shareImagePath()
	{
		return Application.persistentDataPath + "/progress/share.jpg";
	}

	/// <summary>
	/// Each tile is copied at leftTex's size. Example with 300 by 400 tiles and two rows: the image
	/// is 615 by 815, with tiles placed at (5,5), (310,5), (5,410) and (310,410), counted from the
	/// bottom-left as Texture2D pixels are.
	/// </summary>
	void createImage()
	{
		Debug.Log("Create Tex: " + Time.time);

		Texture2D leftTex = null;
		Texture2D rightTex = null;
		Texture2D leftSideTex = null;
		Texture2D rightSideTex = null;
		bool hasTwoRows = false;

		if (m_selectedPhotoType.Equals(PhotoType.FRONT_AND_SIDE))
		{
			leftTex = leftPhoto.frontTextureLarge;
			rightTex = rightPhoto.frontTextureLarge;
			leftSideTex = leftPhoto.sideTextureLarge;
			rightSideTex = rightPhoto.sideTextureLarge;
			hasTwoRows = true;
		}
		else
		{
			leftTex = m_selectedPhotoType.Equals(PhotoType.FRONT) ? leftPhoto.frontTextureLarge : leftPhoto.sideTextureLarge;
			rightTex = m_selectedPhotoType.Equals(PhotoType.FRONT) ? rightPhoto.frontTextureLarge : rightPhoto.sideTextureLarge;
			hasTwoRows = false;
		}

		int padding = 5;
		Texture2D imageTexture = new Texture2D(leftTex.width * 2 + padding*3,
			                                   (hasTwoRows ? leftTex.height * 2 + padding*3 : leftTex.height + padding*2), 
			                                   leftTex.format, false);
		Color borderColor = Color.white;

		for (int i = 0; i < imageTexture.height; i++)
		{
			for (int j = 0; j < imageTexture.width; j++)
			{
				// Only border pixels are painted; inside a tile, j (with the loop's own j++) jumps
				// ahead to the next frame, and SetPixels fills the tiles below.
				if (i <=padding || i >= imageTexture.height - padding-1 ||
					    j <= padding || j >= imageTexture.width - padding-1 ||
					    (j >= padding + leftTex.width-1 && j <= padding*2 + leftTex.width+1) ||
					    (i >= padding + leftTex.height-1 && i <= padding*2 + leftTex.height+1))
				{
					imageTexture.SetPixel(j , i, borderColor);
				}
				else
				{
					j += leftTex.width - 3;
				}
			}
		}
		imageTexture.SetPixels(padding, padding, leftTex.width, leftTex.height, leftTex.GetPixels());
		imageTexture.SetPixels(leftTex.width + padding*2, padding, leftTex.width, leftTex.height, rightTex.GetPixels());

		if (hasTwoRows) {
			imageTexture.SetPixels (padding, leftTex.height + padding*2, leftTex.width, leftTex.height, leftSideTex.GetPixels ());
			imageTexture.SetPixels (leftTex.width + padding*2, leftTex.height + padding*2, leftTex.width, leftTex.height, rightSideTex.GetPixels ());
		}
			
		imageTexture.Apply();

		// The large textures are destroyed only after the JPG bytes are written, since GetPixels
		// above still reads them.
		File.WriteAllBytes(shareImagePath() , imageTexture.EncodeToJPG());

		Destroy(leftTex);
		Destroy(rightTex);

		if (hasTwoRows) {
			Destroy (leftSideTex);
			Destroy (rightSideTex);
		}
		Destroy(imageTexture);
		Debug.Log("Create Tex created : " + Time.time);
	}



	/// <summary>
	/// Waiting for the end of the frame lets the "Posting image" message render before the blocking
	/// image work starts.
	/// </summary>
	IEnumerator initFacebookShare()
	{
		yield return new WaitForEndOfFrame(); 
		shareOnFacebook();
	}

	void shareOnFacebook()
	{
		// The upload goes ahead only when the SDK is initialized, logged in and already granted
		// publish_actions. Otherwise it logs in, or it initializes first and logs in from
		// OnInitComplete.
		if (FB.IsInitialized && FB.IsLoggedIn && AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions"))
		{
			Debug.Log(GetType() + " shareOnFacebook 1 ");
			postPhotoToFacebook();
		}
		else if (FB.IsInitialized)
		{
			Debug.Log( GetType() + " shareOnFacebook 2 ");
			facebookLogin();
		}
		else
		{
			Debug.Log( GetType() + " shareOnFacebook 3");
			FB.Init(this.OnInitComplete, this.OnHideUnity);
		}
	}

	void OnInitComplete()
	{
		Debug.Log(GetType() + " OnInitComplete");
		facebookLogin();
	}

	void OnHideUnity(bool isGameShown)
	{
		Debug.Log(GetType() + " OnHideUnity " + isGameShown);
	}

	void facebookLogin()
	{
		Debug.Log(GetType() + " facebookLogin");
		FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, this.facebookLoginResult);
	}

	protected void facebookLoginResult(IResult result)
	{
		// Checks run in order: null, error, cancelled, then a non-empty raw result, which counts
		// as success and starts the upload.
		if (result == null)
		{
			Debug.Log(GetType() + " facebookLoginResult: Null");
			messageLabel.text = "Facebook login failed";
			return;
		}
		if (!String.IsNullOrEmpty(result.Error))
		{
			Debug.Log(GetType() + " facebookLoginResult Could not login with Facebook " + result.Error);
			messageLabel.text = "Couldn't login to Facebook";
		}
		else if (result.Cancelled)
		{
			messageLabel.text = "Facebook Login Cancelled";
			Debug.Log(GetType() + " facebookLoginResult Login Cancelled Your login was cancelled " + result.RawResult);
		}
		else if (!String.IsNullOrEmpty(result.RawResult))
		{
			Debug.Log(GetType() + "facebookLoginResult Facebook Login Response: Success:" + result.RawResult);
			postPhotoToFacebook();
		}
		else
		{
			Debug.Log(GetType() + "facebookLoginResult Facebook Login Response: Empty");
			messageLabel.text = "Facebook login invalid";
		}
	}

	private void postPhotoToFacebook() 
	{
		createImage();
		// The file just written by createImage is read back so its bytes can be sent as form data
		// with the name field.
		byte[] bytes = File.ReadAllBytes(shareImagePath());
		Debug.Log("Post to fb: " + Time.time + " bytes " + bytes.Length + " exists " + File.Exists(shareImagePath()));

		WWWForm wwwForm = new WWWForm();
		wwwForm.AddBinaryData("image", bytes, "Daily Workouts App Progress.png");
		wwwForm.AddField("name", "Daily Workouts App Progress");

		FB.API("me/photos", HttpMethod.POST, this.shareCallback, wwwForm);
	}

	private void shareCallback(IGraphResult result)
	{
		// Each outcome sets messageLabel, so the user sees a result for a null, failed, cancelled
		// or empty response.
		if (result == null)
		{
			Debug.Log(GetType() + ".shareCallback Response: Null");
			messageLabel.text = "Couldn't post image on Facebook";
			return;
		}
		if (!String.IsNullOrEmpty(result.Error))
		{
			Debug.Log(GetType() + ".shareCallback Error Occurred " + result.Error);
			messageLabel.text = "Couldn't post image to Facebook";
		}
		else if (result.Cancelled)
		{
			messageLabel.text = "Couldn't login to Facebook";
			Debug.Log(GetType() + ".shareCallback Cancelled  " + result.RawResult);
		}
		else if (!String.IsNullOrEmpty(result.RawResult))
		{
			Debug.Log(GetType() + ".shareCallback  Response: Success:" + result.RawResult);
			messageLabel.text = "Image posted to Facebook";
		}
		else
		{
			Debug.Log(GetType() + ".shareCallback Response: Empty");
			messageLabel.text = "Couldn't post image to Facebook";
		}
	}
}
