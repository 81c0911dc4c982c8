using System;
using System.IO;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZaltaZa;

public class LoginTests
{
	static LoginPanel login(MainScene scene)
	{
		// The panel is read from whatever screen is current, so this only works while the login
		// screen is showing.
		return World.Current(scene).GetComponent<LoginPanel>();
	}

	static void fill(LoginPanel panel, string email, string password, string first = "", string last = "")
	{
		panel.emailInput.text = email;
		panel.passwordInput.text = password;
		panel.firstNameInput.text = first;
		panel.lastNameInput.text = last;
	}

	static string unique()
	{
		// Ten hex characters of a new Guid give an address no earlier run has registered.
		return "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
	}

	[Fact]
	public void EachRegisterRuleWritesItsMessageAndSendsNothing()
	{
		LoginPanel panel = login(World.Start());
		panel.showRegisterPopUp_pressed();
		string email = unique();
		// Each row is email, password, first name, surname and the message expected, and each
		// breaks exactly one rule.
		string[][] cases = {
			new[] { "", "secret1", "A", "B", "Email Required" },
			new[] { "nobody.example", "secret1", "A", "B", "Valid Email Required" },
			new[] { email, "", "A", "B", "Pasword Required" },
			new[] { email, "12345", "A", "B", "Pasword must be atleast 6 charactes" },
			new[] { email, "secret1", "", "B", "First name required" },
			new[] { email, "secret1", "A", "", "Surname required" },
		};
		foreach (string[] c in cases) {
			fill(panel, c[0], c[1], c[2], c[3]);
			panel.signInOrRegisterButton_pressed();
			// The message sits inside markup, so matching between the tag brackets checks the
			// whole message.
			Assert.Contains(">" + c[4] + "<", panel.signinTitle.text);
			// The button stays active because no request was started.
			Assert.True(panel.signinRegisterButton.gameObject.activeSelf);
		}
		// After a second, no create-user response may have been logged, confirming no request went
		// out.
		Engine.Run(1f);
		Assert.False(World.Logged("onCreateUserResponse"));
	}

	[Fact]
	public void RegisterCreatesTheUserAndShowsTheProfilePhotoScreen()
	{
		MainScene scene = World.Start();
		LoginPanel panel = login(scene);
		string email = unique();
		panel.showRegisterPopUp_pressed();
		fill(panel, email, "secret1", "Ann", "Lee");
		panel.signInOrRegisterButton_pressed();
		// The button is hidden while the register request is in flight.
		Assert.False(panel.signinRegisterButton.gameObject.activeSelf);
		// A new user with no profile image is sent to the photo screen rather than home.
		World.Until(() => World.Current(scene).name == "ProfilePhotoScreen", "profile photo screen");
		User user = User.currentUser;
		Assert.Equal(email, user.email);
		Assert.Equal("Ann", user.first_name);
		Assert.True(user.is_logged_in);
	}

	[Fact]
	public void RegisterWithATakenEmailShowsTheServersError()
	{
		LoginPanel panel = login(World.Start());
		panel.showRegisterPopUp_pressed();
		fill(panel, "demo@example.com", "secret1", "Ann", "Lee");
		panel.signInOrRegisterButton_pressed();
		World.Until(() => panel.signinTitle.text.Contains("already exists"), "the server's error");
		Assert.True(panel.signinRegisterButton.gameObject.activeSelf);
		Assert.Null(User.currentUser);
	}

	[Fact]
	public void SignInWithAWrongPasswordShowsTheServersError()
	{
		LoginPanel panel = login(World.Start());
		// Passing true selects sign-in mode, which the button text then reads as "Sign In".
		panel.switch_clicked(true);
		fill(panel, "demo@example.com", "wrong-password");
		panel.signInOrRegisterButton_pressed();
		World.Until(() => panel.signinTitle.text.Contains("Incorrect password"), "the server's error");
		Assert.True(panel.signinRegisterButton.gameObject.activeSelf);
	}

	[Fact]
	public void SignInGoesHomeShowsTokensAndQueuesPurchases()
	{
		MainScene scene = World.Start();
		// A stored profile image for the demo user (id 1) sends the sign-in home.
		File.WriteAllBytes(new User { user_id = 1 }.profileTexturePath, MainScene.BlankTexture(8, 8).EncodeToJPG());
		int queued = 0;
		// Counts the purchases queued for download after sign-in; the demo account is expected to
		// queue one.
		NetworkManager.Instance.OnPurchaseWillBeDownloaded += id => queued++;
		LoginPanel panel = login(scene);
		panel.switch_clicked(true);
		Assert.Equal("Sign In", panel.signinRegisterButtonText.text);
		fill(panel, "demo@example.com", "demo1234");
		panel.signInOrRegisterButton_pressed();
		World.Until(() => World.Current(scene).name == "HomeScreen", "home");
		Assert.Equal("5 Store Tokens", scene.navigation.tokensLabel.text);
		Assert.Equal(1, queued);
		Purchase guide = User.currentUser.purchased_products.Find(p => p.android_store_id == "guide_pdf");
		// The queued guide download must finish writing a file of the expected size.
		World.Until(() => guide.fileExists, "the purchase's file");
	}

	[Fact]
	public void FacebookSignInStoresTheUserAndGoesHome()
	{
		MainScene scene = World.Start();
		login(scene).facebookLogin_clicked();
		// The login call completes synchronously, so FB is initialized and logged in straight
		// after it.
		Assert.True(FB.IsInitialized && FB.IsLoggedIn);
		World.Until(() => World.Current(scene).name == "HomeScreen", "home");
		User user = User.currentUser;
		Assert.Equal(FB.account.id, user.facebook_id);
		Assert.Equal(FB.account.email, user.email);
		Assert.Equal("0 Store Tokens", scene.navigation.tokensLabel.text);
		// The server gives a new Facebook user a 64 px placeholder avatar, which the menu then shows.
		World.Until(() => scene.navigation.profileImage.sprite != null && scene.navigation.profileImage.sprite.texture.width == 64, "the profile image");
		// No step of the sign-in, image load included, may log an exception.
		Assert.DoesNotContain(World.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void AFacebookErrorOrCancelShowsTheMessagePanel()
	{
		MainScene scene = World.Start();
		LoginPanel panel = login(scene);
		foreach (string answer in new[] { "Network error", "cancel" }) {
			// Closing the message and running a second first makes each round start from a hidden
			// panel.
			panel.messageClose_clicked();
			Engine.Run(1f);
			FB.nextLoginAnswer = answer;
			panel.facebookLogin_clicked();
			Engine.Run(1f);
			// A y of 0 means the message panel has slid fully into view.
			Assert.Equal(0f, panel.messageRectTransform.anchoredPosition.y);
			Assert.Equal(answer == "cancel" ? "Your login was cancelled" : "Could not login with Facebook", panel.messageLabel.text);
			Assert.EndsWith(answer == "cancel" ? "Login Cancelled" : "Error Occurred", panel.messageTitle.text);
		}
		Assert.Equal("LoginScreen", World.Current(scene).name);
		Assert.Null(User.currentUser);
	}

	[Fact]
	public void ResetPasswordAnswersUnknownAndKnownEmails()
	{
		LoginPanel panel = login(World.Start());
		panel.showPasswordReset_click();
		// The reset panel slides in, so typing waits until it is in place.
		World.Until(() => panel.passwordResetTransform.anchoredPosition.y == 0f, "the reset panel");
		panel.passwordResetInput.text = unique();
		panel.resetPassowrd_click();
		// The OK button is hidden while the reset request is in flight and shown again with the
		// answer.
		Assert.False(panel.passwordResetOkButton.gameObject.activeSelf);
		World.Until(() => panel.passwordResetTitle.text.StartsWith("<color=#f00000ff>No account"), "the red error");
		Assert.True(panel.passwordResetOkButton.gameObject.activeSelf);
		// Spaces around the address must be trimmed for the known account to be found.
		panel.passwordResetInput.text = " demo@example.com ";
		panel.resetPassowrd_click();
		World.Until(() => panel.passwordResetTitle.text == "<color=#006000ff>Check your email for details</color>", "the green answer");
		// After a successful reset the OK button stays hidden.
		Assert.False(panel.passwordResetOkButton.gameObject.activeSelf);
	}

	[Fact]
	public void PanelButtonsMoveOrChangeWhatTheyName()
	{
		LoginPanel panel = login(World.Start());
		// Hidden positions are captured before anything opens, so closing can be checked against
		// them.
		float popUpHidden = panel.loginPopUpPanelRectTransform.anchoredPosition.y;
		float messageHidden = panel.messageRectTransform.anchoredPosition.y;
		float resetHidden = panel.passwordResetTransform.anchoredPosition.y;
		panel.showRegisterPopUp_pressed();
		// Revealing the password shows it as standard text and drops the trailing space; releasing
		// masks it again.
		panel.passwordInput.text = "secret1 ";
		panel.showHidePassword_hover(true);
		Assert.Equal(InputField.ContentType.Standard, panel.passwordInput.contentType);
		Assert.Equal("secret1", panel.passwordInput.text);
		panel.showHidePassword_hover(false);
		Assert.Equal(InputField.ContentType.Password, panel.passwordInput.contentType);
		Engine.Run(1f);
		Assert.Equal(0f, panel.loginPopUpPanelRectTransform.anchoredPosition.y);
		// Hiding the pop-up, a cancelled Facebook login and opening the reset panel run together;
		// two seconds let each slide finish.
		panel.hidePopUp_pressed();
		FB.nextLoginAnswer = "cancel";
		panel.facebookLogin_clicked();
		panel.showPasswordReset_click();
		Engine.Run(2f);
		Assert.Equal(popUpHidden, panel.loginPopUpPanelRectTransform.anchoredPosition.y);
		Assert.Equal(0f, panel.messageRectTransform.anchoredPosition.y);
		Assert.Equal(0f, panel.passwordResetTransform.anchoredPosition.y);
		// Closing both panels returns each to the hidden position captured at the start.
		panel.messageClose_clicked();
		panel.closePasswordReset_click();
		Engine.Run(2f);
		Assert.Equal(messageHidden, panel.messageRectTransform.anchoredPosition.y);
		Assert.Equal(resetHidden, panel.passwordResetTransform.anchoredPosition.y);
	}
}
