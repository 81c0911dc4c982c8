/*
 * Shows the latest blog posts as a one-column grid of cells, one per post, matched to posts by
 * index. The first few cells get their images straight away in Start; the rest are read from disk
 * by a coroutine after a short delay. A handler on the network manager's download-complete event
 * fills cells by url when images arrive later. The subscription made in Start is removed in
 * OnDestroy, which also destroys the cells' textures.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ZaltaZa;

public class BlogPanel : MonoBehaviour {

	/// <summary>
	/// Count of cells whose images are assigned synchronously in Start; the coroutine starts at
	/// this index.
	/// </summary>
	private const int INITIAL_DISPLAY_LIMIT = 4;
	/// <summary>
	/// Number of latest posts requested, which is the upper bound on cells created.
	/// </summary>
	private const int numberOfPost = 30;
	public ScrollRect scrollRect;
	public GridLayoutGroup gridLayout;
	public RectTransform gridRectTransform;
	public GameObject blogCellPrefab;
	/// <summary>
	/// Parallel to m_blogPosts: cell i shows post i.
	/// </summary>
	private List <BlogCell> m_blogCellList = new List<BlogCell>();
	private BlogPost[] m_blogPosts;

	void Start ()
	{
		// Cell width is the grid width less horizontal padding, so one cell fills a row, and the
		// height is 16:9. Example: 1080 wide with 20 padding each side gives 1040 by 585.
		float cellWith = (gridRectTransform.rect.width - gridLayout.padding.left - gridLayout.padding.right);
		gridLayout.cellSize = new Vector2 (cellWith, cellWith / 16 * 9);
		m_blogPosts = ZaltaZa.BlogPost.latestBlogPosts (numberOfPost).ToArray ();
		
		for (int i = 0; i < m_blogPosts.Length; i++) {
			addCell (m_blogPosts [i].url);
		}
		for (int i = 0; i < Mathf.Min (m_blogPosts.Length, INITIAL_DISPLAY_LIMIT); i++) {
			setImage (i);
		}
		// Forcing a canvas update lets the grid's content size settle before the scroll is set to
		// 1, which is the top.
		Canvas.ForceUpdateCanvases ();
		scrollRect.verticalNormalizedPosition = 1.0f;
		Canvas.ForceUpdateCanvases ();
		
		StartCoroutine (setRemainingImages ());
		
		NetworkManager.Instance.OnImageDownloadComplete += OnImageDownloadComplete;
	}

	IEnumerator setRemainingImages ()
	{
		yield return new WaitForSeconds (1.0f);
		for (int i = INITIAL_DISPLAY_LIMIT; i < m_blogPosts.Length; i++) {
			if (m_blogPosts [i].textureExists) {
				if (m_blogCellList [i].image.sprite == null || m_blogCellList [i].image.sprite.texture == null) {
					WWW www = new WWW ("file://" + m_blogPosts [i].texturePath);
					yield return www;
					
					Texture2D tex = www.textureNonReadable;
					www.Dispose ();
					if (tex != null) {
						m_blogCellList [i].image.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (0.5f, 0.5f), 1.0f);
					}
				}
			}
		}
	}
	

	/// <summary>
	/// Escape closes the web view if one is showing; otherwise it navigates back.
	/// </summary>
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape))
		{
			if (GalveLioPlugin.SharedManager.IsWebViewVisible ()) {
				GalveLioPlugin.SharedManager.DestoryWebView ();
			} else {
				NavigationController.Instance.goBack ();
			}
		}
	}

	void addCell (string url)
	{
		GameObject go = Instantiate (blogCellPrefab) as GameObject;
		go.transform.SetParent (gridLayout.transform, false);
		BlogCell cell = go.GetComponent<BlogCell> ();
		
		cell.url = url;
		m_blogCellList.Add (cell);
	}
	
	/// <summary>
	/// Assigns the post's sprite only when the cell has none. If reading it throws IOException, a
	/// delayed retry coroutine is started.
	/// </summary>
	void setImage (int index)
	{
		try {
			if (m_blogPosts [index].textureExists) {
				if (m_blogCellList [index].image.sprite == null || m_blogCellList [index].image.sprite.texture == null) {
					m_blogCellList [index].image.sprite = m_blogPosts [index].sprite;
				}
			}
		} 
		catch (IOException ex) {
			Debug.Log ("s IOException: " + ex.Message);
			StartCoroutine (setBlogPostImage (m_blogCellList [index], m_blogPosts [index], 0));
		}
	}
	
	void OnImageDownloadComplete (BaseContent baseContent)
	{
		// An exact type comparison, so only BlogPost instances are handled, not subtypes. Every
		// cell with the same url is updated.
		if (baseContent.GetType () == typeof(ZaltaZa.BlogPost)) {
			ZaltaZa.BlogPost post = (ZaltaZa.BlogPost)baseContent;
			Debug.Log (GetType () + ".OnImageDownloadComplete.isPost: " + post.image);
			foreach (BlogCell item in m_blogCellList) {
				if (item.url == post.url) {
					try {
						if (post.textureExists) {	
							item.image.sprite = post.sprite;
						}
						Debug.Log ("a cell image set: " + post.image);
					} 
					catch (IOException ex) {
						Debug.Log ("a IOException: " + ex.Message);
						StartCoroutine (setBlogPostImage (item, post, 0));
					}
				}
			}
		}
		else if (baseContent.image.Contains ("blog"))
			Debug.Log (GetType () + "OnImageDownloadComplete.noPost:" + baseContent.image);
	}
	
	/// <summary>
	/// Retries the sprite after 0.7 seconds. Each IOException schedules another attempt with i
	/// increased, so i counts attempts in the log.
	/// </summary>
	IEnumerator setBlogPostImage (BlogCell cell, BlogPost post, int i)
	{
		yield return new WaitForSeconds (0.7f);
		try {
			if (post.textureExists) {
					cell.image.sprite = post.sprite;
					Debug.Log ("b cell image set " + i + ": " + post.image);
			}
		} 
		catch (IOException ex) {
			Debug.Log ("b IOException:  " + i + ": " + ex.Message);
			StartCoroutine (setBlogPostImage (cell, post, i + 1));
		}
	}

	/// <summary>
	/// Destroys each cell's sprite texture and image object, then unsubscribes so the network
	/// manager no longer calls this destroyed panel.
	/// </summary>
	void OnDestroy ()
	{
		foreach (BlogCell item in m_blogCellList) {
			if (item.image.sprite != null) {
				Destroy (item.image.sprite.texture);
			}
			Destroy (item.image.gameObject);
		}
		NetworkManager.Instance.OnImageDownloadComplete -= OnImageDownloadComplete;
	}
}
