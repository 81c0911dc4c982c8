/*
 * Builds a runnable copy of the app's main scene without scene files: a canvas, a
 * NavigationController on a stretched "Screens" child, and one asset prefab per screen, each
 * registered as a resource under "Screens/<name>". Build first makes the screen prefabs, then the
 * cell prefabs, then links them with Set, which assigns a field by name through reflection. Wire
 * then fills every view field that is still empty with a new child object. Fields assigned by hand
 * before Wire runs are kept, because Wire skips any field that already holds a Unity object. The
 * Program host then steps frames over the returned scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the main scene as the host would load it: the canvas with the NavigationController and its
/// menu views, and a prefab for each screen, registered under Resources "Screens/&lt;name&gt;". Scenes
/// are not written as files; missing art is a blank texture.
/// </summary>
public class MainScene
{
	public GameObject canvas;
	public NavigationController navigation;
	/// <summary>
	/// Each screen prefab by the name passed to screen; BlogScreen and BonusContentScreen are read
	/// back from here because Build keeps no locals for them.
	/// </summary>
	public readonly Dictionary<string, GameObject> screens = new Dictionary<string, GameObject>();

	public static MainScene Build()
	{
		MainScene scene = new MainScene();
		scene.canvas = new GameObject("Canvas", typeof(RectTransform));
		scene.canvas.AddComponent<Canvas>();

		// These two screens get no script, only a RectTransform; other prefabs just refer to them.
		GameObject profilePhoto = scene.screen("ProfilePhotoScreen", null);
		GameObject progressPhoto = scene.screen("ProgressPhotoScreen", null);
		GameObject product = scene.screen("ProductScreen", typeof(ProductPanel));
		GameObject results = scene.screen("ResultsScreen", typeof(ResultsPanel));
		GameObject exercise = scene.screen("ExerciseScreen", typeof(ExercisePanel));
		GameObject workout = scene.screen("WorkoutScreen", typeof(WorkoutPanel));
		GameObject home = scene.screen("HomeScreen", typeof(HomePanel));
		GameObject login = scene.screen("LoginScreen", typeof(LoginPanel));
		scene.screen("BlogScreen", typeof(BlogPanel));
		scene.screen("BonusContentScreen", typeof(BonusContentPanel));
		GameObject share = scene.screen("SharePhotoScreen", typeof(SharePhototScreen));
		GameObject programs = scene.screen("ProgramsScreen", typeof(ProgramsPanel));
		GameObject progress = scene.screen("ProgressScreen", typeof(ProgressPanel));

		// The label is made by hand so that commentLabelTransform can be its rectTransform; Wire
		// then leaves both fields alone because they are set.
		GameObject commentCell = Prefab("CommentCell", typeof(CommentCell));
		CommentCell comment = commentCell.GetComponent<CommentCell>();
		comment.commentLabel = child<Text>(commentCell, "commentLabel");
		comment.commentLabelTransform = comment.commentLabel.rectTransform;
		Wire(comment);

		Set(login, "profilePhotoScreenPrefab", profilePhoto);
		Set(home, "resultsScreenPrefab", results);
		Set(workout, "exerciseLabelPrefab", Wired(Prefab("ExerciseLabel", typeof(ExerciseLabel))));
		Set(workout, "commentPrefab", commentCell);
		Set(workout, "exerciseScreenPrefab", exercise);
		// The exercise prefab points at itself; Engine.instantiate maps references into the copied
		// tree, so in a clone this field points at that clone.
		Set(exercise, "exerciseScreenPrefab", exercise);
		Set(exercise, "resultsScreenPrefab", results);
		Set(results, "commentPrefab", commentCell);
		Set(scene.screens["BlogScreen"], "blogCellPrefab", Wired(Prefab("BlogCell", typeof(BlogCell))));
		GameObject bonusCell = Wired(Prefab("BonusContentCell", typeof(BonusContentCell)));
		// Wired has just created the Image child, which has no sprite, so the blank 300x400 sprite
		// must come after it.
		bonusCell.GetComponent<BonusContentCell>().image.sprite = BlankSprite(300, 400);
		Set(scene.screens["BonusContentScreen"], "bonusContentCellPrefab", bonusCell);
		Set(share, "progressCellPrefab", ProgressSelectCellPrefab());
		GameObject programCell = Wired(Prefab("ProgramCell", typeof(ProgramCell)));
		Set(programCell, "productScreenPrefab", product);
		Set(programs, "programCellPrefab", programCell);
		GameObject progressCell = Wired(Prefab("ProgressCell", typeof(ProgressCell)));
		Set(progressCell, "sharePhototScreenPrefab", share);
		Set(progress, "progressCellPrefab", progressCell);
		GameObject noProgressCell = Wired(Prefab("NoProgressCell", typeof(NoProgressCell)));
		Set(noProgressCell, "progressPhotoScreenGameObject", progressPhoto);
		Set(progress, "noProgressCellPrefab", noProgressCell);
		Set(share, "photoCellPrefab", Prefab("PhotoCell", typeof(Image)));
		// The photo grid's own RectTransform, over the upper half of the screen above the list.
		SharePhototScreen shareScreen = share.GetComponent<SharePhototScreen>();
		// photoGrid and its RectTransform are set here, before the Wire loop below, so that Wire
		// keeps them instead of making new children.
		shareScreen.photoGrid = child<GridLayoutGroup>(share, "photoGrid");
		shareScreen.photoGridRectTransfrom = shareScreen.photoGrid.GetComponent<RectTransform>();
		stretch(shareScreen.photoGridRectTransfrom);
		shareScreen.photoGridRectTransfrom.anchorMin = new Vector2(0, 0.5f);
		shareScreen.switchTexures = new[] { BlankTexture(64, 64), BlankTexture(64, 64), BlankTexture(64, 64) };
		// Wires every script on every screen, after the hand-set fields and the Set links are in
		// place.
		foreach (GameObject screen in scene.screens.Values) {
			foreach (MonoBehaviour script in screen.GetComponents<MonoBehaviour>()) {
				Wire(script);
			}
		}
		// The product image exists only once the Wire loop has created it, so this line must
		// follow that loop.
		product.GetComponent<ProductPanel>().image.sprite = BlankSprite(540, 270);

		GameObject navigation = new GameObject("Screens", typeof(RectTransform));
		navigation.transform.SetParent(scene.canvas.transform, false);
		stretch(navigation.GetComponent<RectTransform>());
		// This object is not made an asset, so its NavigationController runs in the frame loop;
		// its fields are set here, before the first Engine.Step calls Start.
		NavigationController nav = navigation.AddComponent<NavigationController>();
		nav.canvas = scene.canvas.GetComponent<Canvas>();
		nav.canvasRectTransform = scene.canvas.GetComponent<RectTransform>();
		nav.profileImage = child<Image>(scene.canvas, "profileImage");
		nav.profileBackgroundImage = child<Image>(scene.canvas, "profileBackgroundImage");
		nav.tokensLabel = child<Text>(scene.canvas, "tokensLabel");
		nav.defaultProfileTexture = BlankTexture(128, 128);
		nav.homeScreenPrefab = home;
		nav.loginScreenPrefab = login;
		nav.ResultsScreenPrefab = results;
		scene.navigation = nav;
		return scene;
	}

	/// <summary>
	/// Makes the screen prefab stretched to fill its parent, then stores and registers it; a second
	/// call with the same name replaces both entries.
	/// </summary>
	GameObject screen(string name, Type script)
	{
		// With no script, the params array is empty and the prefab holds only its RectTransform.
		GameObject go = script == null ? Prefab(name) : Prefab(name, script);
		stretch(go.GetComponent<RectTransform>());
		screens[name] = go;
		Engine.RegisterResource("Screens/" + name, go);
		return go;
	}

	/// <summary>A prefab (an asset that never runs) with a RectTransform and the given components.</summary>
	public static GameObject Prefab(string name, params Type[] components)
	{
		// MakeAsset keeps the prefab out of the frame loop; only clones made from it run.
		GameObject go = Engine.MakeAsset(new GameObject(name, typeof(RectTransform)));
		foreach (Type t in components) {
			go.AddComponent(t);
		}
		return go;
	}

	public static GameObject Wired(GameObject prefab)
	{
		foreach (MonoBehaviour script in prefab.GetComponents<MonoBehaviour>()) {
			Wire(script);
		}
		return prefab;
	}

	public static GameObject ProgressSelectCellPrefab()
	{
		GameObject cell = Prefab("ProgressSelectCell", typeof(ProgressSelectCell), typeof(LayoutElement));
		ProgressSelectCell select = cell.GetComponent<ProgressSelectCell>();
		// The LayoutElement is assigned before Wire, so Wire does not add a child LayoutElement in
		// its place.
		select.layout = cell.GetComponent<LayoutElement>();
		Wire(select);
		// The share screen hands itself to each cell; the screen Wire gave the cell would start and fail.
		UnityEngine.Object.Destroy(select.sharePhotoScreen.gameObject);
		select.sharePhotoScreen = null;
		// Both images were created by Wire without sprites; each gets a blank 144x256 sprite.
		select.frontImage.sprite = BlankSprite(144, 256);
		select.sideImage.sprite = BlankSprite(144, 256);
		return cell;
	}

	/// <summary>
	/// Gives each unset view field of a script (a component, or a plain object that is not a prefab)
	/// a new child holding it, as a prefab would; scripts among them are wired the same way.
	/// </summary>
	public static void Wire(Component script)
	{
		// Walks from the script's own class up to MonoBehaviour, reading only the fields each
		// class declares, so no field is handled twice.
		for (Type t = script.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				// Private fields without SerializeField are skipped, and so is any field that
				// already holds a Unity object, such as one given by Set or by hand.
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) || f.GetValue(script) as UnityEngine.Object != null) {
					continue;
				}
				// GameObject fields whose names contain "Prefab" or "Screen" are left empty for
				// Set; any other GameObject field, e.g. "menu", gets a child named "menu".
				if (f.FieldType == typeof(GameObject) && !f.Name.Contains("Prefab") && !f.Name.Contains("Screen")) {
					f.SetValue(script, child<RectTransform>(script.gameObject, f.Name).gameObject);
				} else if (f.FieldType == typeof(Texture2D)) {
					f.SetValue(script, BlankTexture(64, 64));
				} else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Canvas)) {
					Component view = child(script.gameObject, f.Name, f.FieldType);
					f.SetValue(script, view);
					if (view is MonoBehaviour) {
						Wire(view);
					}
				}
			}
		}
		// The red circle image exists only after the loop above, so its sprite is set last.
		if (script is ProgressBar) {
			((ProgressBar)script).progressRedCircleImage.sprite = BlankSprite(200, 100);
		}
	}

	/// <summary>
	/// Every script on the prefab that has a field of this name, public or not, gets the value; if
	/// none has it, nothing happens.
	/// </summary>
	public static void Set(GameObject prefab, string field, object value)
	{
		foreach (MonoBehaviour script in prefab.GetComponents<MonoBehaviour>()) {
			FieldInfo f = script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) {
				f.SetValue(script, value);
			}
		}
	}

	static T child<T>(GameObject parent, string name) where T : Component
	{
		return (T)child(parent, name, typeof(T));
	}

	static Component child(GameObject parent, string name, Type type)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		// The child already has a RectTransform, so asking for one returns the transform instead
		// of adding a second.
		return type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
	}

	static void stretch(RectTransform rt)
	{
		// Anchors at the parent's corners with a zero sizeDelta make the rect fill its parent
		// exactly.
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
	}

	public static Texture2D BlankTexture(int width, int height)
	{
		Texture2D texture = new Texture2D(width, height);
		// All pixels are white; a 64x64 texture takes 4096 colours.
		texture.SetPixels(Enumerable.Repeat(Color.white, width * height).ToArray());
		return texture;
	}

	public static Sprite BlankSprite(int width, int height)
	{
		// The sprite covers the whole texture with a centred pivot at one pixel per unit, so a
		// 540x270 sprite is 540 units wide.
		return Sprite.Create(BlankTexture(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1);
	}
}
