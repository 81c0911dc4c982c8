/*
 * Gives each content row an id and an image field, plus a PNG cache on disk. Texture and sprite
 * read that cache, and the texture setter writes it. Subclasses change the file name through
 * texturePath and the starting texture size through newTexture.
 */
using System.IO;
using SQLite4Unity3d;
using UnityEngine;

namespace ZaltaZa
{
	public class BaseContent
	{
		[PrimaryKey]
		public int id{get;set;}

		public string image{get;set;}

		[Ignore]
		public Sprite sprite
		{
			// Texture is null when no file exists, so check textureExists first. The sprite pivots
			// at its centre at one pixel per unit.
			get{
				Texture2D texture = this.texture;
				return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);
			}
		}

		[Ignore]
		public Texture2D texture
		{
			get
			{
				Texture2D texture = null;
				if (textureExists)
				{
					// LoadImage resizes the texture to the decoded image, so the 650x365 start
					// size is replaced.
					texture = newTexture ();
					texture.LoadImage (System.IO.File.ReadAllBytes (texturePath));
				}
				return texture;
			}
			set
			{
				File.WriteAllBytes (texturePath, value.EncodeToPNG ());
			}
		}

		[Ignore]
		public bool textureExists
		{
			get
			{
				return File.Exists (texturePath);
			}
		}

		[Ignore]
		public virtual string texturePath
		{
			get{
				string texturePath = Constants.dataPath + "/textures/";
				if (!Directory.Exists (texturePath)) {
					Directory.CreateDirectory (texturePath);
				}
				// For example, a BlogPost with id 7 gives textures/BlogPost_7.png. The folder is
				// created on any read of this path.
				return texturePath + GetType ().Name + "_" + id.ToString () + ".png";
			}
		}

		public virtual Texture2D newTexture()
		{
			return new Texture2D(650, 365);
		}
	}
}
