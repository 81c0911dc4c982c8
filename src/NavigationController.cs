/*
 * Root screen manager, as a singleton: it holds one live screen instance plus a stack of screen
 * prefab names. The slide-out menu is the current screen shifted horizontally between positions
 * built from the canvas width. Each transition instantiates the new screen and animates x through
 * AnimationUtil, destroying the old screen in the animation's completion callback. Start
 * initialises the database, fetches content and opens home or login. Resuming the app refetches
 * content.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using ZaltaZa;

public class NavigationController : Singleton<NavigationController>
{
	public Canvas canvas;
	public RectTransform canvasRectTransform;
	
	[HideInInspector]
	public GameObject m_currentScreenGameObject;
	
	public GameObject homeScreenPrefab;
	public GameObject loginScreenPrefab;
	
	/// <summary>
	/// Names of stacked screens. Going back reloads by name from Resources/Screens, so names must
	/// match those resource paths.
	/// </summary>
	[SerializeField]
	private List<string> m_screenPrefabList = new List<string>();
	
	private RectTransform m_currentScreenRectTransform;
	
	private Positions menuPositions;

	public Image profileImage;
	public Image profileBackgroundImage;
	public Text tokensLabel;
	public Texture2D defaultProfileTexture;
	
	public bool skipLogin = true;
	
	private bool m_hasStarted = false;
	
	public bool isDoingFacebookLogin = false;

	/// <summary>
	/// Refetches only on resume, only after Start has run, and not while a Facebook login is in
	/// progress. Any running content fetch is cancelled first.
	/// </summary>
	void OnApplicationPause (bool pauseStatus)
	{
		
		if (m_hasStarted && !pauseStatus && !isDoingFacebookLogin) {
			Debug.Log(GetType() + " pauseStatus: " + pauseStatus + " fetch data");
			NetworkManager.Instance.cancelExistingContentThread();
			NetworkManager.Instance.fetchContent();
		}
	}


	void Start ()
	{
		Debug.Log (GetType () + " start");
		DatabaseManager.SharedManager.initialise();
		NetworkManager.Instance.fetchContent();


		menuPositions = new Positions(new Vector2(canvasRectTransform.rect.width, 0.0f));
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		ZaltaZa.User user = ZaltaZa.User.currentUser;
		Debug.Log ("user = " + user);
		// Home is shown for a Facebook-logged-in saved user, or, with skipLogin, for a saved
		// non-Facebook user. Any other case logs everyone out and shows login.
		if ((Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn && user != null) ||
			(skipLogin && user != null && !user.isFacebookUser)) {
			setUserDetails (user);
			attachScreen (homeScreenPrefab, menuPositions.closed, null, true);
		} else {
			User.logoutAll ();
			attachScreen (loginScreenPrefab, menuPositions.closed, null, true);
		}
		m_hasStarted = true;
	}
	public GameObject ResultsScreenPrefab;
	/// <summary>
	/// A finished daily fix goes to results. A missing fix, or one whose calendar date isn't today,
	/// only closes the menu. Otherwise the given screen replaces the current one.
	/// </summary>
	public void workoutScreenButton_pressed (GameObject go)
	{

		if (User.currentUser.hasCompletedTodaysDailyFix) {
			NavigationController.Instance.replaceScreenWithGameObject (ResultsScreenPrefab);
			return;
		}
		DailyFix todaysDailyFix = DailyFix.todaysDailyFix;
		System.DateTime now = System.DateTime.Now;
		if (todaysDailyFix == null || todaysDailyFix.date.Day != now.Day || todaysDailyFix.date.Month != now.Month || todaysDailyFix.date.Year != now.Year) {
			closeMenu ();
		} else {
			NavigationController.Instance.replaceScreenWithGameObject (go);
		}
	}
	
	public void menuScreenButton_pressed (GameObject go)
	{
		performSwipeTransiton (go);
	}
	
	public void logout_clicked ()
	{
		if (Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn) {
			Facebook.Unity.FB.LogOut ();
		}
		ZaltaZa.User.logoutAll();
		performReplaceTransiton (loginScreenPrefab);
		profileImage.sprite = Sprite.Create (defaultProfileTexture, new Rect (0, 0, defaultProfileTexture.width, defaultProfileTexture.height), new Vector2 (0.5f, 0.5f), 1.0f);
	}

	bool isMenuExanped {
		get {
			// The menu counts as open when the screen's x is within half of open.x from open.x.
			// Example: with open.x 800, any x from 400 to 1200 counts.
			return (Mathf.Abs (menuPositions.open.x - m_currentScreenRectTransform.anchoredPosition.x) < menuPositions.open.x / 2);
		}
	}
	
	public void toggleMenu ()
	{
		bool isMenuOpen = isMenuExanped;
		AnimationUtil.anchorX (m_currentScreenGameObject, m_currentScreenRectTransform.anchoredPosition.x, isMenuOpen ? 0 : menuPositions.open.x, null);
	}
	
	public void replaceScreenWithGameObject (GameObject go)
	{
		performReplaceTransiton (go);
	}
	public void appendScreenWithGameObject (GameObject go, object parameter = null)
	{
		performAppendTransiton (go, parameter);
	}

	/// <summary>
	/// Pops when more than one screen is stacked; otherwise it replaces the current screen with
	/// home.
	/// </summary>
	public void goBack (bool forceGotoHomeIfNoOtherChildren = false)
	{
		
		if (m_screenPrefabList.Count > 1) {
			performBackTransiton ();
		} else {
			performReplaceTransiton (homeScreenPrefab);
		}
	}

	public void goToHome ()
	{
		Debug.Log(GetType ().ToString () + "goToHome()");
		performReplaceTransiton (homeScreenPrefab);
	}
	
	public int numberOfAppenedScreens {
		get {
			return m_screenPrefabList.Count;
		}
	}
	
	public void setUserDetails (User user = null)
	{
		if (user == null) {
			user = User.currentUser;
		}
		if (user.profileTextureExists) {
			profileImage.sprite = user.profileSprite;
		}
		tokensLabel.text = user.tokens.ToString() + " Store Tokens";
	}

	void Update ()
	{
		// A press to the right of open.x while the menu is open starts a swipe. Dragging left past
		// open.x by more than 20% of open.x closes the menu. Example: with open.x 800 the drag
		// must exceed 160 pixels. Release cancels.
		if (Input.GetMouseButtonDown (0) && Input.mousePosition.x >= menuPositions.open.x && isMenuExanped) {
			swipeStart = Input.mousePosition;
			doSwipe = true;
		} else if (doSwipe && Input.GetMouseButton (0) && Input.mousePosition.x < menuPositions.open.x && swipeStart.x - Input.mousePosition.x > menuPositions.open.x * 0.2f) {
			doSwipe = false;
			closeMenu ();
		} else if (Input.GetMouseButtonUp (0)) {
			doSwipe = false;
		}
	}
	
	private void hideCurrrentScreen (System.Action action = null)
	{
		AnimationUtil.anchorX (m_currentScreenGameObject, m_currentScreenRectTransform.anchoredPosition.x, menuPositions.hidden.x, action);
	}
	private void hideScreen (GameObject go, System.Action action = null)
	{
		RectTransform rectTransform = go.GetComponent<RectTransform> ();
		AnimationUtil.anchorX(go, rectTransform.anchoredPosition.x, menuPositions.hidden.x, action);
	}
	private void closeMenu (System.Action action = null)
	{
		AnimationUtil.anchorX (m_currentScreenGameObject, m_currentScreenRectTransform.anchoredPosition.x, menuPositions.closed.x, action);
	}
	
	/// <summary>
	/// The instance is named after the prefab because transitions compare screens by name and back
	/// navigation reloads by name. Setting it as the last sibling draws it on top. Parameters reach
	/// the screen through a SendMessage call to SetParameters.
	/// </summary>
	private void attachScreen (GameObject go, Vector2 position, object parameter = null, bool addToheirarchy = true)
	{
		if (addToheirarchy) {
			m_screenPrefabList.Add (go.name);
		}
		m_currentScreenGameObject = Instantiate (go) as GameObject;
		m_currentScreenGameObject.name = go.name;
		m_currentScreenGameObject.transform.SetParent (transform, false);
		m_currentScreenRectTransform = m_currentScreenGameObject.GetComponent<RectTransform> ();
		m_currentScreenRectTransform.anchoredPosition = position;
		m_currentScreenRectTransform.SetAsLastSibling ();
		if (parameter != null) {
			m_currentScreenGameObject.SendMessage ("SetParameters", parameter);
		}
	}
	
	/// <summary>
	/// Reselecting the current screen just closes the menu. Otherwise the old screen slides to
	/// hidden and is destroyed, the stack is reset and the new screen slides from hidden to closed.
	/// </summary>
	private void performSwipeTransiton (GameObject go)
	{
		if (go.name == m_currentScreenGameObject.name) {
			closeMenu ();
			return;
		}
		
		System.Action hideCurrrentScreenAction = () => {
			Destroy (m_currentScreenGameObject);
			m_screenPrefabList.Clear();
			attachScreen (go, menuPositions.hidden);
			closeMenu ();
		};
		
		hideCurrrentScreen (hideCurrrentScreenAction);
	}
	
	/// <summary>
	/// No-op if the screen is already showing. After the clear, attachScreen leaves the stack at
	/// one entry. The old screen is destroyed only when the slide-in finishes.
	/// </summary>
	private void performReplaceTransiton (GameObject go)
	{
		Debug.Log (GetType ().ToString () + ".performReplaceTransiton " + go.name + " " + m_currentScreenGameObject.name);
		
		if (go.name == m_currentScreenGameObject.name) {
			return;
		}

		GameObject previousGameObject = m_currentScreenGameObject;
		
		m_screenPrefabList.Clear();
		
		attachScreen (go, menuPositions.hidden);
		System.Action hideCurrrentScreenAction = () => {
			Destroy(previousGameObject);
		};
		closeMenu (hideCurrrentScreenAction);
	}

	
	/// <summary>
	/// Pushes the new screen's name onto the stack; the previous screen is destroyed when the
	/// slide-in finishes.
	/// </summary>
	private void performAppendTransiton (GameObject go, object parameter = null)
	{
		Debug.Log (GetType ().ToString () + ".performAppendTransiton " + go.name + " " + m_currentScreenGameObject.name);
		GameObject previousGameObject = m_currentScreenGameObject;
		
		attachScreen (go, menuPositions.hidden, parameter);
		System.Action hideCurrrentScreenAction = () => {
			Destroy(previousGameObject.gameObject);
		};
		closeMenu (hideCurrrentScreenAction);
	}
	
	private void performBackTransiton ()
	{
		Debug.Log (GetType ().ToString () + ".performBackTransiton " + m_currentScreenGameObject.name);

		
		// Example: stack [Home, Settings] becomes [Home], and Home is loaded at closed without
		// pushing.
		m_screenPrefabList.RemoveAt (m_screenPrefabList.Count - 1);
		string screenName = m_screenPrefabList [m_screenPrefabList.Count - 1];
		
		GameObject go = Resources.Load ("Screens/" + screenName) as GameObject;
		
		GameObject previousGameObject = m_currentScreenGameObject;
		
		attachScreen (go, menuPositions.closed, null, false);
		
		// The outgoing screen is put back on top so it visibly slides away over the restored one.
		previousGameObject.GetComponent<RectTransform> ().SetAsLastSibling ();
		
		System.Action a = () => { 
			Destroy (previousGameObject);
		};
		hideScreen (previousGameObject, a);
	}
	
	
	/// <summary>
	/// Swipe state shared between Update frames.
	/// </summary>
	private Vector2 swipeStart = Vector2.zero;
	private bool doSwipe;
}
