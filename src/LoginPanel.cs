/*
 * Drives the sign-in screen: a slide-in form that switches between email registration and email
 * sign-in, a slide-in message panel, a password-reset panel and a Facebook login path. Start
 * caches the canvas rect and parks all three panels off screen. Each panel then moves by animating
 * its anchored Y between 0 and a hidden offset derived from the canvas height. The mode flag
 * m_displayEmailRegister decides which form setPopUp lays out and whether the submit button
 * validates and calls register or signIn. Network replies return to the on...Response callbacks,
 * which save the user and route to the home or profile-photo screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Facebook.Unity;

using System.Collections.Generic;
using System.Linq;

using ZaltaZa;

public class LoginPanel : MonoBehaviour
{
	/// <summary>
	/// Shown at anchored Y 0 and hidden at the value from getLoginPanelHiddenPosition.
	/// </summary>
	public  RectTransform	loginPopUpPanelRectTransform;
	/// <summary>
	/// Cached in Start. Every hidden-position helper reads its height, so none of them may run
	/// before Start.
	/// </summary>
	private RectTransform	m_canvasRectTransform;

    public  RectTransform	messageRectTransform;
    public  Text			messageTitle;
    public  Text			messageLabel;
	
	public 	RectTransform	passwordResetTransform;
	public 	InputField		passwordResetInput;
	public 	Text			passwordResetTitle;
	public  Button          passwordResetOkButton;

	public	InputField		emailInput;
    public  InputField      passwordInput;
    public  InputField      firstNameInput;
    public  InputField      lastNameInput;
    public  Button          signinRegisterButton;
    public  Text            signinRegisterButtonText;
    public  Text            forgotPasswordText;
	public  Text            signinTitle;
	public	Text			nameLabel;
	public	Image			nameLineImage;
	public	GameObject		registerSwitch;
	public	GameObject		loginSwitch;

    public  RectTransform   loadingRectTransform;

    /// <summary>
    /// True selects the register layout and makes the submit button call register; false selects
    /// sign-in. It changes only through setPopUp.
    /// </summary>
    private bool m_displayEmailRegister     = true;

    public GameObject profilePhotoScreenPrefab;

    void Start()
	{		
		// Must be set before setLayout, which reads it through the hidden-position helpers.
		m_canvasRectTransform		= NavigationController.Instance.canvasRectTransform;
		setLayout();
	}

    /// <summary>
    /// Parks each panel at its hidden offset, so the screen opens with none of them visible.
    /// </summary>
    private void setLayout()
	{
		passwordResetTransform.anchoredPosition		= new Vector2(0, getPasswordResetPanelHiddenPosition());
		loginPopUpPanelRectTransform.anchoredPosition = new Vector2(0, getLoginPanelHiddenPosition());
        messageRectTransform.anchoredPosition       = new Vector2(0, getMessagePanelHiddenPosition());
	}

    void Update()
    {
        // Spins the loading indicator at 300 degrees per second while it is active; at 60 fps each
        // frame adds 5 degrees.
        if (loadingRectTransform.gameObject.activeSelf)
        {
            loadingRectTransform.localEulerAngles = new Vector3(0, 0, loadingRectTransform.localEulerAngles.z + Time.deltaTime * 300);
        }        
    }

    /// <summary>
    /// Rebuilds the form for one mode. It also hides the spinner, restores the submit button and
    /// rewrites the title, which clears any error text left by setLoginErrorMessage.
    /// </summary>
    private void setPopUp(bool setAsRegister)
    {
        m_displayEmailRegister          = setAsRegister;
        showHideEmailLoading(false);

        if (m_displayEmailRegister)
        {
            signinTitle.text                = "Create a new GalveLio account";
            signinRegisterButtonText.text   = "Register";
        }
        else
        {
            signinTitle.text                = "Sign in with your GalveLio account";
            signinRegisterButtonText.text   = "Sign In";
        }

        // Restores masking in case showHidePassword_hover left the field in plain text.
        passwordInput.contentType = InputField.ContentType.Password;
        forgotPasswordText.gameObject.SetActive(!m_displayEmailRegister);
        firstNameInput.gameObject.SetActive(m_displayEmailRegister);
        lastNameInput.gameObject.SetActive(m_displayEmailRegister);

        nameLabel.gameObject.SetActive(m_displayEmailRegister);
        nameLineImage.enabled = m_displayEmailRegister;
        
        registerSwitch.SetActive(m_displayEmailRegister);
        loginSwitch.SetActive(!m_displayEmailRegister);
    }

    private void showHideEmailLoading(bool show)
    {
        loadingRectTransform.gameObject.SetActive(show);
        signinRegisterButton.gameObject.SetActive(!show);
    }

    private void setLoginErrorMessage(string message)
    {
        // The error font size is 2% of the canvas width, so a canvas 1080 wide gives 21. The error
        // is written as rich text into the title and stays there until setPopUp runs again.
        int size = (int)(NavigationController.Instance.canvasRectTransform.rect.width * 0.02f);
        signinTitle.text = "<color=#f00000ff><size="+size+">"+message+"</size></color>";
    }

    /// <summary>
    /// Slides the form from its current Y to 0 to show it, or to its hidden offset above the canvas
    /// to hide it.
    /// </summary>
    private void showHideEmailPopUp(bool show)
	{
		if (show == true)
		{
			Action completeAction = () =>
			{
				Debug.Log("got Complete");
			};
			
			AnimationUtil.anchorY(loginPopUpPanelRectTransform.gameObject, loginPopUpPanelRectTransform.anchoredPosition.y, 0f, completeAction, 3000f);
		}
		else
		{
	  		AnimationUtil.anchorY(loginPopUpPanelRectTransform.gameObject, loginPopUpPanelRectTransform.anchoredPosition.y, getLoginPanelHiddenPosition(), null, 3000f);
			
		}
	}

    /// <summary>
    /// The log text goes only to the debug console; the title and message are what the user sees on
    /// the panel.
    /// </summary>
    private void showMessage(string title, string message, string log)
	{
        Debug.Log("Log:" + log);
		
		messageTitle.text = title;
		messageLabel.text = message;
		
		AnimationUtil.anchorY(messageRectTransform.gameObject, messageRectTransform.anchoredPosition.y, 0f, null, 3000f);
	}

    private void hideMessage()
	{
		AnimationUtil.anchorY(messageRectTransform.gameObject, messageRectTransform.anchoredPosition.y, getMessagePanelHiddenPosition(), null, 3000f);
	}

	/// <summary>
	/// Chains two animations. The sign-in form slides away first, and only its completion callback
	/// brings in the reset panel, so the two do not move together. The OK button and the title are
	/// reset because an earlier request may have hidden the button or left a coloured result.
	/// </summary>
	private void showPasswordReset()
    {        
        passwordResetOkButton.gameObject.SetActive(true);
        passwordResetTitle.text = "Reset Password";

        Action completeAction = () =>
        {
            AnimationUtil.anchorY(passwordResetTransform.gameObject, passwordResetTransform.anchoredPosition.y, 0f, null, 3000f);
        }; 
		
		AnimationUtil.anchorY(loginPopUpPanelRectTransform.gameObject, loginPopUpPanelRectTransform.anchoredPosition.y, getLoginPanelHiddenPosition(), completeAction, 3000f);
	}

	private void hidePasswordReset()
    {
        AnimationUtil.anchorY(passwordResetTransform.gameObject, passwordResetTransform.anchoredPosition.y, getPasswordResetPanelHiddenPosition(), null, 3000f);
	}

	private void setPaswordResetErrorMessage(string message)
    {        
        passwordResetTitle.text = "<color=#f00000ff>" + message + "</color>";
	}

	private void setPaswordResetSuccessMessage(string message)
    {        
        passwordResetTitle.text = "<color=#006000ff>" + message + "</color>";
	}

	public void showRegisterPopUp_pressed()
	{	
        setPopUp(true);
        passwordInput.text = string.Empty;
		showHideEmailPopUp(true);
	}

	public void hidePopUp_pressed()
	{
		showHideEmailPopUp(false);
	}

    public void signInOrRegisterButton_pressed()
    {
        if (m_displayEmailRegister)
        {
            register();
        }
        else
        {
            signIn();
        }
    }

	public void facebookLogin_clicked()
	{
		Debug.Log(this.GetType().ToString() + " facebookLogin_clicked");
		facebookInitiateLogin();
	}	

	public void messageClose_clicked()
	{
		hideMessage();
	}

	public void switch_clicked(bool register)
	{
        // The argument is inverted: passing true shows the sign-in layout and false shows the
        // register layout.
        setPopUp(!register);
	}

    /// <summary>
    /// Unmasks the password while show is true and masks it otherwise. The text is trimmed, then
    /// emptied and assigned again after the content type changes, so the field holds the same value
    /// under the new type. Any surrounding spaces are lost.
    /// </summary>
    public void showHidePassword_hover(bool show)
    {
        Debug.Log("hover: " + show );
        string passwordTextOld = passwordInput.text.Trim();
         
        passwordInput.contentType   = show ? InputField.ContentType.Standard : InputField.ContentType.Password;
        passwordInput.text          = string.Empty; 
        passwordInput.text          = passwordTextOld;
    }

    public void showPasswordReset_click()
    {
        showPasswordReset();
    }

    public void closePasswordReset_click()
    {
        hidePasswordReset();
    }

    public void resetPassowrd_click()
    {
        resetPassword();
    }

    public void hideLoginScreen()
	{
	}

	//**************************************************
    // Facebook
    //**************************************************
	private void facebookInitiateLogin()
	{
		// The flag is set before any async Facebook call starts. It is cleared only in
		// registerFacebookUser, so a failed or cancelled login leaves it set.
		NavigationController.Instance.isDoingFacebookLogin = true;

		// Three ways into the same chain. An existing session skips straight to the profile
		// request. An initialized but logged-out state opens the login dialog. An uninitialized
		// SDK runs FB.Init, and its OnInitComplete then calls facebookLogin.
		if (FB.IsInitialized && FB.IsLoggedIn)
        {
            facebookRequestUserInfo();
        }
        else if (FB.IsInitialized)
        {
            facebookLogin ();
        }
        else
        {
            FB.Init(OnInitComplete, OnHideUnity);
        }
	}

	private void facebookLogin()
	{
        Debug.Log(this.GetType().ToString() + " facebookLogin");
		// Asks only for the public profile and email; facebookLoginResult handles the reply.
		FB.LogInWithReadPermissions (new List<string>(){"public_profile", "email"}, facebookLoginResult);
	}

	private void facebookRequestUserInfo()
	{
        Debug.Log(this.GetType().ToString() + " facebookRequestUserInfo");
        // Without an active session this does nothing, so no callback fires and the user sees no
        // message.
        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            FB.API("/me", HttpMethod.GET, facebookInfoResult);
        }
   	}

    private void registerFacebookUser(FacebookUserInfo fb)
    {
        Debug.Log(this.GetType().ToString() + " registerFacebookUser");
        GalveLioPlugin.SharedManager.ShowToast("Signing In. Please Wait...", true);

        // Clears the flag set in facebookInitiateLogin before the account request goes out.
        NavigationController.Instance.isDoingFacebookLogin = false;
        NetworkManager.Instance.createFacebookUser(onCreateFacebookUserResponse, fb);
    }

	private void OnInitComplete()
    {
    	Debug.Log(this.GetType().ToString() + " OnInitComplete");
       	facebookLogin();
    }
    
    private void OnHideUnity(bool isGameShown)
    {
    	Debug.Log(this.GetType().ToString() + " OnHideUnity " + isGameShown);
    }     

    protected void facebookLoginResult (IResult result)
    {
        if (result == null)
        {
        	Debug.Log(this.GetType().ToString() + " Facebook Login Response: Null");
			return;
        }
		
		// Error is checked before Cancelled, so a result carrying both is reported as an error. A
		// result with neither and an empty raw body is only logged, and the user gets no message.
		if (!string.IsNullOrEmpty (result.Error))
		{
            showMessage(this.GetType().ToString() + " Error Occurred", "Could not login with Facebook", result.Error);
		} 
		else if (result.Cancelled)
		{
            showMessage(this.GetType().ToString() + " Login Cancelled", "Your login was cancelled", result.RawResult);
		}
		else if (!string.IsNullOrEmpty (result.RawResult))
		{   
			Debug.Log(this.GetType().ToString() + " Facebook Login Response: Success");
			facebookRequestUserInfo();

		}
		else
		{
			Debug.Log(this.GetType().ToString() + " Facebook Login Response: Empty");
		}
    }

    protected void facebookInfoResult (IResult result)
    {
        if (result == null)
        {
            Debug.Log(this.GetType().ToString() + " Facebook Info Response: Null");
            return;
        }
        
        if (!string.IsNullOrEmpty (result.Error))
        {
            showMessage(this.GetType().ToString() + " Error Occurred", "Could not retrieve user details", result.Error);
        } 
        else if (result.Cancelled)
        {
            showMessage(this.GetType().ToString() + " Request Cancelled", "Your request was cancelled", result.RawResult);
        }
        else if (!string.IsNullOrEmpty (result.RawResult))
        {   
            Debug.Log(this.GetType().ToString() + " Facebook Info Response: Success:" + result.RawResult);
            // Decodes the raw /me JSON into FacebookUserInfo and passes it to
            // registerFacebookUser, which sends it to createFacebookUser.
            FacebookUserInfo fb = ResourceHelper.DecodeObject<FacebookUserInfo>(result.RawResult);

            registerFacebookUser(fb);
        }
        else
        {
            Debug.Log(this.GetType().ToString() + " Facebook Response: Empty");
        }
    }

    /// <summary>
    /// Runs the sign-in checks first, so errors appear in this order: email, password presence,
    /// password length, first name, surname. Each check stops at the first failure and leaves its
    /// message in the title.
    /// </summary>
    private bool validRegisterDetails()
    {
        if (!validSignInDetails())
            return false;        

        // The length is counted on the trimmed text, as the value sent is trimmed.
        if (passwordInput.text.Trim().Length < 6)
        {
            setLoginErrorMessage("Pasword must be atleast 6 charactes");
            return false;   
        }
        // The name checks count untrimmed length, so a single space passes here even though the
        // value sent is trimmed to empty.
        if (firstNameInput.text.Length < 1)
        {
            setLoginErrorMessage("First name required");
            return false;   
        }
        if (lastNameInput.text.Length < 1)
        {
            setLoginErrorMessage("Surname required");
            return false;   
        }

        return true;
    }

    private bool validSignInDetails()
    {
        if (emailInput.text.Length < 1)
        {
            setLoginErrorMessage("Email Required");
            return false;
        }
        // Only requires both characters somewhere in the text; for example, "a.b@c" passes.
        if (!emailInput.text.Contains("@") || !emailInput.text.Contains("."))
        {
            setLoginErrorMessage("Valid Email Required");
            return false;
        }
        // Counts untrimmed length, so a password made only of spaces passes this check.
        if (passwordInput.text.Length < 1)
        {
            setLoginErrorMessage("Pasword Required");
            return false;
        }

        return true;
    }

    private void signIn()
    {
        Debug.Log(this.GetType().ToString() + " signIn ");
       
        if (!validSignInDetails())
            return;

        // Re-applying the current mode restores the title over any earlier error text. It also
        // hides the spinner, so showing the spinner must come after it.
        setPopUp(m_displayEmailRegister);
        showHideEmailLoading(true);

        NetworkManager.Instance.authenticate(onAuthenticateResponse, emailInput.text.Trim(), passwordInput.text.Trim());
    }

    private void register()
    {
        Debug.Log(this.GetType().ToString() + " register ");

        if (!validRegisterDetails())
            return;
        
        setPopUp(m_displayEmailRegister);
        showHideEmailLoading(true);
        
        NetworkManager.Instance.createUser(onCreateUserResponse, emailInput.text.Trim(), passwordInput.text.Trim(), firstNameInput.text.Trim(), lastNameInput.text.Trim());
    }

    public void onAuthenticateResponse(AuthenticateUserResponse response)
    {
        Debug.Log(this.GetType().ToString() + " onAuthenticateResponse " + response);

        // An error string of up to two characters still counts as success.
        // onForgotPasswordResponse uses the same threshold and treats more than two characters as
        // failure.
        if (response.authenticated && response.error.Length < 3)
        {       
            // Saves the user first and then reads it back through User.currentUser, which the rest
            // of this branch uses.
            DatabaseManager.SharedManager.save(response.user);

            ZaltaZa.User user = User.currentUser;

            showHideEmailPopUp(false);

            Debug.Log("Current User " + user.first_name + " p: " + user.purchased_products.Count);
            foreach(ZaltaZa.Purchase p in user.purchased_products)
            {
                Debug.Log("p: " + p.title);
            }

            // Facebook users go straight home while their profile image downloads. Email users go
            // home only if a profile picture is already stored; otherwise they are sent to the
            // profile-photo screen.
            if (user.isFacebookUser)
            {
                NetworkManager.Instance.downloadProfileImage(user);
                NavigationController.Instance.goToHome();
            }
            else if (user.profileTextureExists)
            {
                NavigationController.Instance.setUserDetails(user);
                NavigationController.Instance.goToHome();
            }
            else
            {
                takeProfileImage();
            }

            // Runs on every success branch, including when the profile-photo screen replaces this
            // one.
            NetworkManager.Instance.downloadUserPurchases(user);

        }
        else
        {            
            setLoginErrorMessage(response.error);            
        }

        // Runs on both success and failure and brings the submit button back.
        showHideEmailLoading(false);
    }

    public void onCreateUserResponse(CreateUserResponse response)
    {
        Debug.Log(this.GetType().ToString() + " onCreateUserResponse " + response);

        if (response.success && response.error.Length < 3)
        {       
            DatabaseManager.SharedManager.save(response.user);  
            
            ZaltaZa.User user = User.currentUser;
            
            showHideEmailPopUp(false);

            Debug.Log("Current User " + user.first_name + " p: " + user.purchased_products.Count);
            foreach(ZaltaZa.Purchase p in user.purchased_products)
            {
                Debug.Log("p: " + p.title);
            }

            // Same routing as onAuthenticateResponse, but without the Facebook branch.
            if (user.profileTextureExists)
            {
                NavigationController.Instance.setUserDetails(user);
                NavigationController.Instance.goToHome();
            }
            else
            {
                takeProfileImage();
            }

            NetworkManager.Instance.downloadUserPurchases(user);
        }
        else
        {            
            setLoginErrorMessage(response.error);            
        }

        showHideEmailLoading(false);
    }

    /// <summary>
    /// Unlike the email handlers, this one never touches the spinner and always goes home on
    /// success, whether or not a profile picture exists. A failure closes the form and opens the
    /// message panel instead of writing into the title.
    /// </summary>
    public void onCreateFacebookUserResponse(CreateUserResponse response)
    {
        Debug.Log(this.GetType().ToString() + " onCreateFacebookUserResponse " + response);

        if (response.success && response.error.Length < 3)
        {       
            Debug.Log(this.GetType().ToString() + " in if ");
            DatabaseManager.SharedManager.save(response.user);
            User user = User.currentUser;
            showHideEmailPopUp(false);
            NavigationController.Instance.setUserDetails(user);

			NetworkManager.Instance.downloadProfileImage(user);
            NetworkManager.Instance.downloadUserPurchases(user);
            NavigationController.Instance.goToHome();
        }
        else
        {           
            showHideEmailPopUp(false); 
            showMessage("Error", response.error, response.error);            
        }
    }

    private void resetPassword()
    {
        // The OK button stays hidden while the request is pending, so it cannot be sent twice.
        // onForgotPasswordResponse shows it again only on error.
        passwordResetOkButton.gameObject.SetActive(false);
        NetworkManager.Instance.forgotPassword(onForgotPasswordResponse, passwordResetInput.text.Trim());
    }

    public void onForgotPasswordResponse(ForgotPasswordResponse response)
    {
        // An error longer than two characters counts as failure. On success the button stays
        // hidden, so another request needs the panel to be reopened through showPasswordReset.
        if (response.error.Length > 2)
        {
            passwordResetOkButton.gameObject.SetActive(true);
            setPaswordResetErrorMessage(response.error);
        }
        else
        {
            passwordResetOkButton.gameObject.SetActive(false);
            setPaswordResetSuccessMessage("Check your email for details");
        }
    }

    private float getLoginPanelHiddenPosition()
    {
    	// Shifts the panel up by the canvas fraction above its bottom anchor, which moves that
    	// edge to the top of the canvas. For a height of 1920 and anchorMin.y 0.25, the offset is
    	// 1440.
    	return m_canvasRectTransform.rect.height * (1f - loginPopUpPanelRectTransform.anchorMin.y);
    }

	private float getMessagePanelHiddenPosition()
    {
    	// Equals minus the height times anchorMax.y, which moves the top anchor edge down to the
    	// canvas bottom. For a height of 1920 and anchorMax.y 0.5, it gives 960 − 1920 = −960.
    	return m_canvasRectTransform.rect.height *(1f - messageRectTransform.anchorMax.y) - m_canvasRectTransform.rect.height;
    }

	private float getPasswordResetPanelHiddenPosition()
    {
    	// Same rule as the login panel, using the reset panel's own bottom anchor.
    	return m_canvasRectTransform.rect.height * (1f - passwordResetTransform.anchorMin.y);
    }

    private void takeProfileImage()
    {
        // Replaces this whole screen with the profile-photo prefab instead of going home.
        NavigationController.Instance.replaceScreenWithGameObject(profilePhotoScreenPrefab);
    }
}
