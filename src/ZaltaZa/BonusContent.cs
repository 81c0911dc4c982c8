/*
 * A bonus content row. allBonusContents runs a fresh query on every read and lists the newest
 * first.
 */
using System;
using System.Collections.Generic;
using SQLite4Unity3d;
using UnityEngine;

namespace ZaltaZa
{
	public class BonusContent : BaseContent
	{
		public string title {get;set;}
		public int price {get;set;}
		public DateTime posted{get;set;}
		public string url {get;set;}

		public static List<BonusContent> allBonusContents
		{
			get
			{
				return DatabaseManager.SharedManager.bonusContents ();
			}
		}
	}
}
