/*
 * Tests the UI helper components on a bare canvas. Each test starts the world and builds views,
 * either as plain RectTransform objects or as instances of a wired prefab. It then drives them
 * with Engine.Run and Engine.Step and checks their layout, colours and callbacks. Both helpers
 * parent to NavigationController's canvas, so World.Start must run before either is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZaltaZa;

public class UiHelperTests
{
	/// <summary>
	/// Creates an object with a RectTransform under the canvas and adds the given components.
	/// Passing false to SetParent keeps its local values instead of changing them to hold its world
	/// position.
	/// </summary>
	static GameObject view(string name, params Type[] components)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(NavigationController.Instance.canvasRectTransform, false);
		foreach (Type t in components) {
			go.AddComponent(t);
		}
		return go;
	}

	static T instance<T>(params Type[] more) where T : Component
	{
		// T is listed first, so the prefab is named after T and carries T plus any extra types.
		// The wired prefab is copied with Instantiate, and the copy's T is returned.
		List<Type> types = new List<Type> { typeof(T) };
		types.AddRange(more);
		GameObject go = UnityEngine.Object.Instantiate(MainScene.Wired(MainScene.Prefab(typeof(T).Name, types.ToArray())));
		go.transform.SetParent(NavigationController.Instance.canvasRectTransform, false);
		return go.GetComponent<T>();
	}

	[Fact]
	public void AnimationUtilReachesEachEndValueAndCompletesOnce()
	{
		World.Start();
		int[] done = new int[7];
		GameObject[] go = new GameObject[7];
		// One object per animation, each with an Image and a CircleGraphic, so every helper finds
		// the component it drives.
		for (int i = 0; i < 7; i++) {
			go[i] = view("animated" + i, typeof(Image), typeof(CircleGraphic));
		}
		AnimationUtil.anchorX(go[0], 0, 300, () => done[0]++);
		AnimationUtil.anchorY(go[1], 0, -600, () => done[1]++, 3000);
		AnimationUtil.transformY(go[2], 10, 50, 0.5f, () => done[2]++);
		AnimationUtil.offsetY(go[3], 0, 40, 0.5f, () => done[3]++);
		AnimationUtil.alpha(go[4], 0.5f, 1, 0, () => done[4]++);
		AnimationUtil.fillPercent(go[5].GetComponent<CircleGraphic>(), 0.5f, () => done[5]++);
		AnimationUtil.scale(go[6], 100, 250, 3000, () => done[6]++);
		// At 0.1 s the scale must lie strictly between its ends, which shows it interpolates
		// instead of jumping. The next 3.5 s bring the total to 3.6 s.
		Engine.Run(0.1f);
		Assert.InRange(go[6].GetComponent<RectTransform>().sizeDelta.x, 100.1f, 249);
		Engine.Run(3.5f);

		Assert.Equal(300, go[0].GetComponent<RectTransform>().anchoredPosition.x, 3);
		Assert.Equal(-600, go[1].GetComponent<RectTransform>().anchoredPosition.y, 3);
		Assert.Equal(50, go[2].transform.localPosition.y, 3);
		Assert.Equal(40, go[3].GetComponent<RectTransform>().offsetMin.y, 3);
		Assert.Equal(0, go[4].GetComponent<Image>().color.a, 3);
		Assert.Equal(1, go[5].GetComponent<CircleGraphic>().fillPercent, 3);
		Assert.Equal(250, go[6].GetComponent<RectTransform>().sizeDelta.x, 3);
		// Each counter at exactly 1 shows every completion callback ran once, not again on later
		// frames.
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1 }, done);
		Assert.Null(go[0].GetComponent<Animation>());

		// A move from 300 to 300 covers no distance, yet one step must still call its callback,
		// raising done[0] from 1 to 2.
		AnimationUtil.anchorX(go[0], 300, 300, () => done[0]++);
		Engine.Step();
		Assert.Equal(2, done[0]);
	}

	[Fact]
	public void LinearAnimationArrivesAndReportsCompletion()
	{
		World.Start();
		GameObject go = view("moving");
		GameObject completed = null;
		LinearAnimation.attachLinearAnimation(go, Vector2.zero, new Vector2(0, 500)).animation_didComplete = g => completed = g;
		// At 0.3 s the y value must lie between 100 and 400 of 500, so it is still moving. After
		// 0.8 s in all it must sit exactly on the target, pass the object to animation_didComplete
		// and remove its LinearAnimation.
		Engine.Run(0.3f);
		Assert.InRange(go.GetComponent<RectTransform>().anchoredPosition.y, 100, 400);
		Engine.Run(0.5f);
		Assert.Equal(new Vector2(0, 500), go.GetComponent<RectTransform>().anchoredPosition);
		Assert.Same(go, completed);
		Assert.Null(go.GetComponent<LinearAnimation>());
	}

	[Fact]
	public void PopupStartsHiddenThenShowsAndHides()
	{
		World.Start();
		Popup popup = instance<Popup>();
		// One step lets the popup place itself off-screen at -960, with its inner inset, before
		// anything shows it.
		Engine.Step();
		Assert.Equal(-960, popup.popupRectTransform.anchoredPosition.y, 3);
		Assert.Equal(new Vector2(21.6f, 21.6f), popup.popupInnerRectTransform.offsetMin);
		popup.showWithDelay(0.5f);
		// At 0.4 s the 0.5 s delay has not passed, so the popup has not moved. By 1.4 s it must
		// have arrived at 0.
		Engine.Run(0.4f);
		Assert.Equal(-960, popup.popupRectTransform.anchoredPosition.y, 3);
		Engine.Run(1f);
		Assert.Equal(0, popup.popupRectTransform.anchoredPosition.y, 3);
		popup.hidePopUp_clicked();
		Engine.Run(1f);
		Assert.Equal(-960, popup.popupRectTransform.anchoredPosition.y, 3);
	}

	[Fact]
	public void ProgressBarFillsAndTogglesTheStatsView()
	{
		World.Reset();
		// The tokens: 4 value passes through the built scene into userTokensLabel, which is read
		// right after instancing.
		World.SignedInUser(tokens: 4);
		MainScene.Build();
		Engine.Run(0.5f);
		ProgressBar bar = instance<ProgressBar>();
		// The stats view size is set before the step. The first toggle then moves the container to
		// -300 and the second brings it back to 0.
		bar.statsViewRectTransfrom.sizeDelta = new Vector2(100, 400);
		Assert.Equal("4", bar.userTokensLabel.text);
		Engine.Step();

		bar.setProgress(0.5f);
		// The red fill and the grey circle fill are checked as complements that sum to 1.
		Assert.Equal(0.2162f, bar.progressRedBarImage.fillAmount, 3);
		Assert.Equal(1 - 0.2162f, bar.progressGeryCircleImage.fillAmount, 3);
		bar.toggleStatsView();
		Engine.Run(0.5f);
		Assert.Equal(-300, bar.mainContainerRectTransform.anchoredPosition.y, 3);
		bar.toggleStatsView();
		Engine.Run(0.5f);
		Assert.Equal(0, bar.mainContainerRectTransform.anchoredPosition.y, 3);
	}

	[Fact]
	public void CircleGraphicFillsItsSliceOnACanvasUpdate()
	{
		World.Start();
		CircleGraphic circle = view("circle", typeof(CircleGraphic)).GetComponent<CircleGraphic>();
		circle.fillPercent = 0.5f;
		// ForceUpdateCanvases rebuilds the mesh at once, so canvasVertices reflects the new
		// fillPercent without waiting a frame. Half fill gives 720 vertices and zero fill gives
		// none.
		Canvas.ForceUpdateCanvases();
		Assert.Equal(180 * 4, circle.canvasVertices.Count);
		Assert.Equal(-50, circle.canvasVertices[1].position.y, 3);
		circle.fillPercent = 0;
		Canvas.ForceUpdateCanvases();
		Assert.Empty(circle.canvasVertices);
	}

	[Fact]
	public void InputHelpersFollowTheirEvents()
	{
		World.Start();
		// On a canvas scaled to twice the screen's pixels the field still grows in canvas units: five lines of 20 are 5 x 23, plus 10.
		NavigationController.Instance.canvasRectTransform.GetComponent<Canvas>().scaleFactor = 2;
		ExpandingInputField expanding = instance<ExpandingInputField>(typeof(InputField));
		expanding.inputparent.preferredHeight = 50;
		expanding.GetComponent<InputField>().textComponent.fontSize = 20;
		Engine.Step();
		InputField input = expanding.GetComponent<InputField>();
		input.text = string.Join("\n", new[] { "one", "two", "three", "four", "five" });
		Assert.Equal(125, expanding.inputparent.preferredHeight, 3);
		input.text = "one";
		// Shrinking back to one line restores the 50 set earlier and goes no lower.
		Assert.Equal(50, expanding.inputparent.preferredHeight);
		input.text = string.Join("\n", new[] { "one", "two", "three", "four", "five" });
		// Deselecting and selecting again must work out the height from the current five-line
		// text, giving 125 again.
		expanding.textbox_deselect();
		expanding.textbox_select();
		Assert.Equal(125, expanding.inputparent.preferredHeight, 3);

		ButtonFontColorHover hover = instance<ButtonFontColorHover>();
		Assert.Equal(Color.white, hover.theText.color);
		hover.OnPointerEnter(new PointerEventData(null));
		Assert.Equal(Color.gray, hover.theText.color);
		hover.OnPointerExit(new PointerEventData(null));
		Assert.Equal(Color.white, hover.theText.color);
		// With the pointer still over it, switching the object off and on must reset the colour to
		// white without an exit event.
		hover.OnPointerEnter(new PointerEventData(null));
		hover.gameObject.SetActive(false);
		hover.gameObject.SetActive(true);
		Assert.Equal(Color.white, hover.theText.color);

		// The caret is found as a child named after the field plus " Input Caret", and selecting
		// the field deactivates it.
		GameObject field = view("Email", typeof(FixInputFieldCaret));
		GameObject caret = view("Email Input Caret");
		caret.transform.SetParent(field.transform, false);
		field.GetComponent<FixInputFieldCaret>().OnSelect(new BaseEventData(null));
		Assert.False(caret.activeSelf);
	}

	[Fact]
	public void ProfileTextureIsSavedAsJpegAndReloadedOnceDestroyed()
	{
		World.Start();
		User user = World.SignedInUser();
		Texture2D texture = MainScene.BlankTexture(40, 30);
		texture.SetPixel(0, 0, Color.black);
		user.profileTexture = texture;
		// Assigning profileTexture writes the file to profileTexturePath straight away.
		Assert.True(File.Exists(user.profileTexturePath));

		// Object.Destroy takes effect at the end of the frame, so one step is needed before the
		// getter sees the texture gone and reloads it from the file.
		UnityEngine.Object.Destroy(texture);
		Engine.Step();
		Texture2D loaded = user.profileTexture;
		Assert.NotSame(texture, loaded);
		Assert.Equal(40, loaded.width);
		Assert.Equal(30, user.profileSprite.texture.height);
		// The reloaded texture keeps its 40 x 30 size and its light middle pixel, and a second
		// read returns the same cached instance.
		Assert.True(loaded.GetPixel(20, 15).r > 0.9f);
		Assert.Same(loaded, user.profileTexture);
	}
}
