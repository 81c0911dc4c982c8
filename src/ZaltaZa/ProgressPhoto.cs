/*
 * Keeps front and side progress photos for one database row, with the image data held outside the
 * database. Only id, user_id and date are SQLite columns; every image property is marked Ignore
 * and is backed by PNG files under the persistent data folder. Setting a front or side texture
 * writes the full image and a 0.2-scale thumbnail. Reading loads the thumbnail by default, while
 * the Large properties load the full image. File names combine id and user_id, so id must already
 * hold its final value before textures are saved or read.
 */
using UnityEngine;
using System;
using SQLite4Unity3d;
using System.IO;

namespace ZaltaZa
{
    public class ProgressPhoto
    {
        /// <summary>
        /// Passed to scaleTexture when saving thumbnails; 0.2 of a 720x1280 photo is 144x256, the
        /// size texture() allocates when loading a thumbnail.
        /// </summary>
        private const float ThumbScale = 0.2f;

        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int user_id { get; set; }
        public DateTime date { get; set; }
        
        [Ignore]
        public Texture2D frontTextureLarge { get { return texture(true, false); } }

        [Ignore]
        public Texture2D sideTextureLarge { get { return texture(false, false); } }
        
        [Ignore]
        public Texture2D frontTexture { get { return texture(true); } set { save(value, true); } }

        [Ignore]
        public Texture2D sideTexture { get { return texture(false); } set { save(value, false); } }

        [Ignore]
        public Sprite frontSprite { get { return sprite(true); } }

        [Ignore]
        public Sprite sideSprite { get { return sprite(false); } }
        
        [Ignore]
        public bool frontTextureExists { get { return textureExists(true); } }

        [Ignore]
        public bool sideTextureExists { get { return textureExists(false); } }

        /// <summary>
        /// Builds the sprite from the thumbnail texture, covering the whole image with a centered
        /// pivot at 1 pixel per unit. The thumbnail file must exist, because texture() returns null
        /// otherwise.
        /// </summary>
        Sprite sprite(bool front)
        {
            var tex = this.texture(front);
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 1f);
        }


        /// <summary>
        /// Writes the full image first, then the thumbnail; both overwrite any earlier files for
        /// the same id, user and side.
        /// </summary>
        void save(Texture2D tex, bool front)
        {
            File.WriteAllBytes(this.texturePath(front, false), tex.EncodeToPNG());

            var thumb = tex.scaleTexture(ThumbScale);
            File.WriteAllBytes(this.texturePath(front, true), thumb.EncodeToPNG());
        }

        Texture2D texture(bool front, bool thumb = true)
        {
            Texture2D texture = null;
            if (textureExists(front, thumb))
            {
                // These dimensions are only initial values, because LoadImage resizes the texture
                // to match the stored PNG.
                texture = new Texture2D(thumb ? 144 : 720, thumb ? 256 : 1280);
                texture.LoadImage(File.ReadAllBytes(texturePath(front, thumb)));
            }
            
            return texture;
        }

        bool textureExists(bool front, bool thumb = true)
        {
            return File.Exists(texturePath(front, thumb));
        }

        /// <summary>
        /// For id 12, user 3 and a front thumbnail, this gives
        /// &lt;persistentDataPath&gt;/progress/12_3_front_thumb.png. The folder is created on first
        /// use, so saves never write into a missing directory.
        /// </summary>
        string texturePath(bool front, bool thumb = true)
        {
            var folderPath = Application.persistentDataPath + "/progress/";
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return folderPath + id.ToString() + "_" + user_id.ToString() + (front ? "_front" : "_side") +  (thumb ? "_thumb" : string.Empty) + ".png";
        }
    }
}
