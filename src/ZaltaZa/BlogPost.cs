/*
 * A blog post row kept by DatabaseManager. It formats itself for logging and fetches the newest
 * posts.
 */
using System.Collections.Generic;
using System;
using SQLite4Unity3d;

namespace ZaltaZa
{
	public class BlogPost : BaseContent
	{
		public string title{get;set;}
		public string url{get;set;}
		public DateTime posted{get;set;}
		public string views{get;set;}
		public string image_name{get;set;}

		public override string ToString ()
		{
			return string.Format("[id:{0}, title:{1}, posted:{2:dd/MM/yyyy H:mm:ss}, image:{3}, url:{4}]",
				id, title, posted, image, url);
		}

		public static List<BlogPost> latestBlogPosts(int limit)
		{
			// Newest by posted first, at most limit rows.
			return DatabaseManager.SharedManager.blogPosts (limit);
		}
	}
}
