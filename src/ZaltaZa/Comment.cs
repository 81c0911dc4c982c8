/*
 * A user comment row tied to a daily fix. Its cached image is keyed by user_id instead of the row
 * id, so comments from one user share one 100x100 avatar file.
 */
using System;
using System.Collections.Generic;
using SQLite4Unity3d;
using System.IO;
using UnityEngine;

namespace ZaltaZa
{
	public class Comment : BaseContent
	{
		public string parent_id{get;set;}
		public string comment{get;set;}
		public DateTime posted{get;set;}
		public string user_id{get;set;}
		public int daily_fix_id{get;set;}
		public string user_name{get;set;}
		public string text_class{get;set;}
		public string reply_count{get;set;}



		public static List<Comment> latestPositiveComments(int limit = 10)
		{
			// Returns only comments whose text_class is "positive", across all fixes.
			return DatabaseManager.SharedManager.comments (limit);
		}

		[Ignore]
		public override string texturePath
		{
			get{
				string texturePath = Constants.dataPath + "/textures/";
				if (!Directory.Exists (texturePath)) {
					Directory.CreateDirectory (texturePath);
				}
				// For example, user_id "42" gives textures/Comment_user_42.png.
				return texturePath + GetType ().Name + "_user_" + user_id.ToString () + ".png";
			}
		}

		public override Texture2D newTexture()
		{
			return new Texture2D(100, 100);
		}
			

	}
}
