/*
 * Shows the results screen after a daily fix is completed: it records the completion on the
 * current user, fills a star panel and message from the earlier completion count, lists up to 40
 * latest comments as prefab cells, shows two blog post images and sizes the layout from the canvas
 * width. Comment images arrive through two routes, a batch callback and the NetworkManager image
 * event, and both put sprites into existing cells. When reading a texture throws IOException, the
 * cell goes to a coroutine that retries every half second. Sending a comment rebuilds every cell,
 * lays them out again and requests the images again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using GalveLioPlugin;
using ZaltaZa;

public class ResultsPanel : MonoBehaviour
{
	public RectTransform mainContentRectTransfrom;
	public VerticalLayoutGroup contentLayoutGroup;
	public HorizontalLayoutGroup blogLayoutGroup;

	public LayoutElement infoLayoutElement;
	public LayoutElement blogLayoutElement;
	public LayoutElement textboxLayoutElement;

	public InputField commentInputField;
	public Text commentPlacehHolderText;
	public VerticalLayoutGroup commentsGrid;
	public ScrollRect commentsScrollRect;

	public Image leftStarImage;
	public Image rightStarImage;
	public Text infoLabel;

	public Image leftBlogImage;
	public Image rightBlogImage;
	public Button sendCommentButton;
	public Text sendCommentText;

	public GameObject commentPrefab;
	public ProgressBar progressBar;

	public Popup popup;
	public Text popupTokensLabel;

	/// <summary>
	/// Filled from m_fix.latestComments(40) in Start and filled again after each comment response.
	/// </summary>
	List<ZaltaZa.Comment> m_comments;
	/// <summary>
	/// Cells created here are owned by this panel; destroyComments destroys their GameObjects and
	/// sprite textures, then swaps in an empty list.
	/// </summary>
	List<CommentCell> m_commentCellList = new List<CommentCell>();
	List<BlogPost> m_blogPosts;
	float m_canvasWidth;
	/// <summary>
	/// Time of the last accepted blog click, used for the 1.2 second gap in blogImage_clicked.
	/// </summary>
	float m_lastPressTime = Time.time;
	DailyFix m_fix;
	User user;
	RectTransform m_canvasRectTransform;
	/// <summary>
	/// sendComment compares the label's current text against SEND, so the shown string is also the
	/// send gate: NONE and SENDING both block sending.
	/// </summary>
	class CommentSendState
	{
		public static readonly string SEND = "<color=#f00000ff>Send</color>";
		public static readonly string SENDING = "<color=#999999ff>Sending\nPlease Wait</color>";
		public static readonly string NONE = String.Empty;

	}

	private const float StatsAnimationDuration = 5;



	/// <summary>
	/// m_canvasWidth must be set before setComments, which scales font sizes from it, and
	/// setComments must run before setLayout, which measures the cells it creates.
	/// </summary>
	void Start()
	{
		m_fix = DailyFix.todaysDailyFix;
		user = User.currentUser;
		user.addCompletedDailyFix(m_fix);

		this.m_canvasRectTransform = NavigationController.Instance.canvasRectTransform;

		if(m_fix == null) 
			return;

		m_comments = m_fix.latestComments(40);

		Debug.Log("m_coomnet count: "+m_comments.Count);
		downloadCommentImages();
		m_canvasWidth = NavigationController.Instance.canvasRectTransform.rect.width;
		setSendText(CommentSendState.NONE);
		setInfoPanel(user);
		setComments();
		setBlogPosts();
		setLayout();

		progressBar.setProgress(1);

		// A previous count of 2 means this is the third completion: 3 tokens are added, matching
		// the figure setInfoPanel already put on the popup label.
		if(user.previousNumberOfCompletedDailyFixes == 2)
		{
			user.last_completed_sprint_date = m_fix.date;
			user.tokens = user.tokens + 3;
			user.sprints_completed = user.sprints_completed + 1;
			user.update();
			NetworkManager.Instance.incrementTokens(user);
			NavigationController.Instance.setUserDetails(user);
			popup.showWithDelay(2f);
		}

		// Removed again in OnDestroy so the singleton does not keep calling into a destroyed
		// panel.
		NetworkManager.Instance.OnImageDownloadComplete += new NetworkManager.ImageDownloadComplete(OnImageDownloadComplete);
	}



	void setSendText(string sendState)
	{
		sendCommentText.text = sendState;
	}

	/// <summary>
	/// Worked example with a canvas 1000 wide: info height 200, padding 20, font 50, textbox height
	/// 90, and each blog image (1000 - 60) / 2 = 470 wide with a 16:9 height of 264.375.
	/// </summary>
	void setLayout()
	{
		Canvas.ForceUpdateCanvases();
		float commentHeight = 0;
		infoLayoutElement.preferredHeight = (int)(m_canvasWidth * 0.2f);
		int padding = (int)(m_canvasWidth * 0.02f);
		contentLayoutGroup.padding = new RectOffset(padding, padding , 0 , padding);
		contentLayoutGroup.spacing = padding;
		blogLayoutGroup.spacing = padding;
		blogLayoutElement.preferredHeight = (m_canvasWidth - (padding*3))/2f / 16 * 9;

		int fontSize = (int)(m_canvasWidth * 0.05f);
		commentPlacehHolderText.fontSize = commentInputField.textComponent.fontSize = fontSize;
		textboxLayoutElement.preferredHeight = commentInputField.textComponent.fontSize * 1.8f;

		commentsGrid.padding = new RectOffset (0, 0, 0, 0);
		commentsGrid.spacing = padding*2;

		// The first cell's measured height is the floor for every cell; each cell still grows to
		// its label's preferred height.
		commentHeight = m_commentCellList.Count > 0 ? m_commentCellList [0].GetComponent<RectTransform> ().rect.height : 0;

		foreach (CommentCell cell in m_commentCellList)
		{
			cell.layout.minHeight = Mathf.Max(commentHeight, LayoutUtility.GetPreferredHeight(cell.commentLabelTransform));
		}
		// The canvas is rebuilt before and after setting the scroll position so the content size
		// is current and 1 (the top) is applied to it.
		Canvas.ForceUpdateCanvases();
		commentsScrollRect.verticalNormalizedPosition = 1;
		Canvas.ForceUpdateCanvases();
	}

	void setInfoPanel(User user)
	{
		int completedDailyFixes = user.previousNumberOfCompletedDailyFixes;

		// Earlier completions 0, 1 and 2 give fills of 1/3, 2/3 and 1; higher counts go past 1.
		float amt = (completedDailyFixes+1) / 3f;
		leftStarImage.fillAmount = rightStarImage.fillAmount = amt;
		infoLabel.text = "something here";

		// Shows the total after the 3-token award that Start makes on the third completion.
		popupTokensLabel.text = (user.tokens + 3).ToString();

		switch (completedDailyFixes)
		{
			case (0):
				infoLabel.text = "One day down, two to go.";
				break;

			case (1):
				infoLabel.text = "Two days complete, one to go.";
				break;

			case (2):
				infoLabel.text = "You have completed the sprint!";
				break;

			default:
				infoLabel.text = "You're doing well!";
				break;
		}
	}

	void setComments()
	{
		// With no comments a single placeholder cell is added; its comment stays null, so every
		// image update skips it.
		if(m_comments.Count < 1)
		{
			CommentCell cell = Instantiate (commentPrefab).GetComponent<CommentCell> ();
			cell.transform.SetParent (commentsGrid.transform, false);
			cell.commentLabel.fontSize = (int)(m_canvasWidth * 0.045f);
			cell.commentLabel.text = "<b>No Comments</b>\nBe the first to add a comment";
			m_commentCellList.Add(cell);
			return;
		}

		foreach(ZaltaZa.Comment comment in m_comments)
		{
			CommentCell cell = Instantiate (commentPrefab).GetComponent<CommentCell> ();
			cell.transform.SetParent (commentsGrid.transform, false);
			cell.comment = comment;
			cell.commentLabel.fontSize = (int)(m_canvasWidth * 0.05f);
			// The author's name is title-cased with the current culture and set in bold above the
			// trimmed comment text.
			cell.commentLabel.text = "<b>" + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(comment.user_name) + "</b>\n" + comment.comment.Trim();

			// If textureExists or sprite throws IOException, the cell is passed to setCommentImage
			// to try again later.
			try {
				if (comment.textureExists) 
				{
					cell.image.sprite = comment.sprite;
				}
			} catch (System.IO.IOException e) {
				Debug.Log("a IOException: " + e.Message);
				StartCoroutine(setCommentImage(cell, comment));
			}

			m_commentCellList.Add(cell);
		}
	}

	/// <summary>
	/// Only cells that have a comment and still lack a sprite or texture are filled, so images that
	/// are already shown are left in place.
	/// </summary>
	void updateCommentImages()
	{
		foreach (CommentCell cell in m_commentCellList)
		{
			try {
				if(cell.comment != null)
				{
					if (cell.comment.textureExists) {
						if (cell.image.sprite == null || cell.image.sprite.texture == null) {
							cell.image.sprite = cell.comment.sprite;
						}
					}
				}
			} catch (System.IO.IOException e) {
				Debug.Log("a IOException: " + e.Message);
				StartCoroutine(setCommentImage(cell, cell.comment));
			}
		}
	}

	void setBlogPosts()
	{
		m_blogPosts = BlogPost.latestBlogPosts(2);

		if (m_blogPosts == null || m_blogPosts.Count < 2 
			    || !m_blogPosts[0].textureExists || !m_blogPosts[1].textureExists) 
		{
			return;
		}

		leftBlogImage.sprite  = m_blogPosts[0].sprite;

		rightBlogImage.sprite = m_blogPosts[1].sprite;
	}

	public void blogImage_clicked(int index)
	{
		// The index comes from the button; a missing post or a click within 1.2 seconds of the
		// last accepted one does nothing.
		if (m_blogPosts != null && index < m_blogPosts.Count && Time.time - m_lastPressTime > 1.2f)
		{
			m_lastPressTime = Time.time;
			SharedManager.InitWebview();
			SharedManager.LoadURL(m_blogPosts[index].url);
			SharedManager.ShowWebView();
		}
	}

	public void sendComment_clicked()
	{
		sendComment();
	}

	public void commentInput_ended(String comment)
	{
		Debug.Log("comment: "+comment);
		// SEND shows only for more than 3 characters: "nice" enables it, "ok!" does not.
		setSendText(comment.Length > 3 ? CommentSendState.SEND : CommentSendState.NONE);
	}

	public void toggleStats_clicked()
	{
		progressBar.toggleStatsView();
	}



	void sendComment()
	{
		if(commentInputField.text.Length > 3 && sendCommentText.text == CommentSendState.SEND && m_fix != null)
		{
			// Switching to SENDING also makes any further clicks fail the SEND check until
			// onCommentResponse resets the label.
			setSendText(CommentSendState.SENDING);
			NetworkManager.Instance.addDailyFixComment(onCommentResponse, user, m_fix, commentInputField.text.Trim());
		}
	}

	/// <summary>
	/// The response is saved first so that the new query for the latest 40 includes the new
	/// comment. Old cells are destroyed before setComments, or they would stay beside the new ones.
	/// </summary>
	public void onCommentResponse(CommentResponse response)
	{
		commentInputField.text = string.Empty;
		setSendText(CommentSendState.NONE);
		DatabaseManager.SharedManager.save(response);
		m_comments = m_fix.latestComments(40);
		destroyComments();
		setComments();
		setLayout();
		downloadCommentImages();
	}

	void downloadCommentImages()
	{
		NetworkManager.Instance.downloadCommentImages(m_comments, commentImagesDownloaded);
	}

	public void commentImagesDownloaded()
	{
		updateCommentImages();
	}

	void OnImageDownloadComplete(ZaltaZa.BaseContent baseContent)
	{
		// An exact type match, so only Comment itself is handled; every cell with the same id gets
		// the sprite.
		if(baseContent.GetType() == typeof(ZaltaZa.Comment))
		{
			ZaltaZa.Comment comment = (ZaltaZa.Comment)baseContent;

			foreach (CommentCell cell in m_commentCellList)
			{				
				if (cell.comment != null && cell.comment.id == comment.id) {
					try {
						Debug.Log("cell found: " + comment.user_name + " " + comment.textureExists);

						if (comment.textureExists) {
							cell.image.sprite = comment.sprite;
						}
					} catch (System.IO.IOException e) {
						Debug.Log("a IOException: " + e.Message);
						StartCoroutine(setCommentImage(cell, comment));
					}
				}
			}
		}
	}

	/// <summary>
	/// Waits half a second, then tries again; on each new IOException it starts another copy of
	/// itself.
	/// </summary>
	IEnumerator setCommentImage(CommentCell cell, ZaltaZa.Comment comment)
	{
		yield return new WaitForSeconds (0.5f);

		try {
			if (comment.textureExists) {
				cell.image.sprite = comment.sprite;
			}
		} catch (System.IO.IOException e) {
			Debug.Log("a IOException: " + e.Message);
			StartCoroutine(setCommentImage(cell, comment));
		}
	}


	void OnDestroy()
	{
		destroyComments ();
		NetworkManager.Instance.OnImageDownloadComplete -= OnImageDownloadComplete;
	}

	void destroyComments()
	{
		foreach (CommentCell cell in m_commentCellList)
		{
			// The sprite's texture is destroyed along with the cell, so images set on these cells
			// are freed here.
			if (cell.image.sprite != null && cell.image.sprite.texture != null) {
				Destroy(cell.image.sprite.texture);
			}
			Destroy(cell.gameObject);
		}
		m_commentCellList = new List<CommentCell>();
	}
}
