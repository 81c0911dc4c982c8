/*
 * Drives the main scene's navigation through its public calls and simulated frames. It reads the
 * current screen's anchored x to tell an open side menu (1080) from a shut one (0). home gives
 * each test a fresh world, a signed-in user with 3 tokens and half a second of frames. shows waits
 * out the transition and checks that one screen remains under the navigation object.
 */
using Facebook.Unity;
using UnityEngine;
using Xunit;
using ZaltaZa;

public class MenuTests
{
	static MainScene home()
	{
		World.Reset();
		World.SignedInUser(3);
		MainScene scene = MainScene.Build();
		Engine.Run(0.5f);
		return scene;
	}

	static float x(MainScene scene)
	{
		return World.Current(scene).GetComponent<RectTransform>().anchoredPosition.x;
	}

	/// <summary>Runs the transition out and checks that only the named screen is left, closed.</summary>
	static void shows(MainScene scene, string name)
	{
		Engine.Run(2.5f);
		Assert.Equal(name, World.Current(scene).name);
		Assert.Equal(0f, x(scene));
		Transform screens = scene.navigation.transform;
		Assert.Equal(1, screens.childCount);
		Assert.Same(World.Current(scene).transform, screens.GetChild(0));
	}

	[Fact]
	public void ToggleOpensAndClosesAndASwipeLeftCloses()
	{
		MainScene scene = home();
		scene.navigation.toggleMenu();
		Engine.Run(1f);
		Assert.Equal(1080f, x(scene));
		scene.navigation.toggleMenu();
		Engine.Run(1f);
		Assert.Equal(0f, x(scene));

		scene.navigation.toggleMenu();
		Engine.Run(1f);
		// A press left of the open screen starts no swipe.
		foreach (float start in new[] { 1000f, 1080f }) {
			Input.SetMouse(true, new Vector2(start, 900));
			Engine.Step(0.05f);
			Input.SetMouse(true, new Vector2(start - 300, 900));
			Engine.Step(0.05f);
			Input.SetMouse(false, new Vector2(start - 300, 900));
			Engine.Run(1f);
			// The press at 1000 is left of the open screen, so the menu stays at 1080. The press
			// at 1080 is on the screen, and dragging it 300 left closes the menu back to 0.
			Assert.Equal(start == 1080f ? 0f : 1080f, x(scene));
		}
	}

	[Fact]
	public void AMenuButtonSwapsScreensAndTheSameScreenOnlyClosesTheMenu()
	{
		MainScene scene = home();
		scene.navigation.toggleMenu();
		Engine.Run(1f);
		scene.navigation.menuScreenButton_pressed(scene.screens["BlogScreen"]);
		shows(scene, "BlogScreen");
		GameObject blog = World.Current(scene);
		scene.navigation.toggleMenu();
		Engine.Run(1f);
		// Pressing the button of the screen already shown only closes the menu and keeps the same
		// blog object.
		scene.navigation.menuScreenButton_pressed(scene.screens["BlogScreen"]);
		shows(scene, "BlogScreen");
		Assert.Same(blog, World.Current(scene));
	}

	[Fact]
	public void BackReturnsToTheEarlierScreenAndHomeReplaces()
	{
		MainScene scene = home();
		GameObject first = World.Current(scene);
		scene.navigation.appendScreenWithGameObject(scene.screens["BonusContentScreen"]);
		shows(scene, "BonusContentScreen");
		Assert.Equal(2, scene.navigation.numberOfAppenedScreens);
		scene.navigation.goBack();
		shows(scene, "HomeScreen");
		// Back builds the home screen again as a new object, and the appended count drops from 2
		// to 1.
		Assert.NotSame(first, World.Current(scene));
		Assert.Equal(1, scene.navigation.numberOfAppenedScreens);

		scene.navigation.menuScreenButton_pressed(scene.screens["BlogScreen"]);
		shows(scene, "BlogScreen");
		scene.navigation.goToHome();
		shows(scene, "HomeScreen");
	}

	[Fact]
	public void LogoutSignsEveryoneOutAndShowsLogin()
	{
		MainScene scene = World.Start();
		World.Current(scene).GetComponent<LoginPanel>().facebookLogin_clicked();
		World.Until(() => World.Current(scene).name == "HomeScreen", "home");
		// Waiting for the 64-wide downloaded image makes the later default-texture check show a
		// real change.
		World.Until(() => scene.navigation.profileImage.sprite != null && scene.navigation.profileImage.sprite.texture.width == 64, "the profile image");
		scene.navigation.logout_clicked();
		shows(scene, "LoginScreen");
		Assert.False(FB.IsLoggedIn);
		Assert.Null(User.currentUser);
		Assert.Same(scene.navigation.defaultProfileTexture, scene.navigation.profileImage.sprite.texture);
	}
}
