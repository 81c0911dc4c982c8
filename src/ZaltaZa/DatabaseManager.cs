/*
 * Wraps one SQLite connection to a database file in Unity's persistent data path. It serves the
 * lookups that the content classes make through SharedManager. The shared instance is built when
 * the type is first used; if the file is missing, the constructor creates it and builds every
 * table. Most reads and writes lock the static dbLock. Join tables such as UserPurchases,
 * UserBonusContent and UserCompletedDailyFixes map a user's user_id to content ids.
 */
using System;
using System.Collections;
using SQLite4Unity3d;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Linq.Expressions;

namespace ZaltaZa
{

	public class DatabaseManager
	{
		private const string DatabaseName = "galvelio.db";
		/// <summary>
		/// Fixed key of the single ServerTime row. Both createDB and save(ContentResponse) write
		/// with it, so InsertOrReplace overwrites that row instead of adding one.
		/// </summary>
		private const int ServerTimeId = 1;

		#region singletonSetup

		private SQLiteConnection _connection;
		private static readonly DatabaseManager m_sharedManager = new DatabaseManager ();
		/// <summary>
		/// Static, so instances from NewDatabaseManager lock on the same object as SharedManager.
		/// </summary>
		private static readonly object dbLock = new object ();

		public static DatabaseManager SharedManager
		{
			get
			{
				return m_sharedManager;
			}
		}

		private DatabaseManager ()
		{
			// Existence is checked before opening because the Create flag makes the file, so a
			// check after opening would always find it.
			var dbNeedsToBeWritten = true;
			string filepath = string.Format ("{0}/{1}", Application.persistentDataPath, DatabaseName);
			if (File.Exists(filepath)) 
			{
				dbNeedsToBeWritten = false;
			}
			else
			{
				Debug.Log ("Database not in Persistent path");
				Debug.Log("Database written");
			}
			// In sqlite-net the final false is storeDateTimeAsTicks, so DateTime columns are
			// stored as text.
			_connection = new SQLiteConnection(filepath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
			if (dbNeedsToBeWritten)
			{
				createDB();
			}
		}

		/// <summary>
		/// Opens a second connection to the same file. Tables are only built if the file did not
		/// exist yet.
		/// </summary>
		public static DatabaseManager NewDatabaseManager ()
		{
			return new DatabaseManager ();
		}

		public void initialise()
		{
			
		}

		/// <summary>
		/// Runs only for a newly created file. Seeding ServerTime means serverTime returns a row
		/// before the first content save.
		/// </summary>
		private void createDB()
		{
			createTable<ServerTime> ();
			createTable<BlogPost> ();
			createTable<Purchase> ();
			createTable<Exercise> ();
			createTable<DailyExercise> ();
			createTable<DailyFix> ();
			createTable<BonusContent> ();
			createTable<Comment> ();
			createTable<User> ();
			createTable<UserBonusContent> ();
			createTable<UserPurchases> ();
			createTable<UserCompletedDailyFixes> ();
			createTable<ProgressPhoto> ();
			insertOrReplace (new ServerTime {
				id = ServerTimeId, 
				server_time = new DateTime (1979, 11, 11)
			});
		}
		#endregion

		#region general
		/// <summary>
		/// Drops the table before creating it, so any rows already in it are lost.
		/// </summary>
		private void createTable<T>()
		{
			_connection.DropTable<T> ();
			_connection.CreateTable<T> ();
		}

		/// <summary>
		/// Writes by primary key without taking dbLock.
		/// </summary>
		public void insertOrReplace(object obj)
		{
			_connection.InsertOrReplace (obj);
		}

		internal DailyFix todaysDailyFix()
		{
			return dailyFix(DateTime.Today);
		}

		internal DailyFix dailyFix(DateTime date)
		{
			DailyFix dailyFix = null;
			lock (dbLock)
			{
				// The window covers one whole day. A date at 14:30 gives start 00:00 and end
				// 23:59:59.9999999 of that day.
				DateTime start = date.Date;
				DateTime end = start.AddDays (1).AddTicks (-1);
				if (_connection.Table<DailyFix> ().Any (u => u.date >= start && u.date <= end))
				{
					// Any guards the empty case, which returns null. Single throws if two fixes
					// fall on the same day.
					dailyFix = _connection.Table<DailyFix> ().Single (u => u.date >= start && u.date <= end);
				}
			}
			return dailyFix;
		}
		#endregion

		#region BlogPosts
		/// <summary>
		/// Gets any BlogPosts.
		/// Will always be recent, but can choose how many.
		/// </summary>
		/// <returns>The blog posts.</returns>
		/// <param name="limit">Limit.</param>
		public List<BlogPost> blogPosts(int limit = 40)
		{
			List<BlogPost> blogPosts = null;
			lock (dbLock) {
				// A limit of 3 returns the three latest posts, or fewer if the table holds fewer.
				blogPosts = _connection.Table<BlogPost> ().OrderByDescending (u => u.posted).Take (limit).ToList ();
			}
			return blogPosts;
		}

		#endregion

		#region Products

		public Purchase productWithId(int id)
		{
			Purchase purchase = null;
			lock (dbLock) {
				// Null when no product has that id.
				if (_connection.Table<Purchase> ().Any (u => u.id == id)) {
					purchase = _connection.Table<Purchase> ().Single (u => u.id == id);
				}
			}
			return purchase;
		}
		/// <summary>
		/// Gets the products.
		/// </summary>
		/// <returns>The products.</returns>
		public List<Purchase> products()
		{
			List<Purchase> products = null;
			lock (dbLock) {
				// Rows with active other than 1 are left out, and the rest follow their order
				// column.
				products = _connection.Table<Purchase> ().Where (u => u.active == 1).OrderBy(u => u.order).ToList ();
			}
			return products;
		}

		public List<Purchase> products(User user)
		{
			List<Purchase> products = null;
			lock (dbLock)
			{
				// The join rows give purchase ids, which then filter active products.
				List<UserPurchases> purchasesIds = _connection.Table<UserPurchases> ().Where (u => u.user_id == user.user_id).ToList ();
				List<int> ids = purchasesIds.ConvertAll (u => u.purchase_id);
				products = _connection.Table<Purchase> ()
					.Where (u => u.active == 1 && ids.Contains (u.id))
					.OrderBy (u => u.order).ToList ();
			}
			return products;
		}
 		#endregion

		#region BonusContent

		public List<BonusContent> bonusContents()
		{
			List<BonusContent> bonusContents = null;
			lock (dbLock) {
				bonusContents = _connection.Table<BonusContent> ().OrderByDescending (u => u.posted).ToList ();
			}
			return bonusContents;
		}

		public List<BonusContent> bonusContents(User user)
		{
			List<BonusContent> bonusContents = null;
			lock (dbLock)
			{
				List<UserBonusContent> bonusContentIds = _connection.Table<UserBonusContent> ().Where (u => u.user_id == user.user_id).ToList ();
				// Same join pattern as products(User), but inactive content is not filtered.
				List<int> ids = bonusContentIds.ConvertAll (u => u.bonus_conent_id);
				bonusContents = _connection.Table<BonusContent> ()
					.Where (u => ids.Contains (u.id))
					.OrderByDescending (u => u.posted).ToList ();
			}
			return bonusContents;
		}
		#endregion

		#region Exercises
		public List<DailyExercise> dailyExercises(DailyFix fix)
		{
			List<DailyExercise> exercises = null;
			lock (dbLock)
			{
				exercises = _connection.Table<DailyExercise> ().Where(u => u.dailyfix_id == fix.id).OrderBy(u => u.order).ToList ();
			}
			return exercises;
		}

		public Exercise exercise(DailyExercise exercise)
		{
			Exercise fetchedExercise = null;
			lock (dbLock) {
				// Matches on the DailyExercise's own id. Single throws when no Exercise row has
				// it.
				fetchedExercise = _connection.Table<Exercise>().Single (u => u.id == exercise.id);
			}
			return fetchedExercise;
		}
			
		#endregion

		#region Comments
		public List<Comment> comments(int limit, DailyFix fix = null)
		{
			List<Comment> comments = null;
			lock (dbLock) {
				// With no fix, only "positive" comments are returned. With a fix, every comment on
				// it is returned.
				if (fix == null) {
					comments = _connection.Table<Comment> ()
						.Where (u => u.text_class == "positive")
						.OrderByDescending (u => u.posted).Take (limit).ToList ();
				} else {
					comments = _connection.Table<Comment> ().Where (u => u.daily_fix_id == fix.id).OrderByDescending (u => u.posted).Take (limit).ToList ();
				}
			}
			return comments;
		}
		#endregion

		public ServerTime serverTime {
			get
			{
				ServerTime serverTime = null;
				lock (dbLock)
				{
					// Null when the table is empty.
					if (_connection.Table<ServerTime> ().Count () > 0)
					{
						serverTime = _connection.Table<ServerTime> ().First ();
					}
				}
				return serverTime;
			}
		}

		#region User
		public User currentUser()
		{
			User user = null;
			lock (dbLock)
			{
				// save(User) clears the flag on every other user before setting it, so this
				// usually finds the user saved last.
				if (_connection.Table<User> ().Any(u => u.is_logged_in == true))
					user = _connection.Table<User> ().Where (u => u.is_logged_in == true).First ();
			}
			return user;
		}
		#endregion

		#region Progess Photos

		public List<ProgressPhoto> progressPhotos(User user)
		{
			List<ProgressPhoto> progressPhotos = null;
			lock (dbLock) {
				progressPhotos = _connection.Table<ProgressPhoto> ().Where (u => u.user_id == user.user_id).OrderByDescending(u => u.date).ToList ();
			}
			return progressPhotos;
		}

		public ProgressPhoto progressPhoto(int id)
		{
			ProgressPhoto progressPhoto = null;
			lock (dbLock) {
				// Single throws if the id is absent.
				progressPhoto = _connection.Table<ProgressPhoto> ().Single (u => u.id == id);
			}
			return progressPhoto;
		}
		#endregion

		#region actions

		#region other
		public void logOutAllUsers()
		{
			lock (dbLock)
			{
				IEnumerable allUsers = _connection.Table<User> ();
				// Every user is rewritten, even those already logged out.
				foreach (User user in allUsers)
				{
					user.is_logged_in = false;
					_connection.Update (user);
				}
			}
		}
		#endregion

		#region weeksWorkout

		public List<DailyFix> completedDailyFixes(User user)
		{
			List<DailyFix> fixes = null;
			lock (dbLock) {
				// The join rows give fix ids, and the matching fixes are returned newest date
				// first.
				List<UserCompletedDailyFixes> ids = _connection.Table<UserCompletedDailyFixes> ().Where(u => u.user_id == user.user_id).ToList();
				List<int> fixIds = ids.ConvertAll (u => u.daily_fix_id);
				fixes = _connection.Table<DailyFix>()
					.Where (u => fixIds.Contains (u.id)).OrderByDescending(u => u.date)
					.ToList ();
			}
			return fixes;
		}
		#endregion

		#region newContent

		/// <summary>
		/// Saves the specified response to the local database.
		/// </summary>
		/// <param name="response">Response.</param>
		public void save(ContentResponse response)
		{
			// The whole response is written under one hold of the lock.
			lock (dbLock) {
				_connection.InsertOrReplace (new ServerTime {
					id = ServerTimeId, 
					server_time = response.server_time
				});

				foreach (BlogPost item in response.blog_posts)
				{
					_connection.InsertOrReplace (item);
				}

				foreach (Purchase item in response.products)
				{
					_connection.InsertOrReplace (item);
				}

				foreach(BonusContent item in response.bonus_content)
				{
					_connection.InsertOrReplace (item);
				}

				// Only exercises is null-checked; a null blog_posts, products, bonus_content or
				// daily_fixes throws.
				if (response.exercises != null) {
					foreach (Exercise item in response.exercises)
					{
						_connection.InsertOrReplace (item);
					}
				}

				foreach (DailyFix item in response.daily_fixes)
				{
					_connection.InsertOrReplace (item);
					// DailyExercise has no key, so a fix's earlier rows go first or a new fetch repeats them.
					_connection.Table<DailyExercise> ().Delete (u => u.dailyfix_id == item.id);
					// If the response gave no list, the lazy getter queries after the delete and
					// finds none. dbLock is reentrant on the same thread.
					foreach (DailyExercise ex in item.exercises)
					{
						// Links each exercise to its fix, since the stored rows are found by
						// dailyfix_id.
						ex.dailyfix_id = item.id;
						_connection.InsertOrReplace (ex);
					}
				}
			}
		}

		public void save(CommentResponse response)
		{
			if (response == null || response.comments == null) {
				return;
			}
			foreach (Comment comment in response.comments)
			{
				// The lock is taken per comment, so other writers can interleave between comments.
				lock (dbLock)
				{
					_connection.InsertOrReplace(comment);
				}
			}
		}

		public void save(User user)
		{
			lock (dbLock) {
				// Logs out all users first so that only the saved user is marked logged in.
				IEnumerable allUsers = _connection.Table<User> ();
				foreach (User alluser in allUsers) {
					alluser.is_logged_in = false;
					_connection.Update (alluser);
				}
				user.is_logged_in = true;
				_connection.InsertOrReplace (user);

				foreach (string item in user.app_bonus_content)
				{
					// "12" becomes 12; non-numeric text throws FormatException.
					_connection.InsertOrReplace (new UserBonusContent{ 
						user_id = user.user_id, 
						bonus_conent_id = Convert.ToInt32(item) 
					});
				}

				foreach (Purchase item in user.purchased_products)
				{
					// Stores the product row as well as the join row, so products(User) can find
					// it.
					_connection.InsertOrReplace (item);
					_connection.InsertOrReplace (new UserPurchases {
						user_id = user.user_id,
						purchase_id = item.id
					});
				}
			}
		}

		public ProgressPhoto newProgressPhoto(User user)
		{
			lock (dbLock) {
				_connection.Insert(new ProgressPhoto{ user_id = user.user_id, date = DateTime.Now });
				// Returns the user's photo with the highest id, read back after the insert.
				List<ProgressPhoto> photos = _connection.Table<ProgressPhoto> ().Where (u => u.user_id == user.user_id).OrderByDescending (u => u.id).ToList ();
				return photos.First();
			}
		}

		public void addCompletedDailyFixToUser(User user, DailyFix fix)
		{
			if (user == null || fix == null) {
				return;
			}
			lock (dbLock) {
				// The Any check stops a second row for the same user and fix pair.
				if (!_connection.Table<UserCompletedDailyFixes> ().Any (u => u.user_id == user.user_id && u.daily_fix_id == fix.id)) {
					_connection.InsertOrReplace(new UserCompletedDailyFixes {
						user_id = user.user_id,
						daily_fix_id = fix.id
					});
				}
			}
		}

		public void update(Purchase purchase)
		{
			lock (dbLock) {
				// Update matches the row by primary key.
				_connection.Update (purchase);
			}
		}

		public void update(User user)
		{
			lock (dbLock) {
				_connection.Update (user);
			}
		}
		#endregion

		#endregion
	}
}
