/*
 * One exercise slot in a daily fix, with its sets, reps, rest and position. The Exercise it points
 * to loads on first access.
 */
using SQLite4Unity3d;

namespace ZaltaZa
{
	public class DailyExercise
	{
		public int id {get;set;}
		public int dailyfix_id {get;set;}
		public int reps {get;set;}
		public int sets {get;set;}
		public int rest {get;set;}
		public int order{get;set;}

		#region Exercise
		Exercise m_exercise;

		[Ignore]
		public Exercise exercise
		{
			get
			{
				if (m_exercise == null) {
					// Queried once and then cached; later reads reuse the same object.
					m_exercise = DatabaseManager.SharedManager.exercise (this);
				}
				return m_exercise;
			}
		}
		#endregion
	}
}
