/*
 * Exercises the NetworkManager singleton against the test server at World.Server. Some calls
 * report to a callback; others report through events or by storing results in DatabaseManager.
 * Reply wraps a callback call and runs frames until the reply arrives, so asserts read a decoded
 * response object. NewServerUser builds on Reply to make a fresh account with a unique address
 * from Email. Every test begins with World.Reset. The last test points serverAddress at a closed
 * port and then at a local HttpListener to check retries, and it restores the address in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using ZaltaZa;

public class NetworkTests
{
	static NetworkManager Net { get { return NetworkManager.Instance; } }

	/// <summary>
	/// Eight hex digits of a new Guid are appended to the prefix, so repeated runs against the same
	/// server never reuse an account.
	/// </summary>
	static string Email(string what)
	{
		return what + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
	}

	/// <summary>Makes the call and runs frames until its callback has the reply.</summary>
	static T Reply<T>(Action<Action<T>> call) where T : class
	{
		// reply starts null, and World.Until polls it until the callback sets it, which is why T
		// must be a class. The type name is the label of the wait.
		T reply = null;
		call(r => reply = r);
		World.Until(() => reply != null, typeof(T).Name);
		return reply;
	}

	static User NewServerUser(string what)
	{
		string email = Email(what);
		// Every account gets the same password and names, so the comment test can check the author
		// name built from them.
		return Reply<CreateUserResponse>(cb => Net.createUser(cb, email, "secret1", "Ann", "Lee")).user;
	}

	[Fact]
	public void FetchContentStoresTheContentDownloadsItsFilesOnTheMainThreadAndDropsStaleFiles()
	{
		World.Reset();
		// Two files are planted before the fetch; the final asserts expect the fetch to remove
		// both.
		string stale = Path.Combine(World.DataPath, "textures/BlogPost_99.png"), staleVideo = Path.Combine(World.DataPath, "videos/Exercise_4.mp4");
		Directory.CreateDirectory(Path.GetDirectoryName(stale));
		Directory.CreateDirectory(Path.GetDirectoryName(staleVideo));
		File.WriteAllText(stale, "old");
		File.WriteAllText(staleVideo, "old");
		var images = new List<BaseContent>();
		var videos = new List<Exercise>();
		bool offMain = false;
		// offMain is set if any completion event is raised off the main thread. The |= keeps a
		// single such event visible after later main-thread ones.
		Net.OnImageDownloadComplete += c => { offMain |= !Engine.isMainThread; images.Add(c); };
		Net.OnExerciseVideoDownloadComplete += e => { offMain |= !Engine.isMainThread; videos.Add(e); };
		Net.fetchContent();
		// The wait ends on the three videos of today's DailyFix. The asserts then expect the
		// database rows, the 12 image events and the files to be in place already.
		World.Until(() => videos.Count == 3, "today's videos");

		DatabaseManager db = DatabaseManager.SharedManager;
		// The stored server time must fall within the last minute, so it must come from this
		// fetch.
		Assert.InRange(db.serverTime.server_time, DateTime.Now.AddMinutes(-1), DateTime.Now);
		// Blog posts are expected in descending id order, 5 down to 1.
		Assert.Equal(new[] { 5, 4, 3, 2, 1 }, db.blogPosts().Select(p => p.id));
		Assert.Equal(new[] { "guide_pdf", "programme_1" }, db.products().Select(p => p.android_store_id));
		Assert.Equal(3, db.bonusContents().Count);
		Assert.Equal(new[] { "Squats", "Push-ups", "Lunges" }, DailyFix.todaysDailyFix.exercises.Select(e => e.exercise.title));
		Assert.Equal(new[] { 1, 3 }, Comment.latestPositiveComments().Select(c => c.id));
		Assert.Equal(12, images.Count);
		Assert.True(images.All(c => c.textureExists));
		Assert.Equal(new[] { 1, 2, 3 }, videos.Select(e => e.id));
		// The stored video must match the bytes served at its URL exactly.
		Assert.Equal(new WebClient().DownloadData(videos[0].video_url), File.ReadAllBytes(videos[0].videoPath));
		Assert.False(offMain);
		Assert.False(File.Exists(stale));
		Assert.False(File.Exists(staleVideo));
	}

	[Fact]
	public void CancellingTheContentThreadStopsARunningFetch()
	{
		World.Reset();
		int images = 0;
		Net.OnImageDownloadComplete += c => images++;
		Net.fetchContent();
		// Cancelling right after starting, before any frame runs, must give no image event within
		// three seconds and leave no DailyFix stored.
		Net.cancelExistingContentThread();
		Engine.RunUntil(() => images > 0, 3f);
		Assert.Equal(0, images);
		Assert.Null(DailyFix.todaysDailyFix);
	}

	[Fact]
	public void DailyFixCommentsAreStoredWithTheirImages()
	{
		World.Reset();
		var images = new List<BaseContent>();
		Net.OnImageDownloadComplete += c => images.Add(c);
		DailyFix fix = new DailyFix { id = 4 };
		Net.fetchPositiveDailyFixComments(fix);
		// For DailyFix 4 the positive comments are ids 1 and 3. Fetching all of its comments then
		// adds id 2, and three comment images arrive through OnImageDownloadComplete.
		World.Until(() => fix.latestComments().Count == 2, "the positive comments");
		Assert.Equal(new[] { 1, 3 }, fix.latestComments().Select(c => c.id));

		Net.fetchDailyFixComments(fix);
		World.Until(() => images.Count == 3, "comment images");
		Assert.Equal(new[] { 1, 2, 3 }, fix.latestComments().Select(c => c.id));
		Assert.True(images.All(c => c.textureExists));
	}

	[Fact]
	public void PurchasesDownloadOneAfterAnotherAndAFileAlreadyThereIsSkipped()
	{
		World.Reset();
		// The product list comes from the getContent reply with an early timestamp, which returns
		// both products, so no signed-in user is needed.
		List<Purchase> products = Reply<ContentResponse>(cb => Net.getContent(cb, "1979-11-11 13:00:00")).products;
		var events = new List<string>();
		Net.OnPurchaseWillBeDownloaded += id => events.Add("will " + id);
		Net.OnPurchaseDownloadBegun += id => events.Add("begun " + id);
		Net.OnPurchaseDownloadProgress += (id, p) => events.Add("progress " + id);
		Net.OnPurchaseDownloadComplete += id => events.Add("complete " + id);
		Net.downloadUserPurchases(new User { purchased_products = products });
		World.Until(() => events.Contains("complete 2"), "both downloads");
		// Distinct collapses the repeated progress events. Both products are announced first; then
		// each is begun, progressed and completed before the next begins.
		Assert.Equal(new[] { "will 1", "will 2", "begun 1", "progress 1", "complete 1", "begun 2", "progress 2", "complete 2" }, events.Distinct());
		Assert.True(products.All(p => new FileInfo(p.filePath).Length == p.file_size));

		events.Clear();
		// The first product's file is already on disk at full size, so downloading it again must
		// raise no event within a second.
		Net.downloadPurchase(products[0]);
		Engine.RunUntil(() => events.Count > 0, 1f);
		Assert.Empty(events);
	}

	[Fact]
	public void ADownloadedProfileImageIsShownInTheMenu()
	{
		World.Reset();
		World.SignedInUser(3);
		MainScene scene = MainScene.Build();
		Engine.Run(0.5f);
		User user = User.currentUser;
		// The token count is changed only locally. The menu label reading 9 therefore shows that
		// the menu was refreshed from this user after the download.
		user.tokens = 9;
		user.profile_image = World.Server + "/files/avatars/901.png";
		Assert.Null(scene.navigation.profileImage.sprite);
		Net.downloadProfileImage(user);
		World.Until(() => scene.navigation.tokensLabel.text == "9 Store Tokens", "menu details");
		Assert.True(user.profileTextureExists);
		Assert.Equal(new WebClient().DownloadData(user.profile_image), File.ReadAllBytes(user.profileTexturePath));
		// The served avatar is 8 pixels wide, which tells it apart from the default profile
		// texture.
		Assert.Equal(8, scene.navigation.profileImage.sprite.texture.width);
	}

	[Fact]
	public void BackgroundUserCallsUploadTheProfileImageAddTokensAndStoreNoUnpaidProduct()
	{
		World.Reset();
		User user = NewServerUser("photo");
		// A blank 32x32 texture is saved. The bytes the server later serves must equal the local
		// file written at profileTexturePath.
		user.profileTexture = MainScene.BlankTexture(32, 32);
		Net.saveProfileTexture(user);
		World.Until(() => World.Logged("post image response"), "upload reply");
		string uploaded = Reply<GetUserRecordsResponse>(cb => Net.getUserRecord(cb, user.email)).user.profile_image;
		Assert.Equal(File.ReadAllBytes(user.profileTexturePath), new WebClient().DownloadData(uploaded));

		// The receipt is an empty JSON object with a dummy signature. The stored user must come
		// back with no products.
		Net.purchaseInAppProduct(user, "guide_pdf", "{}", "signature");
		World.Until(() => User.currentUser != null, "stored purchase reply");
		Assert.Equal(user.email, User.currentUser.email);
		Assert.Empty(DatabaseManager.SharedManager.products(User.currentUser));

		Net.incrementTokens(user);
		// A fresh account starts at 0 tokens, as the next test shows, so this single increment
		// adds 3.
		World.Until(() => User.currentUser.tokens == 3, "stored tokens");
	}

	[Fact]
	public void UserCallsGiveTheirCallbackTheDecodedReply()
	{
		World.Reset();
		string email = Email("form");
		CreateUserResponse created = Reply<CreateUserResponse>(cb => Net.createUser(cb, email, "secret1", "forename", "Lee"));
		Assert.True(created.success);
		Assert.Equal(new[] { email, null, "Lee" }, new[] { created.user.email, created.user.first_name, created.user.last_name });
		AuthenticateUserResponse signedIn = Reply<AuthenticateUserResponse>(cb => Net.authenticate(cb, email, "secret1"));
		Assert.True(signedIn.authenticated);
		// After one create and one authenticate, app_logins is 2.
		Assert.Equal(2, signedIn.user.app_logins);
		Assert.Equal("", Reply<ForgotPasswordResponse>(cb => Net.forgotPassword(cb, email)).error);
		Assert.Equal(5, Reply<IncrementUserTokensResponse>(cb => Net.incrementTokens(cb, email, 5)).user.tokens);
		PurchaseBonusContentResponse bought = Reply<PurchaseBonusContentResponse>(cb => Net.purchaseContent(cb, created.user, new BonusContent { id = 2 }));
		// The account holds 5 tokens here; bonus content 2 costs 3, leaving 2. Its id is recorded
		// as the string "2".
		Assert.Equal(2, bought.user.tokens);
		Assert.Equal(new[] { "2" }, bought.user.app_bonus_content);
		byte[] png = MainScene.BlankTexture(8, 8).EncodeToPNG();
		CreateUserResponse uploaded = Reply<CreateUserResponse>(cb => Net.uploadProfileImage(cb, email, png));
		Assert.Equal(png, new WebClient().DownloadData(uploaded.user.profile_image));
		Assert.Equal(uploaded.user.profile_image, Reply<GetUserRecordsResponse>(cb => Net.getUserRecord(cb, email)).user.profile_image);

		string social = Email("social");
		// This createUser overload takes names, gender and a Facebook id instead of a password.
		// createFacebookUser with the same id then returns the same user_id with a second login
		// counted.
		CreateUserResponse viaForm = Reply<CreateUserResponse>(cb => Net.createUser(cb, social, "Bo", "Ray", "male", "100200300"));
		Assert.Equal(new[] { social, "male", "100200300" }, new[] { viaForm.user.email, viaForm.user.gender, viaForm.user.facebook_id });
		FacebookUserInfo fb = new FacebookUserInfo { id = "100200300", email = social, first_name = "Bo", last_name = "Ray", gender = "male" };
		CreateUserResponse viaInfo = Reply<CreateUserResponse>(cb => Net.createFacebookUser(cb, fb));
		Assert.Equal(viaForm.user.user_id, viaInfo.user.user_id);
		Assert.Equal(2, viaInfo.user.app_logins);
	}

	[Fact]
	public void ContentAndCommentCallsGiveTheirCallbackTheDecodedReply()
	{
		World.Reset();
		ContentResponse content = Reply<ContentResponse>(cb => Net.getContent(cb, "1979-11-11 13:00:00"));
		// The counts are checked in the order blog posts, products, bonus content, exercises and
		// daily fixes.
		Assert.Equal(new[] { 5, 2, 3, 4, 4 }, new[] { content.blog_posts.Count, content.products.Count, content.bonus_content.Count, content.exercises.Count, content.daily_fixes.Count });
		Assert.Equal(589, content.products[0].file_size);
		DailyFix fix = content.daily_fixes.Single(f => f.id == 4);
		Assert.Equal(new[] { 1, 2, 3 }, fix.exercises.Select(e => e.id));
		// All comments for DailyFix 4 are ids 1 to 3. The positive-comments call takes no DailyFix
		// and returns 1, 3, 4 and 6.
		Assert.Equal(new[] { 1, 2, 3 }, Reply<CommentResponse>(cb => Net.getDailyFixComments(cb, fix)).comments.Select(c => c.id));
		Assert.Equal(new[] { 1, 3, 4, 6 }, Reply<CommentResponse>(cb => Net.getPositiveComments(cb)).comments.Select(c => c.id));
		User user = NewServerUser("comment");
		CommentResponse added = Reply<CommentResponse>(cb => Net.addDailyFixComment(cb, user, fix, "Loved the squats"));
		Assert.Equal("Loved the squats", added.comments[0].comment);
		Assert.Equal("Ann Lee", added.comments[0].user_name);
		// The reply lists the comments with the new one first, so the count grows from 3 to 4.
		Assert.Equal(4, added.comments.Count);
	}

	[Fact]
	public void ARefusedCallReachesTheCallbackWithItsErrorAndAFailedRequestIsSentAgain()
	{
		World.Reset();
		User user = NewServerUser("refused");
		AuthenticateUserResponse refused = Reply<AuthenticateUserResponse>(cb => Net.authenticate(cb, user.email, "wrong"));
		// A wrong password still reaches the callback, with the server's error text and
		// authenticated false.
		Assert.Equal("Incorrect password", refused.error);
		Assert.False(refused.authenticated);

		// Binding port 0 lets the OS pick a free port. Stopping the listener at once leaves
		// nothing listening there, so every request fails to connect.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		NetworkManager.serverAddress = "http://127.0.0.1:" + port;
		HttpListener flaky = new HttpListener();
		try {
			bool called = false;
			Net.forgotPassword(r => called = true, user.email);
			string error = "http://127.0.0.1:" + port + "/api/v1/forgot_password - error - ";
			// One first attempt plus five retries log six errors, and after them the callback is
			// never called.
			World.Until(() => World.Log.Count(l => l.StartsWith(error)) == 6, "five retries");
			Engine.RunUntil(() => called, 1f);
			Assert.False(called);
			Assert.Equal(6, World.Log.Count(l => l.StartsWith(error)));

			// A server that fails once is sent the same form again, and its reply reaches the callback.
			flaky.Prefixes.Add(NetworkManager.serverAddress + "/");
			flaky.Start();
			List<string> forms = new List<string>();
			// The thread answers exactly two requests: the first with status 500, the second with
			// 200. Both carry a JSON body with an empty error.
			new Thread(() => {
				for (int i = 0; i < 2; i++) {
					HttpListenerContext c = flaky.GetContext();
					forms.Add(new StreamReader(c.Request.InputStream).ReadToEnd());
					c.Response.StatusCode = i == 0 ? 500 : 200;
					byte[] body = Encoding.UTF8.GetBytes("{\"error\":\"\"}");
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			}) { IsBackground = true }.Start();
			Assert.Equal("", Reply<ForgotPasswordResponse>(cb => Net.forgotPassword(cb, user.email)).error);
			Assert.Equal(2, forms.Count);
			// The retried body must equal the first one and carry the URL-escaped email.
			Assert.Equal(forms[0], forms[1]);
			Assert.Contains(Uri.EscapeDataString(user.email), forms[1]);
		} finally {
			// Closing the listener and restoring serverAddress in finally keeps later tests on the
			// normal server even when an assert fails.
			flaky.Close();
			NetworkManager.serverAddress = World.Server;
		}
	}
}
