/*
 * Checks which first screen MainScene.Build picks from the stored user. With no stored user, or a
 * stored Facebook user without a Facebook login, it shows the login screen; a stored email user
 * goes home with the tokens label filled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ZaltaZa;

public class StartupTests
{
	[Fact]
	public void WithNoStoredUserTheLoginScreenIsShownAndContentIsFetched()
	{
		MainScene scene = World.Start();
		Assert.Equal("LoginScreen", World.Current(scene).name);
		World.Until(() => DailyFix.todaysDailyFix != null && BlogPost.latestBlogPosts(10).All(p => p.textureExists), "content");
		Assert.Equal(3, DailyFix.todaysDailyFix.exercises.Count);
		// The day's exercises come back ordered 1 to 3.
		Assert.Equal(new[] { 1, 2, 3 }, DailyFix.todaysDailyFix.exercises.Select(e => e.order));
	}

	[Fact]
	public void AStoredEmailUserGoesHomeWithTokensInTheMenu()
	{
		World.Reset();
		World.SignedInUser(tokens: 7);
		MainScene scene = MainScene.Build();
		Engine.Run(0.5f);
		Assert.Equal("HomeScreen", World.Current(scene).name);
		Assert.Equal("7 Store Tokens", scene.navigation.tokensLabel.text);
	}

	[Fact]
	public void AStoredFacebookUserWithNoFacebookLoginGoesBackToLogin()
	{
		World.Reset();
		DatabaseManager.SharedManager.save(new User { user_id = 7, facebook_id = "10000000001", app_bonus_content = new List<string>(), purchased_products = new List<Purchase>() });
		MainScene scene = MainScene.Build();
		Engine.Run(0.5f);
		Assert.Equal("LoginScreen", World.Current(scene).name);
		Assert.Null(User.currentUser);
	}
}
