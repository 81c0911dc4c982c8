/*
 * A dated workout day. It loads its exercise list lazily and fetches its own comments and today's
 * fix.
 */
using System.Collections.Generic;
using System;
using SQLite4Unity3d;

namespace ZaltaZa
{
	public class DailyFix
	{
		[PrimaryKey]
		public int id {get;set;}
		public DateTime date{get;set;}

		List<DailyExercise> m_exercises;

		[Ignore]
		public List<DailyExercise> exercises
		{
			get
			{
				if (m_exercises == null) {
					// A list set directly, for example by deserialization, stays as it is; only a
					// null list triggers the query.
					m_exercises = DatabaseManager.SharedManager.dailyExercises (this);
				}
				return m_exercises;
			}
			set
			{
				m_exercises = value;
			}
		}

		public List<Comment> latestComments(int limit = 40)
		{
			return DatabaseManager.SharedManager.comments (limit, this);
		}

		public static DailyFix todaysDailyFix
		{
			get
			{
				// Null when no fix falls on today's date.
				return DatabaseManager.SharedManager.todaysDailyFix ();
			}
		}
	}
}
