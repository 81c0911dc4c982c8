/*
 * Tests progress photos: how User.addProgressPhoto stores them, the progress screen's cells, and
 * the share screen that lays photos out, compares them and posts them. Each photo is a synthetic W
 * x H texture whose left half has a chosen shade and whose right half is white. A blue channel of
 * 1 marks the side view, so one pixel from leftHalf or GetPixel tells which photo and which view a
 * cell shows. userWithPhotos resets the world and adds photos oldest first through add, and the
 * list it returns is newest first. Share-screen tests open the screen with openShare and read its
 * grid through photoCells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZaltaZa;

public class ProgressTests
{
	/// <summary>
	/// Photo size. The thumbnails are W/5 by H/5 (8 x 12), and the collage checks are built from
	/// these values.
	/// </summary>
	const int W = 40, H = 60;

	static string progressPath(string file)
	{
		// Photo files are named from the photo id, the user id and a suffix such as
		// _front_thumb.png; share.jpg holds the collage.
		return Path.Combine(Application.persistentDataPath, "progress", file);
	}

	/// <summary>A W x H photo: the left half of the given shade (bluish for a side view), the right half white.</summary>
	static Texture2D photo(float shade, bool side = false)
	{
		Texture2D tex = new Texture2D(W, H);
		// For shade 0.6 the front's left half is (0.6, 0.6, 0.6) and the side's is (0.6, 0.6, 1).
		// Shade 0 gives black and pure blue.
		Color left = new Color(shade, shade, side ? 1f : shade);
		for (int y = 0; y < H; y++)
			for (int x = 0; x < W; x++)
				tex.SetPixel(x, y, x < W / 2 ? left : Color.white);
		return tex;
	}

	/// <summary>
	/// Only r, g and b are compared; alpha is ignored. The collage checks widen the tolerance to
	/// 0.06 for the lossy JPEG file.
	/// </summary>
	static void assertColor(Color expected, Color actual, float tolerance = 0.01f)
	{
		Assert.True(Math.Abs(expected.r - actual.r) <= tolerance && Math.Abs(expected.g - actual.g) <= tolerance && Math.Abs(expected.b - actual.b) <= tolerance,
			"expected " + expected + " got " + actual);
	}

	/// <summary>The colour of the left half of an image's sprite, which tells the photo and view.</summary>
	static Color leftHalf(Image image)
	{
		Texture2D tex = image.sprite.texture;
		// Samples at a quarter of the width and half the height, well away from the border between
		// the halves.
		return tex.GetPixel(tex.width / 4, tex.height / 2);
	}

	/// <summary>A user on the home screen with a photo of each shade, oldest first; returns them newest first.</summary>
	static List<ProgressPhoto> userWithPhotos(out MainScene scene, params float[] shades)
	{
		World.Reset();
		World.SignedInUser();
		scene = MainScene.Build();
		Engine.Run(0.5f);
		foreach (float shade in shades) {
			add(shade);
		}
		return User.currentUser.progressPhotos;
	}

	/// <summary>Adds a photo a little later than the last: dates are stored to the millisecond, and photos added within one tie.</summary>
	static ProgressPhoto add(float shade)
	{
		System.Threading.Thread.Sleep(2);
		// The front is the plain shade, and the side is the bluish version of the same shade.
		return User.currentUser.addProgressPhoto(photo(shade), photo(shade, true));
	}

	static SharePhototScreen openShare(MainScene scene, ProgressPhoto chosen)
	{
		// The chosen photo goes to the share screen as the appended screen's data. Passing null
		// leaves the choice to the screen, which then compares the newest photo.
		scene.navigation.appendScreenWithGameObject(scene.screens["SharePhotoScreen"], chosen);
		Engine.Run(1f);
		Assert.Equal("SharePhotoScreen", World.Current(scene).name);
		return World.Current(scene).GetComponent<SharePhototScreen>();
	}

	static List<Image> photoCells(SharePhototScreen share)
	{
		// A frame is stepped before reading, since every caller has just changed the layout or the
		// chosen photo.
		Engine.Step(0.05f);
		Transform grid = share.photoGrid.transform;
		return Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<Image>()).ToList();
	}

	[Fact]
	public void AddedProgressPhotoIsStoredWithThumbnailsAndListedNewestFirst()
	{
		MainScene scene;
		List<ProgressPhoto> photos = userWithPhotos(out scene, 0f);
		ProgressPhoto first = photos.Single();
		// The signed-in user has id 500, which appears in every file name.
		Assert.Equal(500, first.user_id);
		foreach (string file in new[] { "_front.png", "_front_thumb.png", "_side.png", "_side_thumb.png" }) {
			Assert.True(File.Exists(progressPath(first.id + "_500" + file)), file);
		}

		Texture2D large = first.frontTextureLarge;
		Assert.Equal(new[] { W, H }, new[] { large.width, large.height });
		assertColor(Color.black, large.GetPixel(0, 0));
		assertColor(Color.white, large.GetPixel(W - 1, H - 1));
		assertColor(new Color(0, 0, 1), first.sideTextureLarge.GetPixel(5, 5));

		// The thumbnail is a fifth of each side and keeps the pattern: left half black, right half white.
		Texture2D thumb = first.frontSprite.texture;
		// For the 40 x 60 photo the thumbnail is 8 x 12. Its middle row must be black for x below
		// 4 and white from 4 on.
		Assert.Equal(new[] { W / 5, H / 5 }, new[] { thumb.width, thumb.height });
		for (int x = 0; x < thumb.width; x++) {
			assertColor(x < thumb.width / 2 ? Color.black : Color.white, thumb.GetPixel(x, thumb.height / 2));
		}
		assertColor(new Color(0, 0, 1), first.sideSprite.texture.GetPixel(0, 0));

		ProgressPhoto second = add(0.5f);
		// The second photo is listed first, so progressPhotos is newest first.
		Assert.Equal(new[] { second.id, first.id }, User.currentUser.progressPhotos.Select(p => p.id));
	}

	[Fact]
	public void ProgressScreenOffersTheFirstPhotoThenListsPhotosNewestFirstAndATapOpensTheShareScreen()
	{
		MainScene scene;
		userWithPhotos(out scene);
		Engine.Run(1f);
		// With no photos, the progress screen shows a single NoProgressCell, and tapping it opens
		// ProgressPhotoScreen.
		progressCells<NoProgressCell>(scene).Single().OnPointerClick(null);
		Engine.Run(1f);
		Assert.Equal("ProgressPhotoScreen", World.Current(scene).name);

		// One photo: nothing to compare, so the tap does nothing.
		ProgressPhoto older = add(0f);
		progressCells<ProgressCell>(scene).Single().OnPointerClick(null);
		Engine.Run(1f);
		Assert.Equal("ProgressScreen", World.Current(scene).name);

		// Going home first lets progressCells open the progress screen again from the menu, so its
		// list is built with the second photo and the edited dates.
		scene.navigation.menuScreenButton_pressed(scene.screens["HomeScreen"]);
		Engine.Run(1.5f);
		ProgressPhoto newer = add(0.5f);
		// The two dates fall in different months, older first, and are written back with
		// insertOrReplace. The cells then show ordinal day labels and full month names.
		older.date = new DateTime(2024, 3, 2);
		newer.date = new DateTime(2024, 11, 21);
		DatabaseManager.SharedManager.insertOrReplace(older);
		DatabaseManager.SharedManager.insertOrReplace(newer);
		ProgressCell[] cells = progressCells<ProgressCell>(scene);
		Assert.Equal(new[] { newer.id, older.id }, cells.Select(c => c.progressPhoto.id));
		Assert.Equal(new[] { "21st", "2nd" }, cells.Select(c => c.dayLabel.text));
		Assert.Equal(new[] { "November", "March" }, cells.Select(c => c.monthLabel.text));
		// The newer photo (shade 0.5) is the first cell, and its side thumbnail is (0.5, 0.5, 1).
		assertColor(new Color(0.5f, 0.5f, 1f), cells[0].sideImage.sprite.texture.GetPixel(0, 0));

		cells[0].OnPointerClick(null);
		Engine.Run(1f);
		List<Image> compared = photoCells(World.Current(scene).GetComponent<SharePhototScreen>());
		// Tapping the newer cell compares it on the left with the older black photo on the right.
		assertColor(new Color(0.5f, 0.5f, 0.5f), leftHalf(compared[0]));
		assertColor(Color.black, leftHalf(compared[1]));
	}

	/// <summary>Opens the progress screen from the menu and returns its cells of type T.</summary>
	static T[] progressCells<T>(MainScene scene)
	{
		scene.navigation.menuScreenButton_pressed(scene.screens["ProgressScreen"]);
		Engine.Run(1.5f);
		Assert.Equal("ProgressScreen", World.Current(scene).name);
		// Cells are read straight from the grid's children. A child without a T component yields
		// null.
		return World.Current(scene).GetComponent<ProgressPanel>().progressGrid.transform.Cast<Transform>().Select(t => t.GetComponent<T>()).ToArray();
	}

	[Fact]
	public void ShareScreenComparesFirstWithLastInEachLayout()
	{
		MainScene scene;
		userWithPhotos(out scene, 0f, 0.6f);
		// With null as the chosen photo, the screen compares the newest photo (0.6) with the
		// oldest (black).
		SharePhototScreen share = openShare(scene, null);

		// Front and side by default: newest on the left, oldest on the right, fronts above sides in the grid.
		List<Image> cells = photoCells(share);
		Assert.Equal(4, cells.Count);
		assertColor(new Color(0.6f, 0.6f, 0.6f), leftHalf(cells[0]));
		assertColor(Color.black, leftHalf(cells[1]));
		assertColor(new Color(0.6f, 0.6f, 1f), leftHalf(cells[2]));
		assertColor(new Color(0, 0, 1), leftHalf(cells[3]));
		// The grid is the upper half of the 1080x1920 canvas: two rows fit its height, one row its width.
		Vector2 twoRows = share.photoGrid.cellSize;
		// Cells of 304 x 456 and of 516 x 774 both keep the photo's 2:3 shape.
		Assert.Equal(new Vector2(304, 456), twoRows);

		share.typeSwitch_click((int)PhotoType.FRONT);
		cells = photoCells(share);
		Assert.Equal(2, cells.Count);
		assertColor(new Color(0.6f, 0.6f, 0.6f), leftHalf(cells[0]));
		assertColor(Color.black, leftHalf(cells[1]));
		Vector2 oneRow = share.photoGrid.cellSize;
		Assert.Equal(new Vector2(516, 774), oneRow);

		share.typeSwitch_click((int)PhotoType.SIDE);
		cells = photoCells(share);
		Assert.Equal(2, cells.Count);
		assertColor(new Color(0.6f, 0.6f, 1f), leftHalf(cells[0]));
		assertColor(new Color(0, 0, 1), leftHalf(cells[1]));
		Assert.Equal(oneRow, share.photoGrid.cellSize);

		share.typeSwitch_click((int)PhotoType.FRONT_AND_SIDE);
		Assert.Equal(4, photoCells(share).Count);
		Assert.Equal(twoRows, share.photoGrid.cellSize);

		// A single other photo gives nothing to choose.
		Assert.Equal(0, share.progressGrid.transform.childCount);

		// progressPhoto_click opens the screen it is given.
		share.progressPhoto_click(scene.screens["ProgressPhotoScreen"]);
		Engine.Run(1f);
		Assert.Equal("ProgressPhotoScreen", World.Current(scene).name);
	}

	[Fact]
	public void OtherPhotosAreListedByDayAndMonthAndATapComparesOne()
	{
		MainScene scene;
		List<ProgressPhoto> photos = userWithPhotos(out scene, 0f, 0.2f, 0.4f, 0.6f, 0.8f);
		// photos is newest first, so photos[4 - i] walks from oldest to newest. The shade-0 photo
		// gets the earliest month and day, and shade 0.8 the latest.
		int[] months = { 1, 2, 3, 11, 12 };
		int[] days = { 1, 2, 3, 11, 22 };
		for (int i = 0; i < 5; i++) {
			ProgressPhoto p = photos[4 - i];
			p.date = new DateTime(2024, months[i], days[i], 9, 0, 0);
			DatabaseManager.SharedManager.insertOrReplace(p);
		}
		Engine.Run(1.5f);
		// progressPhotos[0] is the shade-0.8 December photo.
		SharePhototScreen share = openShare(scene, User.currentUser.progressPhotos[0]);

		Transform list = share.progressGrid.transform;
		List<ProgressSelectCell> selects = Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<ProgressSelectCell>()).ToList();
		// The list holds every photo except the chosen one, newest first. selects[1] is the March
		// photo, shade 0.4.
		Assert.Equal(new[] { "11th", "3rd", "2nd", "1st" }, selects.Select(c => c.dayLabel.text));
		Assert.Equal(new[] { "November", "March", "February", "January" }, selects.Select(c => c.monthLabel.text));
		assertColor(new Color(0.4f, 0.4f, 0.4f), selects[1].frontImage.sprite.texture.GetPixel(0, 0));
		Assert.Equal(Color.white, selects[1].frontImage.color);

		// The chosen (December) photo is compared with the oldest until another is tapped.
		assertColor(Color.black, leftHalf(photoCells(share)[1]));
		// Tapping the March cell replaces the oldest photo on the right. cells[3] is the
		// right-hand side view, now shade 0.4.
		selects[1].OnPointerClick(null);
		List<Image> cells = photoCells(share);
		assertColor(new Color(0.8f, 0.8f, 0.8f), leftHalf(cells[0]));
		assertColor(new Color(0.4f, 0.4f, 0.4f), leftHalf(cells[1]));
		assertColor(new Color(0.4f, 0.4f, 1f), leftHalf(cells[3]));
	}

	[Fact]
	public void ShareButtonPostsTheCollageAfterAskingForPublishPermission()
	{
		MainScene scene;
		userWithPhotos(out scene, 0f, 0.6f);
		// A login with only read permissions is made first, so the share has to ask for
		// publish_actions before posting.
		FB.LogInWithReadPermissions(new[] { "public_profile", "email" });
		SharePhototScreen share = openShare(scene, null);

		share.shareButton_click();
		// The label shows the posting message at once and the posted message after one frame.
		Assert.Equal("Posting image to Facebook", share.messageLabel.text);
		Engine.Step(0.05f);
		Assert.Equal("Image posted to Facebook", share.messageLabel.text);
		Assert.Contains("publish_actions", AccessToken.CurrentAccessToken.Permissions);

		// Two rows of photos with 5 px white borders; the side views are on the upper row.
		Texture2D collage = new Texture2D(2, 2);
		Assert.True(collage.LoadImage(File.ReadAllBytes(progressPath("share.jpg"))));
		// Two 40 x 60 photos per row, with 5-pixel borders around and between them, give a 95 x
		// 135 collage.
		Assert.Equal(new[] { 2 * W + 15, 2 * H + 15 }, new[] { collage.width, collage.height });
		assertColor(Color.white, collage.GetPixel(0, 0), 0.06f);
		// x = W+7 = 47 and y = H+7 = 67 lie in the middle of the central borders.
		assertColor(Color.white, collage.GetPixel(W + 7, H / 2), 0.06f);
		assertColor(Color.white, collage.GetPixel(W / 2, H + 7), 0.06f);
		// x = 45 and 46 lie in the central border, and 90 to 92 in the right border.
		foreach (int x in new[] { W + 5, W + 6, 2 * W + 10, 2 * W + 11, 2 * W + 12 }) {
			assertColor(Color.white, collage.GetPixel(x, H / 2), 0.06f);
		}
		// The sample points sit a quarter into each photo's width and halfway up: left = 15, right
		// = 60, lower = 35, upper = 100.
		int left = 5 + W / 4, right = 10 + W + W / 4, lower = 5 + H / 2, upper = 10 + H + H / 2;
		assertColor(new Color(0.6f, 0.6f, 0.6f), collage.GetPixel(left, lower), 0.06f);
		assertColor(Color.black, collage.GetPixel(right, lower), 0.06f);
		assertColor(new Color(0.6f, 0.6f, 1f), collage.GetPixel(left, upper), 0.06f);
		assertColor(new Color(0, 0, 1), collage.GetPixel(right, upper), 0.06f);

		share.typeSwitch_click((int)PhotoType.SIDE);
		share.shareButton_click();
		Engine.Step(0.05f);
		Assert.Equal("Image posted to Facebook", share.messageLabel.text);
		Assert.True(collage.LoadImage(File.ReadAllBytes(progressPath("share.jpg"))));
		// With only side views the collage has one row, 95 x 70.
		Assert.Equal(new[] { 2 * W + 15, H + 10 }, new[] { collage.width, collage.height });
		assertColor(new Color(0.6f, 0.6f, 1f), collage.GetPixel(left, lower), 0.06f);
	}

	[Fact]
	public void AFacebookCancelOrErrorShowsItsMessage()
	{
		MainScene scene;
		userWithPhotos(out scene, 0f, 0.6f);
		SharePhototScreen share = openShare(scene, null);

		FB.nextLoginAnswer = "cancel";
		share.shareButton_click();
		Engine.Step(0.05f);
		// After a cancelled login the label shows the cancel message. After a failed login it
		// shows the failure message, no login remains and no collage file is written.
		Assert.Equal("Facebook Login Cancelled", share.messageLabel.text);

		FB.nextLoginAnswer = "The network is unreachable";
		share.shareButton_click();
		Engine.Step(0.05f);
		Assert.Equal("Couldn't login to Facebook", share.messageLabel.text);
		Assert.False(FB.IsLoggedIn);
		Assert.False(File.Exists(progressPath("share.jpg")));
	}
}
