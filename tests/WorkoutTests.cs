/*
 * Drives the example scene through the workout flow: home's button, today's workout screen, the
 * exercise screens, and the results with their rewards, streak stars and comments. Every test
 * begins from Home(), which waits for content and videos to arrive. Tests then change state either
 * through the app's own methods or by deleting database rows with Sql. Open<T> waits for a screen
 * to be current and fully slid in before a test reads it. Cells<T> reads the grid cells that hold
 * exercises and comments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SQLite;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZaltaZa;

/// <summary>
/// Home's workout button, today's workout, the exercise flow and the results, from the example's
/// scene against the server replacement's catalogue (today's fix 4: Squats, Push-ups, Lunges, each
/// 10 reps x 2 sets, rest 30/60/90; fixes 1..3 on the three days before).
/// </summary>
public class WorkoutTests
{
	/// <summary>
	/// Expected text of the two seeded comments, bold name then comment, as both the workout and
	/// the results screens show them.
	/// </summary>
	const string Jane = "<b>Jane Doe</b>\nGreat start to the day, loved it!";
	const string Alex = "<b>Alex Kim</b>\nDone before breakfast, feeling strong.";

	/// <summary>A signed-in user on home, once today's content, avatars and videos are downloaded.</summary>
	static MainScene Home()
	{
		World.Reset();
		World.SignedInUser();
		MainScene scene = MainScene.Build();
		// Screens opened before all three conditions hold would see partial content. The 0.2 s run
		// afterwards lets home settle.
		World.Until(() => DailyFix.todaysDailyFix != null && DailyFix.todaysDailyFix.exercises.All(e => e.exercise.videoExists) && !Fetching(), "today's content and videos");
		Engine.Run(0.2f);
		return scene;
	}

	/// <summary>Whether the content thread still runs: fetchContent does nothing until it ends.</summary>
	static bool Fetching()
	{
		object thread = typeof(NetworkManager).GetField("m_getContentThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(NetworkManager.Instance);
		// A null field and a finished thread both count as not fetching.
		return thread != null && ((UnityThreading.ActionThread)thread).IsAlive;
	}

	static T Open<T>(MainScene scene, string screen)
	{
		// A screen counts as open only once it is current and slid fully in at x = 0. The extra
		// step lets it finish setting up before its component is returned.
		World.Until(() => World.Current(scene).name == screen && World.Current(scene).GetComponent<RectTransform>().anchoredPosition.x == 0, screen);
		Engine.Step();
		return World.Current(scene).GetComponent<T>();
	}

	static List<T> Cells<T>(Component grid)
	{
		// Only direct children are read, in sibling order, and a child without T yields null.
		return grid.transform.Cast<Transform>().Select(t => t.GetComponent<T>()).ToList();
	}

	static void Sql(string sql)
	{
		// Opens the app's database file directly so tests can delete rows. The using block closes
		// the connection after each call.
		using (SQLiteConnection db = new SQLiteConnection(Path.Combine(World.DataPath, "galvelio.db")))
			db.Execute(sql);
	}

	static void Completed(params int[] fixIds)
	{
		// Only the id is set, which is enough to mark that fix done for the current user.
		foreach (int id in fixIds)
			User.currentUser.addCompletedDailyFix(new DailyFix { id = id });
	}

	[Fact]
	public void HomesWorkoutButtonOpensTodaysWorkoutOrItsResultsOnceDone()
	{
		MainScene scene = Home();
		GameObject workout = scene.screens["WorkoutScreen"];
		// Home's button and the menu both lead to the workout screen. Once today's fix is done,
		// both lead to the results instead.
		World.Current(scene).GetComponent<HomePanel>().workoutButton_pressed(workout);
		Open<WorkoutPanel>(scene, "WorkoutScreen");
		scene.navigation.goToHome();
		Open<HomePanel>(scene, "HomeScreen");
		scene.navigation.workoutScreenButton_pressed(workout);
		Open<WorkoutPanel>(scene, "WorkoutScreen");

		User.currentUser.addCompletedDailyFix(DailyFix.todaysDailyFix);
		scene.navigation.workoutScreenButton_pressed(workout);
		Open<ResultsPanel>(scene, "ResultsScreen");
		scene.navigation.goToHome();
		Open<HomePanel>(scene, "HomeScreen").workoutButton_pressed(workout);
		Open<ResultsPanel>(scene, "ResultsScreen");
	}

	[Fact]
	public void WithNoWorkoutTodayHomeShowsAPopupAndTheMenuJustCloses()
	{
		MainScene scene = Home();
		// The rows are deleted after home has loaded, so the missing workout is only found when
		// the button is pressed.
		Sql("DELETE FROM DailyFix");
		HomePanel home = World.Current(scene).GetComponent<HomePanel>();
		Assert.NotEqual(0, home.popup.popupRectTransform.anchoredPosition.y);
		home.workoutButton_pressed(scene.screens["WorkoutScreen"]);
		Engine.Run(1f);
		Assert.Equal("No Workout Found", home.popupTitleLabel.text);
		Assert.Equal(0, home.popup.popupRectTransform.anchoredPosition.y);

		scene.navigation.toggleMenu();
		Engine.Run(1f);
		// With the menu open the current screen sits at x = 1080. Pressing the workout button then
		// only slides it back to 0, and home stays current.
		Assert.Equal(1080, World.Current(scene).GetComponent<RectTransform>().anchoredPosition.x);
		scene.navigation.workoutScreenButton_pressed(scene.screens["WorkoutScreen"]);
		Engine.Run(1f);
		Assert.Equal(0, World.Current(scene).GetComponent<RectTransform>().anchoredPosition.x);
		Assert.Equal("HomeScreen", World.Current(scene).name);
	}

	[Fact]
	public void TodaysWorkoutListsExercisesAndCommentsPlaysThePreviewsInTurnAndStarts()
	{
		MainScene scene = Home();
		World.Current(scene).GetComponent<HomePanel>().workoutButton_pressed(scene.screens["WorkoutScreen"]);
		WorkoutPanel panel = Open<WorkoutPanel>(scene, "WorkoutScreen");

		List<ExerciseLabel> labels = Cells<ExerciseLabel>(panel.exerciseLabelGrid);
		// Each exercise shows 10x and its title, in the catalogue's order.
		Assert.Equal(new[] { "10x", "10x", "10x" }, labels.Select(l => l.repsText.text));
		Assert.Equal(new[] { "Squats", "Push-ups", "Lunges" }, labels.Select(l => l.titleText.text));
		List<CommentCell> cells = Cells<CommentCell>(panel.commentsGrid);
		Assert.Equal(new[] { Jane, Alex }, cells.Select(c => c.commentLabel.text));
		Assert.All(cells, c => Assert.NotNull(c.image.sprite));

		// Each 3 s clip plays in turn after the first 1.5 s, and the list wraps round.
		World.Until(() => World.Logged("play video : 0"), "first video", 5);
		Assert.Equal(VideoController.MEDIAPLAYER_STATE.PLAYING, VideoController.Instance.GetCurrentState());
		Assert.NotNull(panel.videoImage.sprite);
		World.Until(() => World.Logged("play video : 1"), "the second video", 5);
		// When clip 1 starts, clip 2 must not have played yet. By the time clip 0 is logged a
		// second time, clip 2 has played, so the list wrapped after its last clip.
		Assert.False(World.Logged("play video : 2"));
		World.Until(() => World.Log.Count(l => l.StartsWith("play video : 0")) == 2, "the first video again", 10);
		Assert.True(World.Logged("play video : 2"));

		panel.startWorkout_click();
		Assert.Equal("Squats", Open<ExercisePanel>(scene, "ExerciseScreen").titleLabel.text);
		// The appended-screen count is 2 here and drops to 1 once the results open.
		Assert.Equal(2, scene.navigation.numberOfAppenedScreens);
	}

	[Fact]
	public void WorkoutScreenShowsTheFiveNewestPositiveCommentsAndFillsInLateDownloads()
	{
		MainScene scene = Home();
		string alexAvatar = Comment.latestPositiveComments(40).First(c => c.user_id == "903").image;
		// Five extra comments, ids 101 to 105, are posted 1 to 5 hours ahead, so they sort before
		// the seeded ones. Number 5 is negative and must be left out. Number 1 reuses user 903 and
		// Alex's avatar.
		List<Comment> extra = Enumerable.Range(1, 5).Select(i => new Comment { id = 100 + i, user_id = i == 1 ? "903" : "9" + i, user_name = "extra user" + i, comment = "Extra " + i + " ", text_class = i == 5 ? "negative" : "positive", daily_fix_id = 4, posted = DateTime.Now.AddHours(i), image = i == 1 ? alexAvatar : null }).ToList();
		DatabaseManager.SharedManager.save(new CommentResponse { comments = extra });
		// Deleting the first extra's texture and Squats' video makes both look not yet downloaded.
		File.Delete(extra[0].texturePath);
		File.Delete(DailyFix.todaysDailyFix.exercises[0].exercise.videoPath);

		World.Current(scene).GetComponent<HomePanel>().workoutButton_pressed(scene.screens["WorkoutScreen"]);
		WorkoutPanel panel = Open<WorkoutPanel>(scene, "WorkoutScreen");
		List<CommentCell> cells = Cells<CommentCell>(panel.commentsGrid);
		Assert.Equal(5, cells.Count);
		// The cells run 4, 3, 2, 1, newest first, with names capitalised and the trailing space
		// trimmed. The fifth cell is not checked. Cell 3, which holds Extra 1, has no sprite.
		Assert.Equal(new[] { "<b>Extra User4</b>\nExtra 4", "<b>Extra User3</b>\nExtra 3", "<b>Extra User2</b>\nExtra 2", "<b>Extra User1</b>\nExtra 1" }, cells.Take(4).Select(c => c.commentLabel.text));
		Assert.Null(cells[3].image.sprite);

		// Squats' video is missing, so nothing plays until a download brings it.
		Engine.Run(2f);
		Assert.False(World.Logged("play video"));
		// A fresh fetch fills that cell's sprite and starts the video without reopening the
		// screen.
		NetworkManager.Instance.fetchContent();
		World.Until(() => cells[3].image.sprite != null, "the avatar downloaded later");
		World.Until(() => World.Logged("play video : 0"), "the video downloaded later");
		Assert.Equal(VideoController.MEDIAPLAYER_STATE.PLAYING, VideoController.Instance.GetCurrentState());
	}

	[Fact]
	public void TheExerciseFlowRunsEachSetAndRestThenMovesOnToTheResults()
	{
		MainScene scene = Home();
		World.Current(scene).GetComponent<HomePanel>().workoutButton_pressed(scene.screens["WorkoutScreen"]);
		Open<WorkoutPanel>(scene, "WorkoutScreen").startWorkout_click();
		// Rest labels for 30, 60 and 90 s: under a minute as plain seconds, otherwise as m:ss.
		string[] rests = { "30", "1:00", "1:30" };
		for (int e = 0; e < 3; e++) {
			ExercisePanel panel = Open<ExercisePanel>(scene, "ExerciseScreen");
			DailyExercise exercise = DailyFix.todaysDailyFix.exercises[e];
			Assert.Equal(exercise.exercise.title, panel.titleLabel.text);
			Assert.Equal(new[] { "10", "2", rests[e] }, new[] { panel.repsCell.circleLabel.text, panel.setsCell.circleLabel.text, panel.restCell.circleLabel.text });
			Assert.Equal("<b>Tips</b>\n" + exercise.exercise.tips, panel.textLabel.text);
			// All of today's comments (the negative one too) are fetched on the way to the last exercise.
			Func<bool> allComments = () => DailyFix.todaysDailyFix.latestComments().Any(c => c.text_class == "negative");
			if (e < 2)
				Assert.False(allComments());
			else
				World.Until(allComments, "today's comments");
			if (e == 0) {
				// The exercise's video loads paused and loops once played.
				Engine.Run(1.1f);
				// After 1.1 s the play image still shows, so the clip is paused. After one click
				// and more than a clip's length, it is still playing, so it loops.
				Assert.True(panel.playImage.enabled);
				panel.toggleVideo_clicked();
				Engine.Run(VideoController.ClipLength + 0.5f);
				Assert.Equal(VideoController.MEDIAPLAYER_STATE.PLAYING, VideoController.Instance.GetCurrentState());
				Assert.False(panel.playImage.enabled);
			}

			// Begin: shrink, expand, then rotate round to the Done button.
			panel.doneButton_pressed();
			Engine.Run(2f);
			Assert.Same(panel.doneTexture, panel.doneButtonImage.sprite.texture);
			Assert.Equal(Quaternion.identity, panel.doneButtonImage.transform.localRotation);
			Assert.Equal("Do 10 " + exercise.exercise.title + "\nPress Done when complete", panel.textLabel.text);
			for (int set = 0; set < 2; set++) {
				panel.doneButton_pressed();
				// For e = 2 and set = 1 the expected fill is 0.059478622 + 0.3134771 × 2.5 / 3 ≈
				// 0.3207. For e = 0 and set = 0 it is just 0.059478622.
				Assert.Equal(0.059478622f + 0.3134771f * (e + set / 2f) / 3, panel.progressBar.progressRedBarImage.fillAmount, 3);
				Engine.Run(1.5f);
				Assert.True(panel.skipButton.gameObject.activeSelf);
				Assert.Equal("Have A Rest", panel.textLabel.text);
				if (e == 2 && set == 0) {
					Assert.Equal("1", panel.countDownLeftText.text);
					// The third exercise's 90 s rest shows minutes and seconds apart. Waiting
					// until the seconds read 05 shows the minute digit still reads 1 at 1:05.
					World.Until(() => panel.countDownRightText.text == "05", "the countdown at 1:05", 30);
					Assert.Equal("1", panel.countDownLeftText.text);
				}
				// Skipping ends the rest, and 0.8 s lets the next set or exercise come up.
				panel.skipButton_pressed();
				Engine.Run(0.8f);
			}
		}
		Assert.True(Open<ResultsPanel>(scene, "ResultsScreen") != null);
		Assert.Equal(1, scene.navigation.numberOfAppenedScreens);
		Assert.True(User.currentUser.hasCompletedTodaysDailyFix);
	}

	[Fact]
	public void TheThirdDayOfASprintGivesTokensAndTheResultsListCommentsAndOpenBlogPosts()
	{
		MainScene scene = Home();
		CreateUserResponse created = null;
		// A unique email gives a fresh account on every run. After it is saved, the rest of the
		// test reads it back as User.currentUser.
		NetworkManager.Instance.createUser(r => created = r, "sprint" + Guid.NewGuid().ToString("N") + "@example.com", "secret12");
		World.Until(() => created != null, "a new user");
		DatabaseManager.SharedManager.save(created.user);
		// Fixes 2 and 3 are done, and opening the results marks today's as done. Three days in a
		// row make a sprint, with a full star, 3 tokens and one sprint completed.
		Completed(2, 3);
		scene.navigation.replaceScreenWithGameObject(scene.screens["ResultsScreen"]);
		ResultsPanel panel = Open<ResultsPanel>(scene, "ResultsScreen");
		User user = User.currentUser;
		Assert.True(user.hasCompletedTodaysDailyFix);
		Assert.Equal(1f, panel.leftStarImage.fillAmount);
		Assert.Equal("You have completed the sprint!", panel.infoLabel.text);
		Assert.Equal(new[] { 3, 1 }, new[] { user.tokens, user.sprints_completed });
		Assert.Equal(DateTime.Today, user.last_completed_sprint_date);
		Assert.Equal("3 Store Tokens", scene.navigation.tokensLabel.text);
		Assert.Equal("3", panel.popupTokensLabel.text);
		// The reward popup is still off-screen after 1 s and in place by 2.5 s.
		Engine.Run(1f);
		Assert.NotEqual(0, panel.popup.popupRectTransform.anchoredPosition.y);
		Engine.Run(1.5f);
		Assert.Equal(0, panel.popup.popupRectTransform.anchoredPosition.y);
		// The reward is handed on to the server, and the user it returns keeps the sprint.
		GetUserRecordsResponse record = null;
		NetworkManager.Instance.getUserRecord(r => record = r, user.email);
		World.Until(() => record != null, "the server's record");
		Assert.Equal(new[] { 3, 1 }, new[] { record.user.tokens, record.user.sprints_completed });
		Assert.Equal(DateTime.Today, User.currentUser.last_completed_sprint_date);

		Assert.Equal(new[] { Jane, Alex }, Cells<CommentCell>(panel.commentsGrid).Select(c => c.commentLabel.text));

		List<BlogPost> posts = BlogPost.latestBlogPosts(2);
		Assert.NotNull(panel.leftBlogImage.sprite);
		// Clicking the first post shows the web view with its url.
		panel.blogImage_clicked(0);
		Assert.True(GalveLioPlugin.SharedManager.IsWebViewVisible());
		Assert.True(World.Logged("WebView showing " + posts[0].url));
		panel.blogImage_clicked(1);
		Engine.Run(1f);
		// After a click on the second post and 1 s, another click opens nothing. The same click
		// 0.3 s later does.
		panel.blogImage_clicked(1);
		Assert.False(World.Logged("WebView showing " + posts[1].url));
		Engine.Run(0.3f);
		panel.blogImage_clicked(1);
		Assert.True(World.Logged("WebView showing " + posts[1].url));
	}

	[Fact]
	public void StarsAndTextFollowTheStreakSinceTheLastSprintAndNoCommentsShowsOneCell()
	{
		MainScene scene = Home();
		Sql("DELETE FROM Comment");
		// With fixes 1 to 3 on the three days before, the stars count today plus the unbroken days
		// before it that come after the last sprint. In case 2 the gap at fix 2 leaves only
		// yesterday's fix 3 and today. In case 3 the sprint on fix 2's day leaves fix 3 and today.
		// In case 4 the sprint yesterday leaves today only.
		var cases = new[] { new { fixes = new int[0], sprint = DateTime.MinValue, stars = 1 / 3f, text = "One day down, two to go." }, new { fixes = new[] { 1, 3 }, sprint = DateTime.MinValue, stars = 2 / 3f, text = "Two days complete, one to go." }, new { fixes = new[] { 2, 3 }, sprint = DailyFix.todaysDailyFix.date.AddDays(-2), stars = 2 / 3f, text = "Two days complete, one to go." }, new { fixes = new[] { 2, 3 }, sprint = DateTime.Today.AddDays(-1), stars = 1 / 3f, text = "One day down, two to go." } };
		foreach (var c in cases) {
			// Completions are cleared so each case starts fresh. No case reaches three days, so
			// tokens stay 0.
			Sql("DELETE FROM UserCompletedDailyFixes");
			Completed(c.fixes);
			User user = User.currentUser;
			user.last_completed_sprint_date = c.sprint;
			user.update();
			scene.navigation.replaceScreenWithGameObject(scene.screens["ResultsScreen"]);
			ResultsPanel panel = Open<ResultsPanel>(scene, "ResultsScreen");
			Assert.Equal(c.stars, panel.leftStarImage.fillAmount, 4);
			Assert.Equal(c.text, panel.infoLabel.text);
			Assert.Equal(0, User.currentUser.tokens);
			Assert.Equal("<b>No Comments</b>\nBe the first to add a comment", Cells<CommentCell>(panel.commentsGrid).Single().commentLabel.text);
			// Leaving for another screen before the next case makes the results rebuild when
			// reopened.
			scene.navigation.replaceScreenWithGameObject(scene.screens["ProgressPhotoScreen"]);
			Open<RectTransform>(scene, "ProgressPhotoScreen");
		}

		// A comment image that arrives while only the placeholder cell shows passes it by.
		scene.navigation.replaceScreenWithGameObject(scene.screens["ResultsScreen"]);
		Open<ResultsPanel>(scene, "ResultsScreen");
		bool downloaded = false;
		NetworkManager.Instance.downloadCommentImages(new List<Comment> { new Comment { id = 9, user_id = "902", image = World.Server + "/files/avatars/902.png" } }, () => downloaded = true);
		World.Until(() => downloaded, "the comment image");
		// Comment 9 has no cell, so its downloaded image must be passed over without any exception
		// being logged.
		Assert.DoesNotContain(World.Log, l => l.Contains("Exception"));
	}

	[Fact]
	public void ACommentIsSentOnlyPastThreeCharactersAndTheListIsRebuiltFromTheReply()
	{
		MainScene scene = Home();
		CreateUserResponse created = null;
		NetworkManager.Instance.createUser(r => created = r, "results" + Guid.NewGuid().ToString("N") + "@example.com", "secret12", "pat", "moss");
		World.Until(() => created != null, "a new user");
		DatabaseManager.SharedManager.save(created.user);
		scene.navigation.replaceScreenWithGameObject(scene.screens["ResultsScreen"]);
		ResultsPanel panel = Open<ResultsPanel>(scene, "ResultsScreen");
		panel.commentInputField.text = "Yes";
		// "Yes" has only three characters, so sending does nothing and the status stays empty. The
		// second text is trimmed before it is sent.
		panel.commentInput_ended("Yes");
		panel.sendComment_clicked();
		Assert.Equal("", panel.sendCommentText.text);
		panel.commentInputField.text = "  Felt strong today  ";
		panel.commentInput_ended(panel.commentInputField.text);
		panel.sendComment_clicked();
		Assert.Contains("Sending", panel.sendCommentText.text);
		// The cleared input marks the reply. A step later the grid is rebuilt from it, with the
		// new comment first under the user's capitalised names and the server's other comments
		// alongside.
		World.Until(() => panel.commentInputField.text == "", "the comment's reply");
		Engine.Step();
		List<string> texts = Cells<CommentCell>(panel.commentsGrid).Select(c => c.commentLabel.text).ToList();
		Assert.Equal("<b>Pat Moss</b>\nFelt strong today", texts[0]);
		Assert.Contains("<b>Sam Lee</b>\nLunges were too hard for me today.", texts);
		Assert.Equal("", panel.sendCommentText.text);
	}

	[Fact]
	public void FixProgressTestLogsTodayAndTheStreakItComputes()
	{
		World.Reset();
		// The component runs on its own object after a reset, and one step lets it log its result.
		new GameObject("FixProgressTest").AddComponent<FixProgressTest>();
		Engine.Step();
		// The last sprint was 5 days ago, and of the two days before today only yesterday is done.
		Assert.True(World.Logged("User: 1 test doneToday: False previousCompleted: 1"));
	}
}
