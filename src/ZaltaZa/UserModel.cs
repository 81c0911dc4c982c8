/*
 * Models a user row stored through SQLite, with Ignore-marked properties that pull related data
 * from DatabaseManager.SharedManager or from image files. Purchases and bonus content are fetched
 * once and cached in private fields until reassigned. Progress photos and completed daily fixes
 * are queried again on every access. Profile and blurred profile images live as files under
 * Constants.dataPath/profile, keyed by user_id, and the profile texture is cached in memory after
 * its first load. Daily-fix checks compare fix dates against today and last_completed_sprint_date,
 * and the small classes at the end pair a user_id with one related id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite4Unity3d;
using UnityEngine;
using System.IO;

namespace ZaltaZa
{
    public class User
    {
        /// <summary>
        /// Lazy caches for the properties below; null means the value has not been loaded yet.
        /// </summary>
        private List<Purchase> m_purchased_products               = null;
        private List<BonusContent> m_bonus_contents               = null;
        private Texture2D m_profileTexture                        = null;
        public List<String> app_bonus_content;

        [PrimaryKey]
        public int user_id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string gender { get; set; }
        public int tokens { get; set; }
        public string last_app_login { get; set; }
        public int app_logins { get; set; }
        public string facebook_id { get; set; }
        public string profile_image { get; set; }
        public int exercise_level { get; set; }
        public int sprints_completed { get; set; }
        public DateTime last_completed_sprint_date { get; set; }
        public bool is_logged_in { get; set; }

        [Ignore]
        public bool isFacebookUser
        {
            get
            {
                // Ids of three characters or fewer, including an empty string, count as having no
                // Facebook link.
                return facebook_id != null && facebook_id.Length > 3;
            }
        }

        [Ignore]
        public List<Purchase> purchased_products
        {
            get
            {
                // Loaded on the first read only. Assigning the property replaces the cache, and
                // assigning null makes the next read query the database again.
                if (m_purchased_products == null)
                {
                    m_purchased_products = DatabaseManager.SharedManager.products(this);
                }
                return m_purchased_products;
            }
            set
            {
                m_purchased_products = value;
            }
        }

        [Ignore]
        public List<BonusContent> bonusContents
        {
            get
            {
                if (m_bonus_contents == null)
                {
                    m_bonus_contents = DatabaseManager.SharedManager.bonusContents(this);
                }
                return m_bonus_contents;
            }
            set
            {
                m_bonus_contents = value;
            }

        }

        [Ignore]
        public Texture2D profileTexture
        {
            get 
            {
                // Unity's bool test on an Object is false both for null and for a destroyed
                // texture, so a destroyed cached texture gets reloaded from disk.
                if (m_profileTexture)
                {
                    return m_profileTexture;
                }
                if (profileTextureExists)
                {
                    // The 650x650 size is only an initial value; LoadImage resizes the texture to
                    // the stored image.
                    m_profileTexture = new Texture2D(650, 650);
                    m_profileTexture.LoadImage(File.ReadAllBytes(profileTexturePath));

                }

                return m_profileTexture;
            }
            set
            {
                m_profileTexture = value;
                // Caches the new texture and writes it as JPEG to profileTexturePath, replacing
                // any earlier file.
                File.WriteAllBytes(profileTexturePath, value.EncodeToJPG());
            }
        }

        [Ignore]
        public Sprite profileSprite
        {
            get
            {
                // Creates a new sprite on every read; after the first load, profileTexture is
                // served from the cache.
                return Sprite.Create(profileTexture,  new Rect(0f, 0f, profileTexture.width,profileTexture.height), new Vector2(0.5f, 0.5f),1f );
            }
        }

        [Ignore]
        public Texture2D blurProfileTexture
        {
            get
            {
                // Nothing is cached here, so every read allocates and decodes a fresh texture from
                // the file.
                Texture2D texture = null;
                if (blurProfileTextureExists)
                {
                    texture = new Texture2D(650, 650);
                    texture.LoadImage(File.ReadAllBytes(blurProfileTexturePath));

                }

                return texture;
            }
            set
            {
                File.WriteAllBytes(this.blurProfileTexturePath, value.EncodeToPNG());
            }
        }

        [Ignore]
        public bool profileTextureExists
        {
            get
            {
                return File.Exists(profileTexturePath);
            }
        }

        [Ignore]
        public bool blurProfileTextureExists
        {
            get
            {
                return File.Exists(blurProfileTexturePath);
            }
        }

        [Ignore]
        public string profileTexturePath
        {
            get
            {
                // For user 42 this returns <dataPath>/profile/42.jpg; the folder is created on
                // demand.
                var folderPath = Constants.dataPath + "/profile/";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                return folderPath + user_id.ToString() + ".jpg";
            }
        }

        [Ignore]
        public string blurProfileTexturePath
        {
            get
            {
                var folderPath = Constants.dataPath + "/profile/";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // For user 42 the file is blur_42.jpg, beside the plain profile image in the same
                // folder.
                return folderPath + "blur_" + user_id.ToString() + ".jpg";
            }
        }

        public ProgressPhoto addProgressPhoto(Texture2D frontPhoto, Texture2D sidePhoto)
        {
            // Photo file names come from the photo's id and user_id, so the textures are written
            // only after the database manager returns the photo. If it returns null, nothing is
            // saved and null is passed back.
            var photo = DatabaseManager.SharedManager.newProgressPhoto(this);
            if (photo != null)
            {
                photo.frontTexture = frontPhoto;
                photo.sideTexture = sidePhoto;
            }
            return photo;
        }

        [Ignore]
        public List<ProgressPhoto> progressPhotos
        {
            get
            {
                return DatabaseManager.SharedManager.progressPhotos(this);
            }
        }

        public bool hasCompletedTodaysDailyFix
        {
            get
            {
                var fixes = DatabaseManager.SharedManager.completedDailyFixes(this);
                if (fixes == null)
                {
                    return false;
                }

                // The window runs from local midnight to one tick before the next midnight,
                // inclusive at both ends.
                var startDate = DateTime.Today;
                var endDate = DateTime.Today.AddDays(1).AddTicks(-1);

                return fixes.Any(u => u.date >= startDate && u.date <= endDate);
            }
        }

        public int previousNumberOfCompletedDailyFixes
        {
            get
            {
                var fixes       = DatabaseManager.SharedManager.completedDailyFixes(this);
                var today       = DateTime.Today;
                var maxDaysStart = 2;
                var numberOfDays = 0;

                // The window is capped at 2 past days and shrunk to the days strictly between the
                // last sprint and today. A sprint 2 days ago gives 2-1=1, so only yesterday is
                // checked. A sprint today or yesterday gives 0 or -1, and the loop does not run. A
                // sprint 10 days ago gives 9, which keeps the cap of 2.
                if ((today - this.last_completed_sprint_date).Days - 1 < maxDaysStart)
                {
                    maxDaysStart = (today - this.last_completed_sprint_date).Days - 1;
                    Debug.Log("maxDaysStart: "+ maxDaysStart);
                }

                // Walks from the oldest day up to yesterday, and a day with no fix resets the
                // count, so the result is the run of consecutive days ending yesterday. Fixes two
                // days ago and yesterday give 2; a fix only two days ago gives 0.
                for (int i = -maxDaysStart; i < 0; i++)
                {
                    var startDate = DateTime.Today.AddDays(i);
                    var endDate = startDate.AddDays(1).AddTicks(-1);

                    if (fixes.Any(u => u.date >= startDate && u.date <= endDate))
                    {
                        numberOfDays = numberOfDays + 1;
                    }
                    else 
                    {
                        numberOfDays = 0;
                    }

                }

                return numberOfDays;
            }
        }

        /// <summary>
        /// The property setters only change this object in memory, so column changes are persisted
        /// only when this is called.
        /// </summary>
        public void update()
        {
            DatabaseManager.SharedManager.update(this);
        }

        public void addCompletedDailyFix(DailyFix fix)
        {
            DatabaseManager.SharedManager.addCompletedDailyFixToUser(this, fix);
        }

        /// <summary>
        /// Resolved through the database manager on every access and never cached on this class.
        /// </summary>
        public static User currentUser
        {
            get
            {
                return DatabaseManager.SharedManager.currentUser();
            }
        }

        public static void logoutAll()
        {
            DatabaseManager.SharedManager.logOutAllUsers();
        }
    }

    /// <summary>
    /// Link record pairing a user_id with a purchase id; no primary key is declared on it.
    /// </summary>
    public class UserPurchases
    {
        public int user_id { get; set; }
        public int purchase_id { get; set; }
    }

    public class UserBonusContent
    {
        public int user_id { get; set; }
        public int bonus_conent_id { get; set; }
    }

    public class UserCompletedDailyFixes
    {
        public int user_id { get; set; }
        public int daily_fix_id { get; set; }
    }
}
