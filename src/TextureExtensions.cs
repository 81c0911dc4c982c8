using UnityEngine;

public static class TextureExtensions
{
	/// <summary>
	/// Returns a new texture scaled by the factor, each pixel sampled from the source with bilinear
	/// filtering, e.g. 720x1280 at 0.2 gives 144x256.
	/// </summary>
	public static Texture2D scaleTexture(this Texture2D source, float scale)
	{
		int width = Mathf.Max(1, (int)(source.width * scale));
		int height = Mathf.Max(1, (int)(source.height * scale));
		Texture2D result = new Texture2D(width, height, source.format, false);
		Color[] pixels = new Color[width * height];
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				float u = (x + 0.5f) / scale - 0.5f;
				float v = (y + 0.5f) / scale - 0.5f;
				int x0 = Mathf.FloorToInt(u), y0 = Mathf.FloorToInt(v);
				float fx = u - x0, fy = v - y0;
				Color bottom = lerp(source.GetPixel(x0, y0), source.GetPixel(x0 + 1, y0), fx);
				Color top = lerp(source.GetPixel(x0, y0 + 1), source.GetPixel(x0 + 1, y0 + 1), fx);
				pixels[y * width + x] = lerp(bottom, top, fy);
			}
		}
		result.SetPixels(pixels);
		result.Apply();
		return result;
	}

	private static Color lerp(Color a, Color b, float t)
	{
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}
}
