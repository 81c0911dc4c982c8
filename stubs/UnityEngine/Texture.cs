// Stand-in for the Unity engine (a host that is not rebuilt): textures kept as pixels in memory,
// decoded and encoded with StbImageSharp and StbImageWriteSharp; sprites.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}

	public class RenderTexture : Texture { }

	/// <summary>Pixels are stored with row 0 at the bottom, as the engine stores them.</summary>
	public class Texture2D : Texture
	{
		int m_width, m_height;
		Color[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_width = width;
			m_height = height;
			format = textureFormat;
			m_pixels = new Color[width * height];
		}

		public override int width { get { return m_width; } }
		public override int height { get { return m_height; } }
		public TextureFormat format { get; private set; }

		public Color GetPixel(int x, int y)
		{
			x = Math.Min(Math.Max(x, 0), m_width - 1);
			y = Math.Min(Math.Max(y, 0), m_height - 1);
			return m_pixels[y * m_width + x];
		}

		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = color;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_width, m_height, colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int row = 0; row < blockHeight; row++)
				for (int col = 0; col < blockWidth; col++)
					SetPixel(x + col, y + row, colors[row * blockWidth + col]);
		}

		public void Apply() { }

		/// <summary>Decodes a PNG or JPEG into the texture, resizing it to the image.</summary>
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			if (image == null) return false;
			m_width = image.Width;
			m_height = image.Height;
			format = data.Length > 1 && data[0] == 0x89 ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			m_pixels = new Color[m_width * m_height];
			for (int y = 0; y < m_height; y++)
				for (int x = 0; x < m_width; x++)
				{
					int i = ((m_height - 1 - y) * m_width + x) * 4;
					m_pixels[y * m_width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
				}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream stream = new MemoryStream();
			new ImageWriter().WritePng(bytes(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}

		public byte[] EncodeToJPG(int quality = 75)
		{
			MemoryStream stream = new MemoryStream();
			new ImageWriter().WriteJpg(bytes(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
			return stream.ToArray();
		}

		byte[] bytes()
		{
			byte[] data = new byte[m_width * m_height * 4];
			for (int y = 0; y < m_height; y++)
				for (int x = 0; x < m_width; x++)
				{
					Color c = m_pixels[y * m_width + x];
					int i = ((m_height - 1 - y) * m_width + x) * 4;
					data[i] = channel(c.r); data[i + 1] = channel(c.g); data[i + 2] = channel(c.b); data[i + 3] = channel(c.a);
				}
			return data;
		}

		static byte channel(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
		}
	}
}
