/*
 * Checks that content, comments, users and completed fixes saved through
 * DatabaseManager.SharedManager read back through the model accessors in the order and shape the
 * screens expect. Each test first calls World.Reset so state kept by the shared manager starts
 * empty. The content JSON is built with dates relative to today, so the today, yesterday and
 * newest-first assertions hold on any run date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZaltaZa;

public class DataTests
{
	/// <summary>
	/// Shifts today's midnight by offset days plus hour hours and formats it like the server's
	/// dates, e.g. day(-1) is yesterday at 06:00; the default hour keeps the time well inside the
	/// day.
	/// </summary>
	static string day(int offset, int hour = 6) { return DateTime.Today.AddDays(offset).AddHours(hour).ToString("yyyy-MM-dd HH:mm:ss"); }

	static void saveContent()
	{
		// Today's fix (id 4) lists its exercises out of order and yesterday's is id 3, product 3
		// is inactive, and exercise 2 has no video-url, so the reads below must sort, filter and
		// tolerate missing fields.
		string json = "{\"error\":\"\",\"server_time\":\"2026-03-05 13:05:09\"," +
			"\"blog_posts\":[{\"id\":1,\"title\":\"old\",\"posted\":\"" + day(-9) + "\"},{\"id\":2,\"title\":\"new\",\"posted\":\"" + day(-1) + "\"},{\"id\":3,\"title\":\"mid\",\"posted\":\"" + day(-5) + "\"}]," +
			"\"products\":[{\"id\":1,\"title\":\"second\",\"active\":1,\"order\":2},{\"id\":2,\"title\":\"first\",\"active\":1,\"order\":1},{\"id\":3,\"title\":\"off\",\"active\":0,\"order\":0}]," +
			"\"bonus_content\":[{\"id\":1,\"title\":\"bonus\",\"price\":2}]," +
			"\"exercises\":[{\"id\":1,\"title\":\"Squats\",\"video-url\":\"http://host/squats.mp4\"},{\"id\":2,\"title\":\"Lunges\"}]," +
			"\"daily_fixes\":[{\"id\":4,\"date\":\"" + day(0) + "\",\"exercises\":[{\"id\":2,\"reps\":8,\"order\":2},{\"id\":1,\"reps\":10,\"order\":1}]}," +
			"{\"id\":3,\"date\":\"" + day(-1) + "\",\"exercises\":[{\"id\":2,\"reps\":5,\"order\":1}]}]}";
		DatabaseManager.SharedManager.save(ResourceHelper.DecodeObject<ContentResponse>(json));
	}

	[Fact]
	public void SavedContentReadsBackAsTheScreensUseIt()
	{
		World.Reset();
		saveContent();
		// Saving the same content twice must not duplicate rows, since the counts asserted below
		// match one save.
		saveContent();

		DailyFix fix = DailyFix.todaysDailyFix;
		Assert.Equal(4, fix.id);
		// Exercises come back sorted by their order field: order 1 is Squats with 10 reps, then
		// Lunges with 8.
		Assert.Equal(new[] { "Squats", "Lunges" }, fix.exercises.Select(e => e.exercise.title));
		Assert.Equal(new[] { 10, 8 }, fix.exercises.Select(e => e.reps));
		Assert.Equal("http://host/squats.mp4", fix.exercises[0].exercise.video_url);
		// Posts are newest first, and the limit of 2 drops "old", posted nine days ago.
		Assert.Equal(new[] { "new", "mid" }, BlogPost.latestBlogPosts(2).Select(p => p.title));
		// Inactive products are left out, and the rest are sorted by order ascending.
		Assert.Equal(new[] { "first", "second" }, Purchase.allProducts.Select(p => p.title));
		Assert.Null(DatabaseManager.SharedManager.dailyFix(DateTime.Today.AddDays(1)));
		Assert.Equal("2026-03-05 13:05:09", DatabaseManager.SharedManager.serverTime.serverTimeString());
	}

	[Fact]
	public void PositiveCommentsWithoutAFixAndAllOfAFixWithOne()
	{
		World.Reset();
		saveContent();
		DatabaseManager.SharedManager.save(ResourceHelper.DecodeObject<CommentResponse>("{\"error\":\"\",\"comments\":[" +
			"{\"id\":1,\"comment\":\"a\",\"daily_fix_id\":4,\"text_class\":\"positive\",\"posted\":\"" + day(0, 1) + "\"}," +
			"{\"id\":2,\"comment\":\"b\",\"daily_fix_id\":4,\"text_class\":\"negative\",\"posted\":\"" + day(0, 2) + "\"}," +
			"{\"id\":3,\"comment\":\"c\",\"daily_fix_id\":3,\"text_class\":\"positive\",\"posted\":\"" + day(0, 3) + "\"}]}"));
		// Saving a null response must not throw.
		DatabaseManager.SharedManager.save((CommentResponse)null);

		// Positive comments are gathered across fixes, newest first: "c" at 03:00 on fix 3 before
		// "a" at 01:00, with the negative "b" left out.
		Assert.Equal(new[] { "c", "a" }, Comment.latestPositiveComments().Select(c => c.comment));
		// A fix's own comments keep both classes but only its id, newest first.
		Assert.Equal(new[] { "b", "a" }, DailyFix.todaysDailyFix.latestComments().Select(c => c.comment));
	}

	[Fact]
	public void SavingAUserLogsTheOthersOutAndWritesItsLinks()
	{
		World.Reset();
		saveContent();
		Purchase owned = Purchase.withId(2);
		DatabaseManager.SharedManager.save(new User { user_id = 1, email = "a@example.com", app_bonus_content = new List<string>(), purchased_products = new List<Purchase>() });
		// The second saved user becomes current; its string bonus id "1" and its owned product are
		// written as links.
		DatabaseManager.SharedManager.save(new User { user_id = 2, email = "b@example.com", app_bonus_content = new List<string> { "1" }, purchased_products = new List<Purchase> { owned } });

		User current = User.currentUser;
		Assert.Equal(2, current.user_id);
		Assert.Equal(new[] { 1 }, current.bonusContents.Select(b => b.id));
		Assert.Equal(new[] { 2 }, current.purchased_products.Select(p => p.id));
		User.logoutAll();
		Assert.Null(User.currentUser);
	}

	[Fact]
	public void StreakRulesCountTheRunOfDaysEndingYesterdayAndTodayApart()
	{
		World.Reset();
		for (int i = 1; i <= 6; i++) {
			// Fixes 1 to 6 are dated from five days ago through today, one per day at 06:00.
			DatabaseManager.SharedManager.insertOrReplace(new DailyFix { id = i, date = DateTime.Today.AddDays(i - 6).AddHours(6) });
		}
		User user = World.SignedInUser();
		Func<int, DailyFix> fix = offset => DatabaseManager.SharedManager.dailyFix(DateTime.Today.AddDays(offset));

		Assert.Equal(0, user.previousNumberOfCompletedDailyFixes);
		user.addCompletedDailyFix(fix(-2));
		Assert.Equal(0, user.previousNumberOfCompletedDailyFixes);
		user.addCompletedDailyFix(fix(-1));
		user.addCompletedDailyFix(fix(-1));
		user.addCompletedDailyFix(fix(-3));
		Assert.Equal(2, user.previousNumberOfCompletedDailyFixes);
		// Completing yesterday twice stores it once, so three distinct fixes are recorded.
		Assert.Equal(3, DatabaseManager.SharedManager.completedDailyFixes(user).Count);
		Assert.False(user.hasCompletedTodaysDailyFix);

		// Today's fix is tracked apart from the previous-days count.
		user.addCompletedDailyFix(fix(0));
		Assert.True(user.hasCompletedTodaysDailyFix);
	}

	[Fact]
	public void AProductFileExistsOnlyWhenItsLengthMatchesFileSize()
	{
		World.Reset();
		Purchase purchase = new Purchase { id = 1, android_store_id = "guide", type = "pdf", file_size = 4 };
		// fileExists is true only when a file at filePath has exactly file_size bytes; a 3-byte
		// file for size 4 fails.
		Assert.False(purchase.fileExists);
		File.WriteAllBytes(purchase.filePath, new byte[3]);
		Assert.False(purchase.fileExists);
		File.WriteAllBytes(purchase.filePath, new byte[4]);
		Assert.True(purchase.fileExists);
		// The path is built from type and android_store_id.
		Assert.EndsWith("/pdf/guide.pdf", purchase.filePath);
		// With no file_size, even a present file counts as missing.
		purchase.file_size = null;
		Assert.False(purchase.fileExists);
	}
}
