/*
 * A product row that DatabaseManager stores and queries. It checks whether its downloaded file is
 * complete by comparing the size on disk with file_size. Its static members give the active
 * product list and look up a product by id.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SQLite4Unity3d;

namespace ZaltaZa
{
	public class Purchase : BaseContent
	{
		public string title{get;set;}
		public string android_store_id{get;set;}
		public string ios_store_id{get;set;}
		public string description{get;set;}
		public string product_url{get;set;}
		public string type{get;set;}
		public string purchased_tag_id{get;set;}

		public DateTime last_edited{get;set;}
		public float price{get;set;}
		public int active{get;set;}
		public int version{get;set;}
		public int? file_size{get;set;}
		public int order{get;set;}

		[Ignore]
		public bool fileExists
		{
			get{
				if (File.Exists (filePath))
				{
					// False when file_size is null. For example, a 2048-byte file with file_size
					// 2048 is true, and with 2000 it is false.
					return new FileInfo (filePath).Length == file_size.GetValueOrDefault () && file_size.HasValue;
				}
				return false;
			}
		}

		[Ignore]
		public virtual string filePath
		{
			get{
				string filePath = Constants.dataPath + "/" + type + "/";
				if (!Directory.Exists (filePath)) {
					Directory.CreateDirectory (filePath);
				}
				// For example, type "pdf" and android_store_id "abc" give pdf/abc.pdf.
				return filePath + android_store_id.ToString () + "." + type;
			}
		}

		public static List<Purchase> allProducts
		{
			get{
				return DatabaseManager.SharedManager.products ();
			}
		}

		public static Purchase withId(int id)
		{
			// Null when no product has that id.
			return DatabaseManager.SharedManager.productWithId (id);
		}
			
	}
}
