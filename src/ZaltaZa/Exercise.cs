/*
 * An exercise definition row whose video is cached on disk under a path built from its id. JSON
 * "video-url" maps to video_url.
 */
using System.IO;
using SQLite4Unity3d;
using Newtonsoft.Json;

namespace ZaltaZa
{
	public class Exercise
	{
		[PrimaryKey]
		public int id{get;set;}
		public string title{get;set;}

		#region videoUrl
		[JsonProperty("video-url")]
		public string video_url{get;set;}
		#endregion

		public bool timed{get;set;}
		public string tips{get;set;}

		[Ignore]
		public bool videoExists
		{
			get
			{
				return File.Exists (videoPath);
			}
		}

		[Ignore]
		public string videoPath
		{
			get{
				string videoPath = Constants.dataPath + "/videos/";
				if (!Directory.Exists (videoPath)) {
					Directory.CreateDirectory (videoPath);
				}
				// For example, id 5 gives videos/Exercise_5.mp4, and the folder is created on
				// read.
				return videoPath + GetType().Name + "_" + id.ToString() + ".mp4";
			}
		}
	}
}
