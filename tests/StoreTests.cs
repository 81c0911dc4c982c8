/*
 * Runs the blog, bonus store, product and programme screens from a built main scene, with users
 * signed in through the server calls. withContent resets the world, runs an optional sign-in,
 * builds the scene, then waits until the 5 blog images, 2 product images and 3 bonus images are on
 * disk. open and product show a screen and step a frame before the caller reads it. Results are
 * read from labels, sprites and World.Log lines. Store callbacks are fed by sending messages to
 * the GalveLioPluginListener's game object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ZaltaZa;

/// <summary>
/// Blog, bonus content store, product screen and programme cells, run from the main scene against
/// the server replacement.
/// </summary>
public class StoreTests
{
	const string Demo = "demo@example.com";

	[Fact]
	public void BlogShowsNewestPostsOpensTappedPagesAndBackClosesTheWebView()
	{
		// The newest post's image is deleted after the fetch, so its cell starts with no sprite
		// until a new fetch brings the image back.
		MainScene scene = withContent(() => World.SignedInUser(3));
		BlogPost[] posts = BlogPost.latestBlogPosts(30).ToArray();
		File.Delete(posts[0].texturePath);
		BlogPanel panel = open<BlogPanel>(scene, "BlogScreen");
		BlogCell[] cells = children<BlogCell>(panel.gridLayout);
		Assert.Equal(posts.Select(p => p.url), cells.Select(c => c.url));
		Assert.Equal(new[] { false, true, true, true, false }, cells.Select(c => c.image.sprite != null));
		Engine.Run(0.8f);
		// The fifth cell's image arrives later: it is still empty after 0.8 s of frames, and the
		// next wait is given 0.5.
		Assert.Null(cells[4].image.sprite);
		World.Until(() => cells[4].image.sprite != null, "the fifth image", 0.5f);

		// A fresh fetch downloads the deleted image again, and the existing first cell shows it.
		NetworkManager.Instance.cancelExistingContentThread();
		NetworkManager.Instance.fetchContent();
		World.Until(() => cells[0].image.sprite != null, "the downloaded image fills its cell");

		Vector2 at = new Vector2(300, 500);
		// tap takes the release point before the press point. A quick tap in place opens the post
		// in the web view.
		tap(cells[1], at, at, 0.05f);
		Assert.True(GalveLioPlugin.SharedManager.IsWebViewVisible());
		Assert.True(World.Logged("WebView showing " + posts[1].url));
		// None of the next three taps on the third post may open it: one made while the web view
		// is showing, one dragged 40 px, and one held for 0.3 s.
		tap(cells[2], at, at, 0.05f);
		Engine.Run(1.2f);
		tap(cells[2], at + new Vector2(40, 0), at, 0.05f);
		tap(cells[2], at, at, 0.3f);
		Assert.False(World.Logged("WebView showing " + posts[2].url));

		// The first Escape closes only the web view; the second goes back from the blog to home.
		Input.PressKey(KeyCode.Escape);
		Engine.Step(0.05f);
		Assert.False(GalveLioPlugin.SharedManager.IsWebViewVisible());
		Assert.Equal("BlogScreen", World.Current(scene).name);
		Input.PressKey(KeyCode.Escape);
		Engine.Step(0.05f);
		Assert.Equal("HomeScreen", World.Current(scene).name);
	}

	[Fact]
	public void BonusStoreBuysAnItemWithTokensThenShowsIt()
	{
		// newUser(4) gives a fresh server account with 4 tokens.
		MainScene scene = withContent(() => newUser(4));
		BonusContentPanel panel = open<BonusContentPanel>(scene, "BonusContentScreen");
		BonusContentCell[] cells = children<BonusContentCell>(panel.gridLayout);
		// Cell titles may end in newlines, which are trimmed before comparing.
		Assert.Equal(BonusContent.allBonusContents.Select(b => b.title), cells.Select(c => c.label.text.TrimEnd('\n')));
		Assert.Equal(new[] { "10 Tokens", "3 Tokens", "2 Tokens" }, cells.Select(c => c.tokensLabel.text));
		Assert.True(cells.All(c => c.tokensGameObject.activeSelf));
		Assert.Equal("Store Tokens:  4", panel.tokensLabel.text);

		// The third item costs 2 of the 4 tokens, so its popup offers the purchase and slides to y
		// = 0.
		cells[2].OnPointerClick(null);
		Engine.Run(1f);
		Assert.Equal("Purchase Item", panel.popupTitleLabel.text);
		Assert.True(panel.purchaseButton.gameObject.activeSelf);
		Assert.Equal(0f, panel.popupRectTransform.anchoredPosition.y, 1);
		panel.purchaseItem_clicked();
		World.Until(() => panel.popupTitleLabel.text == "Item Purchased", "the purchase");
		// The menu and the panel both show the 2 tokens left, and only the bought item hides its
		// price.
		Assert.Equal("2 Store Tokens", scene.navigation.tokensLabel.text);
		Assert.Equal("Store Tokens:  2", panel.tokensLabel.text);
		Assert.Equal(new[] { true, true, false }, cells.Select(c => c.tokensGameObject.activeSelf));
		Assert.Contains(User.currentUser.bonusContents, b => b.id == 1);

		// Tapping an item already owned opens its url in the web view.
		cells[2].OnPointerClick(null);
		Assert.True(World.Logged("WebView showing " + cells[2].bonusContent.url));
	}

	[Fact]
	public void BonusStoreAsksForLoginAndTokensAndShowsTheServersRefusal()
	{
		MainScene scene = withContent();
		BonusContentPanel panel = open<BonusContentPanel>(scene, "BonusContentScreen");
		// With nobody signed in, tapping an item asks for login and hides the purchase button.
		children<BonusContentCell>(panel.gridLayout)[2].OnPointerClick(null);
		Assert.Equal("Login Required", panel.popupTitleLabel.text);
		Assert.False(panel.purchaseButton.gameObject.activeSelf);

		// The blog is opened first because pressing the store's button while the store is shown
		// would only close the menu.
		World.SignedInUser(5);
		open<BlogPanel>(scene, "BlogScreen");
		panel = open<BonusContentPanel>(scene, "BonusContentScreen");
		BonusContentCell[] cells = children<BonusContentCell>(panel.gridLayout);
		cells[0].OnPointerClick(null);
		// The first item costs 10, more than the 5 held, so its popup gives no purchase button.
		Assert.Equal("Insufficent Tokens", panel.popupTitleLabel.text);
		Assert.False(panel.purchaseButton.gameObject.activeSelf);
		cells[1].OnPointerClick(null);
		// The second item costs 3, which 5 tokens cover locally, but the server has no account for
		// this user. The server refuses, and the tokens stay at 5.
		panel.purchaseItem_clicked();
		World.Until(() => panel.popupTitleLabel.text == "Could Not Purchase Item", "the refusal");
		Assert.Contains("No account with this e-mail address", panel.popupMessageLabel.text);
		Assert.Equal(5, User.currentUser.tokens);
	}

	[Fact]
	public void ProductScreenOffersThePriceComesBackAfterARefusedPurchaseAndTakesNewPrices()
	{
		MainScene scene = withContent(() => signIn(Demo, "demo1234"));
		// Product 2 is the programme, priced at $9.99 and not bought by the signed-in account.
		Purchase programme = Purchase.withId(2);
		ProductPanel panel = product(scene, programme);
		Assert.Equal(programme.title, panel.titleLabel.text);
		Assert.Equal(programme.description, panel.descriptionLabel.text);
		Assert.Equal(8, panel.image.sprite.texture.width);
		Assert.Equal("$9.99", panel.buttonLabel.text);
		Assert.True(panel.buyButton.gameObject.activeSelf);

		// The buy button hides while the store purchase runs and comes back after the failure is
		// logged.
		panel.purchaseButton_click();
		Assert.False(panel.buyButton.gameObject.activeSelf);
		World.Until(() => panel.buyButton.gameObject.activeSelf, "the button after the refused purchase");
		Assert.True(World.Logged("onPurchaseFailed"));

		// An onSkuDetails message with a new price updates both the button label and the stored
		// Purchase price.
		GalveLioPluginListener.Instance.gameObject.SendMessage("onSkuDetails", "{\"skus\":[{\"productId\":\"programme_1\",\"priceValue\":7.49}]}");
		Assert.Equal("$7.49", panel.buttonLabel.text);
		Assert.Equal(7.49f, Purchase.withId(2).price);
	}

	[Fact]
	public void ProductScreenDownloadsABoughtProductThenOpensItOncePerPress()
	{
		MainScene scene = withContent(() => signIn(Demo, "demo1234"));
		Purchase guide = Purchase.withId(1);
		ProductPanel panel = product(scene, guide);
		// The guide is already bought, so the title carries a grey download note and the buy
		// button stays hidden until the file is downloaded.
		Assert.Equal("<color=#999999ff>Will Download:</color> " + guide.title, panel.titleLabel.text);
		Assert.False(panel.buyButton.gameObject.activeSelf);

		NetworkManager.Instance.downloadUserPurchases(User.currentUser);
		World.Until(() => panel.buttonLabel.text == "OPEN", "the download");
		Assert.True(World.Logged("ProductPanel.OnPurchaseDownloadBegun = " + guide.title + ", True"));
		Assert.Equal(1f, panel.progressImage.fillAmount);
		Assert.False(panel.progressImage.gameObject.activeSelf);
		Assert.True(panel.buyButton.gameObject.activeSelf);

		Engine.Run(1.5f);
		// Two presses in a row open the PDF only once.
		panel.purchaseButton_click();
		panel.purchaseButton_click();
		Assert.Single(World.Log, l => l == "Viewer opened PDF " + guide.filePath);
	}

	[Fact]
	public void ACompletedStorePurchaseIsSentToTheServerForTheCurrentUser()
	{
		withContent(() => signIn(Demo, "demo1234"));
		// The message is the purchase JSON, a newline, then the signature. The server cannot
		// verify it, so the user's products stay unchanged.
		GalveLioPluginListener.Instance.gameObject.SendMessage("onPurchaseCompleted", "{\"orderId\":\"o-1\",\"productId\":\"programme_1\",\"purchaseToken\":\"t\"}\nsignature");
		World.Until(() => World.Logged("could not be verified"), "the server's answer");
		Engine.Run(0.5f);
		Assert.Equal(new[] { "guide_pdf" }, User.currentUser.purchased_products.Select(p => p.android_store_id));
	}

	[Fact]
	public void ProgrammesScreenListsTheProductsAndATapOpensTheBoughtGuideElseTheProductScreen()
	{
		MainScene scene = withContent(() => signIn(Demo, "demo1234"));
		NetworkManager.Instance.downloadUserPurchases(User.currentUser);
		World.Until(() => Purchase.withId(1).fileExists, "the guide's download");
		ProgramCell[] cells = programmes(scene);
		Assert.Equal(new[] { "Training guide", "Twelve week programme" }, cells.Select(c => c.text.text));
		Assert.Equal(new[] { "$4.99", "$9.99" }, cells.Select(c => c.priceLabel.text));
		Assert.Equal(8, cells[1].image.sprite.texture.width);

		// Two taps on the bought guide open its PDF only once. A tap on the unbought programme
		// opens ProductScreen with its price.
		cells[0].OnPointerClick(null);
		cells[0].OnPointerClick(null);
		Assert.Single(World.Log, l => l == "Viewer opened PDF " + Purchase.withId(1).filePath);
		Engine.Run(1.3f);
		cells[1].OnPointerClick(null);
		Assert.Equal("ProductScreen", World.Current(scene).name);
		Engine.Step(0.05f);
		Assert.Equal("$9.99", World.Current(scene).GetComponent<ProductPanel>().buttonLabel.text);
	}

	[Fact]
	public void ProgrammeCellOpensABoughtProgrammeButNotAFileThatWasNotBought()
	{
		MainScene scene = withContent(() => World.SignedInUser());
		User user = User.currentUser;
		user.app_bonus_content = new List<string>();
		// The stored user owns only product 2, yet both files are downloaded, so product 1 has a
		// file but no purchase.
		user.purchased_products = new List<Purchase> { Purchase.withId(2) };
		DatabaseManager.SharedManager.save(user);
		NetworkManager.Instance.downloadPurchase(Purchase.withId(1));
		NetworkManager.Instance.downloadPurchase(Purchase.withId(2));
		World.Until(() => Purchase.withId(1).fileExists && Purchase.withId(2).fileExists, "the downloads");
		ProgramCell[] cells = programmes(scene);

		cells[1].OnPointerClick(null);
		// The bought programme opens in the programme viewer. The guide's file, though present, is
		// not opened; the tap leads to ProductScreen.
		Assert.True(World.Logged("Viewer opened Program " + Purchase.withId(2).filePath));
		Engine.Run(1.3f);
		cells[0].OnPointerClick(null);
		Assert.Equal("ProductScreen", World.Current(scene).name);
		Assert.False(World.Logged("Viewer opened PDF"));
	}

	// ---- helpers ----

	/// <summary>A clean scene with the content and its images fetched; signIn runs first.</summary>
	static MainScene withContent(Func<User> signIn = null)
	{
		World.Reset();
		// signIn runs before Build, so the scene starts with that user stored.
		if (signIn != null) signIn();
		MainScene scene = MainScene.Build();
		World.Until(() => BlogPost.latestBlogPosts(30).Count(p => p.textureExists) == 5 && Purchase.allProducts.Count(p => p.textureExists) == 2
			&& BonusContent.allBonusContents.Count(b => b.textureExists) == 3, "content");
		// The cells' types load now, as on the first screen that shows them: a tap right after is taken.
		typeof(BlogCell).TypeInitializer.Invoke(null, null);
		typeof(ProgramCell).TypeInitializer.Invoke(null, null);
		return scene;
	}

	static User signIn(string email, string password)
	{
		bool done = false;
		// The callback stores the returned user, which the method then reads back as
		// User.currentUser.
		NetworkManager.Instance.authenticate(r => { DatabaseManager.SharedManager.save(r.user); done = true; }, email, password);
		World.Until(() => done, "sign in");
		return User.currentUser;
	}

	/// <summary>A new user on the server with the given tokens, stored as signed in.</summary>
	static User newUser(int tokens)
	{
		string email = "store-" + Guid.NewGuid().ToString("N") + "@example.com";
		bool done = false;
		// The account is created, then given its tokens inside the create callback. Only the
		// incrementTokens reply is stored, and done waits for that second reply.
		NetworkManager.Instance.createUser(r => NetworkManager.Instance.incrementTokens(t => { DatabaseManager.SharedManager.save(t.user); done = true; }, email, tokens), email, "secret12");
		World.Until(() => done, "a new user");
		return User.currentUser;
	}

	static T open<T>(MainScene scene, string screen) where T : Component
	{
		scene.navigation.menuScreenButton_pressed(scene.screens[screen]);
		World.Until(() => World.Current(scene).name == screen, screen);
		// One frame is stepped after the screen becomes current, before the caller reads its
		// cells.
		Engine.Step(0.05f);
		return World.Current(scene).GetComponent<T>();
	}

	static ProductPanel product(MainScene scene, Purchase purchase)
	{
		scene.navigation.appendScreenWithGameObject(scene.screens["ProductScreen"], purchase);
		// One frame is stepped after the screen is appended, before the panel is read.
		Engine.Step(0.05f);
		return World.Current(scene).GetComponent<ProductPanel>();
	}

	static ProgramCell[] programmes(MainScene scene)
	{
		return children<ProgramCell>(open<ProgramsPanel>(scene, "ProgramsScreen").gridLayout);
	}

	static T[] children<T>(Component parent)
	{
		// Components are read from the direct children in order. A child without T gives null.
		return parent.transform.Cast<Transform>().Select(t => t.GetComponent<T>()).ToArray();
	}

	/// <summary>A press on a blog cell from pressedAt, leaving it at releasedAt after the given time.</summary>
	static void tap(BlogCell cell, Vector2 releasedAt, Vector2 pressedAt, float seconds)
	{
		// Enter, a wait of the given time, then exit make up the tap the cell receives. Different
		// press and release points make it a drag.
		PointerEventData data = new PointerEventData(null) { position = releasedAt, pressPosition = pressedAt };
		cell.OnPointerEnter(data);
		Engine.Run(seconds);
		cell.OnPointerExit(data);
	}
}
