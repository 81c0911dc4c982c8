// Stand-in for the Unity engine (a host that is not rebuilt): the UI components the scripts use.
// Values set are kept; there is no renderer and no layout pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		/// <summary>Screen pixels per canvas unit, as a canvas scaler sets it.</summary>
		public float scaleFactor { get; set; } = 1;

		/// <summary>A root canvas takes the screen's size.</summary>
		void Awake()
		{
			RectTransform rt = GetComponent<RectTransform>();
			if (rt != null && rt.parent == null) rt.sizeDelta = Engine.screenSize;
		}

		/// <summary>Rebuilds the mesh of every active Graphic in the scene through OnFillVBO.</summary>
		public static void ForceUpdateCanvases()
		{
			foreach (Component c in Engine.liveComponents())
			{
				Graphic g = c as Graphic;
				if (g != null && g.isActiveAndEnabled) Engine.guard(g.rebuild);
			}
		}
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color color;
		public static UIVertex simpleVert { get { return new UIVertex { color = Color.white }; } }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		UnityAction<T0> listeners;
		public void AddListener(UnityAction<T0> call) { listeners += call; }
		public void RemoveListener(UnityAction<T0> call) { listeners -= call; }
		public void Invoke(T0 arg0) { if (listeners != null) listeners(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDestroy() { }
	}

	public class EventSystem : UIBehaviour { }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		List<UIVertex> m_vertices = new List<UIVertex>();

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

		/// <summary>The vertices of the last canvas update (the stand-in's own view of the mesh).</summary>
		public IList<UIVertex> canvasVertices { get { return m_vertices.AsReadOnly(); } }

		/// <summary>A plain quad over the rect.</summary>
		protected virtual void OnFillVBO(List<UIVertex> vbo)
		{
			Rect r = rectTransform.rect;
			foreach (Vector2 corner in new[] { new Vector2(r.x, r.y), new Vector2(r.x, r.y + r.height), new Vector2(r.x + r.width, r.y + r.height), new Vector2(r.x + r.width, r.y) })
				vbo.Add(new UIVertex { position = corner, color = m_Color });
		}

		internal void rebuild()
		{
			List<UIVertex> vbo = new List<UIVertex>();
			OnFillVBO(vbo);
			m_vertices = vbo;
		}
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] int m_ResizeTextMaxSize = 40;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public int resizeTextMaxSize { get { return m_ResizeTextMaxSize; } set { m_ResizeTextMaxSize = value; } }

		/// <summary>The scale factor of the nearest canvas above: text is generated in its pixels.</summary>
		public float pixelsPerUnit
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (t.GetComponent<Canvas>() != null) return t.GetComponent<Canvas>().scaleFactor;
				return 1;
			}
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings { generationExtents = extents, fontSize = m_FontSize, lineSpacing = 1, scaleFactor = pixelsPerUnit, generateOutOfBounds = true };
		}
	}

	public struct TextGenerationSettings
	{
		public Vector2 generationExtents;
		public int fontSize;
		public float lineSpacing;
		public float scaleFactor;
		public bool generateOutOfBounds;
	}

	/// <summary>
	/// Measures text with a plain estimate: characters half the font size wide, wrapped at the width;
	/// the height is in pixels, the settings' scale factor times canvas units.
	/// </summary>
	public class TextGenerator
	{
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			string plain = Regex.Replace(str ?? string.Empty, "<[^>]+>", string.Empty);
			float charWidth = Math.Max(1, settings.fontSize) * 0.5f;
			int perLine = settings.generationExtents.x > charWidth ? (int)(settings.generationExtents.x / charWidth) : int.MaxValue;
			int lines = plain.Split('\n').Sum(line => Math.Max(1, (line.Length + perLine - 1) / perLine));
			return lines * settings.fontSize * 1.15f * Math.Max(1f, settings.lineSpacing) * settings.scaleFactor;
		}
	}

	public class Selectable : UIBehaviour { }

	public class Button : Selectable { }

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] Text m_TextComponent;
		[SerializeField] ContentType m_ContentType;
		readonly OnChangeEvent m_OnValueChange = new OnChangeEvent();

		public OnChangeEvent onValueChange { get { return m_OnValueChange; } }
		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; show(); } }
		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; show(); } }

		/// <summary>Setting a different text raises onValueChange; the text component shows it, masked for passwords.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (value == m_Text) return;
				m_Text = value;
				show();
				m_OnValueChange.Invoke(value);
			}
		}

		void show()
		{
			if (m_TextComponent != null) m_TextComponent.text = m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition { get; set; }
	}

	public class LayoutElement : UIBehaviour
	{
		public float minHeight { get; set; } = -1;
		public float preferredHeight { get; set; } = -1;
		public float preferredWidth { get; set; } = -1;
	}

	public class LayoutGroup : UIBehaviour
	{
		[SerializeField] RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
	}

	public class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
	}

	public static class LayoutUtility
	{
		/// <summary>A layout element's preferred height, else the text's estimated height, else the rect's.</summary>
		public static float GetPreferredHeight(RectTransform rect)
		{
			LayoutElement element = rect.GetComponent<LayoutElement>();
			if (element != null && element.preferredHeight >= 0) return element.preferredHeight;
			Text text = rect.GetComponent<Text>();
			if (text != null) return new TextGenerator().GetPreferredHeight(text.text, text.GetGenerationSettings(rect.rect.size)) / text.pixelsPerUnit;
			return rect.rect.height;
		}
	}
}
