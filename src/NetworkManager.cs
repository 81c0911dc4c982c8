/*
 * Talks to the web API and keeps local content files in step with it, using two request styles.
 * Worker-thread methods post form values synchronously through WebClient, save the decoded
 * responses through a fresh database manager, and then download missing images, videos and
 * purchased files. Main-thread methods build a WWWForm and hand it to a coroutine that retries
 * failed requests and passes the decoded response to a callback. Purchased-file downloads share
 * one lock-guarded queue and run one at a time, with each completion starting the next. Download
 * events are raised on the main thread through the dispatcher.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Specialized;
using ZaltaZa;

/// <summary>
/// Also acts as the legacy certificate policy through CheckValidationResult, while Start installs
/// the callback-based Validator for HTTPS requests made by WebClient and HttpWebRequest.
/// </summary>
public class NetworkManager : Singleton<NetworkManager>, System.Net.ICertificatePolicy {

	/// <summary>
	/// Handler signatures for the public events below; the purchase ones carry the purchase id, and
	/// progress is the whole-number percentage WebClient reports.
	/// </summary>
	public delegate void PurchaseWillBeDownloaded(int purchaseId);
	public delegate void PurchaseDownloadBegun(int purchaseId);
	public delegate void PurchaseDownloadComplete(int purchaseId);
	public delegate void PurchaseDownloadProgress(int purchaseId, int progress);
	public delegate void ExerciseVideoDownloadComplete(Exercise exercise);
	public delegate void ImageDownloadComplete(BaseContent baseContent);

	/// <summary>
	/// Queue of purchases waiting to download; its first entry is the one in flight. Entries are
	/// unique by android_store_id. Worker threads and WebClient completion handlers all touch it,
	/// so every access goes through _Lock.
	/// </summary>
	List<Purchase> m_purchaseDownloadList = new List<Purchase>();
	readonly object _Lock = new object();
	int m_productCount;

	/// <summary>
	/// Handle to the single content-sync thread; fetchContent checks it so a second sync is not
	/// started while one runs.
	/// </summary>
	UnityThreading.ActionThread m_getContentThread;

	/// <summary>
	/// The web API's address; every request URL is built from it.
	/// </summary>
	public static string serverAddress = "https://www.fitness-app.example";

	/// <summary>
	/// OnPurchaseWillBeDownloaded is invoked directly, inside the queue lock, on the calling
	/// thread; the other purchase events are dispatched to the main thread.
	/// </summary>
	public PurchaseWillBeDownloaded OnPurchaseWillBeDownloaded;
	public PurchaseDownloadBegun OnPurchaseDownloadBegun;
	public PurchaseDownloadComplete OnPurchaseDownloadComplete;
	public PurchaseDownloadProgress OnPurchaseDownloadProgress;
	public ExerciseVideoDownloadComplete OnExerciseVideoDownloadComplete;
	public ImageDownloadComplete OnImageDownloadComplete;

	void Start() {
		// Replaces the process-wide validation callback, so every HTTPS request made through the
		// System.Net classes here is judged by Validator.
		ServicePointManager.ServerCertificateValidationCallback = Validator;
	}

	void OnDestroy () {
		Debug.Log(this.GetType().ToString() + " destroy");
		// Aborts a content sync that is still running so it does not keep working after this
		// object is gone.
		if (m_getContentThread != null && m_getContentThread.IsAlive) {
			m_getContentThread.Abort();
			m_getContentThread.Dispose();
		}
	}

	/// <summary>
	/// Same teardown as OnDestroy, exposed so callers can stop a running sync.
	/// </summary>
	public void cancelExistingContentThread () {
		if (m_getContentThread != null && m_getContentThread.IsAlive) {
			m_getContentThread.Abort();
			m_getContentThread.Dispose();
		}
	}

	#region background threads
	/// <summary>
	/// Returns at once while an earlier sync thread is alive, so this method runs at most one sync
	/// at a time.
	/// </summary>
	public void fetchContent () {
		if (m_getContentThread != null && m_getContentThread.IsAlive) {
			return;
		}

		m_getContentThread = UnityThreadHelper.CreateThread(()=> {
			// The last recorded server time becomes since_date_time, so only newer content is
			// requested; with none recorded, the fixed fallback timestamp is sent instead.
			var time = DatabaseManager.SharedManager.serverTime;
			var timeString = time == null ? "1979-11-11 13:00:00" : time.serverTimeString();
			getContent(timeString);
		});
	}

	/// <summary>
	/// No handle is kept, so repeated calls run in parallel threads.
	/// </summary>
	public void fetchDailyFixComments (DailyFix fix) {
		UnityThreadHelper.CreateThread(() => getDailyFixComments(fix));
	}

	public void fetchPositiveDailyFixComments (DailyFix fix) {
		UnityThreadHelper.CreateThread(() => DatabaseManager.NewDatabaseManager().save(getPositiveComments(fix)));
	}

	/// <summary>
	/// The details update is dispatched only after the synchronous download returns, so the UI
	/// reads a file that is already written.
	/// </summary>
	public void downloadProfileImage (User user) {
		UnityThreadHelper.CreateThread(()=> {
			downloadUserProfileImage(user);
			UnityThreadHelper.Dispatcher.Dispatch(()=> {
				NavigationController.Instance.setUserDetails(user);
			});
		});
	}

	/// <summary>
	/// Uploads only when a local profile texture exists; the server's response is not used.
	/// </summary>
	public void saveProfileTexture (User user) {
		if(user.profileTextureExists) {
			UnityThreadHelper.CreateThread(()=> {
				updateProfilePhoto(user);
			});
		}
	}

	/// <summary>
	/// incrementUserTokens always asks for 3 tokens.
	/// </summary>
	public void incrementTokens (User user) {
		UnityThreadHelper.CreateThread(()=> {
			incrementUserTokens(user);
		});
	}

	public void purchaseInAppProduct (User user, string purchaseStoreId, string payload, string signature) {
		UnityThreadHelper.CreateThread(()=> {
			purchaseProductForUser(user, purchaseStoreId, payload, signature);
		});
	}

	/// <summary>
	/// Runs on the caller's thread; only the file transfer itself is asynchronous, through
	/// downloadProductFile.
	/// </summary>
	public void downloadPurchase (Purchase purchase) {
		Debug.Log("downloadPurchase " + purchase.android_store_id);
		downloadProdcts(new List<Purchase>() {purchase});
	}

	public void downloadUserPurchases (User user) {
		Debug.Log("downloadUserPurchase " + user.email);
		downloadProdcts(user.purchased_products);
	}

	/// <summary>
	/// Comments are cast to BaseContent so the shared image routine can handle them; completeAction
	/// runs on the main thread after every image has been handled.
	/// </summary>
	public void downloadCommentImages (List<Comment> contents,  Action completeAction = null) {
		UnityThreadHelper.CreateThread(()=> {
			var comments = contents.Cast<BaseContent>().ToList();
			downloadContentImages(comments, completeAction);
		});
	}
	#endregion

	#region thread action methods
	/// <summary>
	/// The order is fixed: save the new content and today's positive comments first, so the lists
	/// read afterwards reflect them. Then delete local images and videos that are no longer listed,
	/// and then download whatever listed files are missing.
	/// </summary>
	void getContent (string date) {
		// A new manager is created for this worker thread to save into, while the lists are read
		// back through SharedManager.
		var databaseManager = DatabaseManager.NewDatabaseManager();
		var contentResponse = getContentJson(date);
		databaseManager.save(contentResponse);

		var fix = databaseManager.todaysDailyFix();
		if(fix != null) {
			var commentResponse = getPositiveComments(fix);
			databaseManager.save(commentResponse);
		}

		// These four queries form the set of content whose images are kept; deleteOldContentImages
		// removes any other file in their image directory.
		var content = DatabaseManager.SharedManager.comments(6,null).Cast<BaseContent>().ToList();
		content.AddRange(DatabaseManager.SharedManager.blogPosts(30).Cast<BaseContent>().ToList());
		content.AddRange(DatabaseManager.SharedManager.products().Cast<BaseContent>().ToList());
		content.AddRange(DatabaseManager.SharedManager.bonusContents().Cast<BaseContent>().ToList());

		deleteOldContentImages(content);
		deleteOldVideos(fix);

		downloadContentImages(content);
		downloadDailyFixVideos(fix);
	}

	/// <summary>
	/// Saves every comment for the fix, then downloads images for the comments read back for that
	/// fix.
	/// </summary>
	void getDailyFixComments (DailyFix fix) {
		var databaseManager = DatabaseManager.NewDatabaseManager();
		var response = getComments(fix);
		databaseManager.save(response);
		var content = DatabaseManager.SharedManager.comments(40,fix).Cast<BaseContent>().ToList();
		downloadContentImages(content);
	}

	void incrementUserTokens (User user) {
		var response = incrementTokens(user, 3);
		var databaseManager = DatabaseManager.NewDatabaseManager();
		databaseManager.save(response.user);
	}

	/// <summary>
	/// Sends the store payload and signature; the user record in the response is saved locally.
	/// </summary>
	void purchaseProductForUser (User user, string purchaseStoreId, string payload, string signature) {
		var response = requestPurchaseInAppProduct(user, purchaseStoreId, payload, signature);
		var databaseManager = DatabaseManager.NewDatabaseManager();
		databaseManager.save(response.user);
	}

	/// <summary>
	/// Queues each product that is not already queued (matched by android_store_id) and has no
	/// local file, and announces it. A download chain is started only when the queue was empty
	/// beforehand. Example: A is downloading and the call passes [A, B]; A is skipped as a
	/// duplicate, B is appended, initialCount is 1, so nothing new starts, and A's completion later
	/// starts B.
	/// </summary>
	void downloadProdcts (List<Purchase> products) {
		int initialCount = 0;
		lock (_Lock) {
			initialCount = m_purchaseDownloadList.Count;
			Debug.Log(this.GetType().ToString() + " inititalCount: " + initialCount);
			foreach (Purchase p in products) {
				if(!m_purchaseDownloadList.Any(u => u.android_store_id == p.android_store_id) && !p.fileExists) {
					m_purchaseDownloadList.Add(p);
					if(OnPurchaseWillBeDownloaded != null) {
						OnPurchaseWillBeDownloaded(p.id);
					}
				}
			}
			Debug.Log(this.GetType().ToString() + " m_purchaseDownloadList.Count: " + m_purchaseDownloadList.Count);
		}
		// Called outside the lock, so downloadProductFile never runs while holding _Lock.
		if(initialCount <= 0) {
			downloadNextProduct();
		}
	}

	/// <summary>
	/// Peeks rather than removes: the entry stays queued while it downloads, so duplicates are
	/// still rejected and new calls see a non-zero count. Removal happens on completion.
	/// </summary>
	void downloadNextProduct () {
		Purchase nextDownload = null;
		lock (_Lock) {
			if(m_purchaseDownloadList.Count > 0) {
				nextDownload = m_purchaseDownloadList.First();
			}
		}
		if(nextDownload != null) {
			downloadProductFile(nextDownload);
		}
	}

	/// <summary>
	/// Removes every entry with the same store id.
	/// </summary>
	void removeProductFromList (Purchase p) {
		lock (_Lock) {
			m_purchaseDownloadList.RemoveAll(u => u.android_store_id == p.android_store_id);
			// The count is read when the dispatched log runs on the main thread, not at the moment
			// of removal.
			UnityThreadHelper.Dispatcher.Dispatch(()=> {
				Debug.Log(this.GetType().ToString() + " removeProductFromList:  " + p.android_store_id + " count : " + m_purchaseDownloadList.Count);
			});
		}
	}

	/// <summary>
	/// Multipart upload of the file at profileTexturePath under the field "image", alongside the
	/// email and image_identifier "0".
	/// </summary>
	CreateUserResponse updateProfilePhoto (User user) {
		var parms = new NameValueCollection();
		parms.Add("email", user.email);
		parms.Add("image_identifier", "0");
		return this.postFile<CreateUserResponse>(serverAddress + "/api/v1/update_user_profile_image", "image", user.profileTexturePath, parms);
	}

	/// <summary>
	/// These request builders all block on a synchronous POST and must run on a worker thread.
	/// </summary>
	ContentResponse getContentJson (string date) {
		var parms = new NameValueCollection();
		parms.Add("since_date_time", date);
		return this.fetchJson<ContentResponse>(serverAddress + "/api/v1/get_content", parms);
	}

	UserResponse requestPurchaseInAppProduct (User user, string purchaseStoreId, string payload, string signature) {
		var parms = new NameValueCollection();
		parms.Add("email", user.email);
		parms.Add("store_product_id", purchaseStoreId);
		parms.Add("purchase_data", payload);
		parms.Add("data_signature", signature);
		return this.fetchJson<UserResponse>(serverAddress + "/api/v1/purchase_in_app_product_android", parms);
	}

	CommentResponse getPositiveComments (DailyFix fix) {
		var parms = new NameValueCollection();
		parms.Add("daily_fix_id", fix.id.ToString());
		return this.fetchJson<CommentResponse>(serverAddress + "/api/v1/get_positive_daily_fix_comments", parms);
	}

	CommentResponse getComments (DailyFix fix) {
		var parms = new NameValueCollection();
		parms.Add("daily_fix_id", fix.id.ToString());
		return this.fetchJson<CommentResponse>(serverAddress + "/api/v1/get_daily_fix_comments", parms);
	}

	IncrementUserTokensResponse incrementTokens  (User user, int tokensToAdd) {
		var parms = new NameValueCollection();
		parms.Add("email", user.email);
		parms.Add("tokens", tokensToAdd.ToString());
		return this.fetchJson<IncrementUserTokensResponse>(serverAddress + "/api/v1/increment_user_tokens", parms);
	}

	/// <summary>
	/// A purchase whose file already exists is dropped from the queue and the chain moves straight
	/// on. Otherwise the download runs asynchronously to filePath. The completion handler removes
	/// the entry, notifies listeners and starts the next download. WebClient raises that handler on
	/// failure or cancellation as well, so the chain continues either way.
	/// </summary>
	void downloadProductFile (Purchase purchase) {
		var guid = Guid.NewGuid().ToString();
		log(this.GetType().ToString () + " - downloadProductFile " + purchase.product_url + " file aleady exists " + purchase.fileExists);
		if (purchase == null || purchase.fileExists) {
			removeProductFromList(purchase);
			downloadNextProduct();
			return;
		}
		string url = purchase.product_url;
		// The id is copied into a local so dispatched lambdas capture a plain int.
		int purchaseId = purchase.id;
		if (OnPurchaseDownloadBegun != null) UnityThreadHelper.Dispatcher.Dispatch(()=> OnPurchaseDownloadBegun(purchaseId));

		using(WebClient client = new WebClient()) {
			// Only strictly rising percentages are reported; for example, reports of 0, 5, 5, 7
			// send just 5 and 7.
			int previousPercent = 0;
			client.DownloadProgressChanged += (s,e) => {
				int percent = e.ProgressPercentage;
				if (OnPurchaseDownloadProgress != null && percent > previousPercent) {
					previousPercent = percent;
					UnityThreadHelper.Dispatcher.Dispatch(()=>OnPurchaseDownloadProgress(purchaseId, percent));
				}
			};
			client.DownloadFileCompleted += (s,e) => {
				removeProductFromList(purchase);
				if(OnPurchaseDownloadComplete != null) {
					Debug.Log(purchase.title + " download complete : " + guid);
					UnityThreadHelper.Dispatcher.Dispatch(()=>OnPurchaseDownloadComplete(purchaseId));
				}
				downloadNextProduct();
			};
			// Returns immediately; the completed handler above drives the queue forward.
			client.DownloadFileAsync(new Uri(url), purchase.filePath);
		}
	}

	/// <summary>
	/// Synchronous download that writes the image to profileTexturePath.
	/// </summary>
	void downloadUserProfileImage (User user) {
		log ("Download Profile " + user.profile_image);
		var url = user.profile_image;
		using(WebClient client = new WebClient()) {
			client.DownloadFile(url, user.profileTexturePath);
		}
	}

	/// <summary>
	/// One client is reused for sequential synchronous downloads. An exercise is skipped when its
	/// video exists locally or its URL is null or five characters or fewer. A completion event is
	/// dispatched per downloaded video.
	/// </summary>
	void downloadDailyFixVideos (DailyFix fix, Action completeAction = null) {
		if(fix == null) {
			return;
		}
		using(WebClient client = new WebClient()) {
			foreach (DailyExercise de in fix.exercises) {
				var exercise = de.exercise;
				if (!exercise.videoExists && exercise.video_url != null && exercise.video_url.Length > 5) {
					client.DownloadFile(exercise.video_url, exercise.videoPath);
					log ("Vidoe Downloaded: " + exercise.video_url);
					if(OnExerciseVideoDownloadComplete != null) {
						UnityThreadHelper.Dispatcher.Dispatch(()=>OnExerciseVideoDownloadComplete(exercise));
					}
				}
			}
		}
		// Dispatched only after the loop, so it signals that every video has been handled.
		if(completeAction != null) UnityThreadHelper.Dispatcher.Dispatch(()=>completeAction());
	}

	/// <summary>
	/// A URL of five characters or fewer is treated as absent. Each missing image is fetched
	/// synchronously with its own client, and listeners are told about each image as it lands.
	/// </summary>
	void downloadContentImages (List<BaseContent> contents, Action completeAction = null) {
		foreach (BaseContent content in contents) {
			if (!content.textureExists && content.image != null && content.image.Length > 5) {
				using(WebClient client = new WebClient()) {
					client.DownloadFile(content.image, content.texturePath);
				}
				if(OnImageDownloadComplete != null) {
					UnityThreadHelper.Dispatcher.Dispatch(()=>OnImageDownloadComplete(content));
				}
			}
		}
		if(completeAction != null) UnityThreadHelper.Dispatcher.Dispatch(()=>completeAction());
	}

	/// <summary>
	/// Takes the directory from the first exercise's video path and deletes every file there that
	/// is not some exercise's videoPath. Example: the directory holds a, b and c, and the exercises
	/// point at a and b; c is deleted. Videos kept elsewhere are not protected.
	/// </summary>
	void deleteOldVideos (DailyFix fix) {
		if(fix != null && fix.exercises.Count > 0) {
			string videoDirectoryPath = Directory.GetParent(fix.exercises.First().exercise.videoPath).FullName;
			DirectoryInfo info = new DirectoryInfo(videoDirectoryPath);
			List<FileInfo> localFiles = info.GetFiles().ToList();
			foreach (DailyExercise de in fix.exercises) {
				// Matching is an exact string comparison with FullName, so videoPath must be in
				// the same full form or the file counts as old.
				localFiles.RemoveAll(u => u.FullName == de.exercise.videoPath);
			}
			foreach(FileInfo file in localFiles) {
				file.Delete();
			}
		}
	}

	/// <summary>
	/// Same pruning for images, using the first item's texturePath directory; an empty list deletes
	/// nothing.
	/// </summary>
	void deleteOldContentImages (List<BaseContent> content) {
		if(content.Count > 0) {
			string imageDirectoryPath = Directory.GetParent(content.First().texturePath).FullName;
			DirectoryInfo info = new DirectoryInfo(imageDirectoryPath);
			List<FileInfo> localFiles = info.GetFiles().ToList();
			foreach (BaseContent con in content) {
				localFiles.RemoveAll(u => u.FullName == con.texturePath);
			}
			foreach(FileInfo file in localFiles) {
				file.Delete();
			}
		}
	}
	#endregion

	/// <summary>
	/// Always sends the part as image/jpeg, whatever the file holds.
	/// </summary>
	private T postFile<T> (string url, string name, string path, NameValueCollection parms = null) {
		if (parms == null) {
			parms = new NameValueCollection();
		}
		// The caller's collection is modified in place to carry the key.
		parms.Add("api_key", "API_KEY_PLACEHOLDER");
		var responseString = httpUploadFile(url, path, name, "image/jpeg", parms);
		log("post image response: " + responseString);
		return ResourceHelper.DecodeObject<T>(responseString);
	}

	/// <summary>
	/// Posts form-encoded values and blocks until the reply arrives; a failed request throws out of
	/// the calling thread. The reply bytes are read as UTF-8 JSON and decoded into T.
	/// </summary>
	private T fetchJson<T> (string url, NameValueCollection parms = null) {
		if (parms == null) {
			parms = new NameValueCollection();
		}
		parms.Add("api_key", "API_KEY_PLACEHOLDER");
		var client = new WebClient();
		var response = client.UploadValues(url, "POST", parms);
		string responseString = Encoding.UTF8.GetString(response);
		log("response: " + responseString);
		return ResourceHelper.DecodeObject<T>(responseString);
	}

	/// <summary>
	/// Routed through the dispatcher so lines logged on worker threads are written from the main
	/// thread.
	/// </summary>
	private void log (string s) {
		UnityThreadHelper.Dispatcher.Dispatch(()=>Debug.Log(this.GetType().ToString () + " - " + s));
	}

	#region user requests
	/// <summary>
	/// A name is omitted when it is empty or is literally "forename" or "surname".
	/// </summary>
	public void createUser(Action<CreateUserResponse> NotifyResponse, string email, string password, string forename = "", string surname = ""){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", email);
		fields.AddField("password", password);
		if(!string.IsNullOrEmpty(forename) && !forename.Equals("forename")) {
			fields.AddField("first_name", forename);
		}
		if(!string.IsNullOrEmpty(surname) && !surname.Equals("surname")) {
			fields.AddField("last_name", surname);
		}
		Debug.Log(email + "  " + forename + " " + surname);
		var www = new WWW(serverAddress + "/api/v1/create_user_record", fields);
		sendRequest<CreateUserResponse>(NotifyResponse, www, fields);
	}

	/// <summary>
	/// Every field is sent as given, with no filtering of empty values.
	/// </summary>
	public void createUser(Action<CreateUserResponse> NotifyResponse, string email, string forename, string surname, string gender, string facebookID){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", email);
		fields.AddField("gender", gender);
		fields.AddField("facebook_id", facebookID);
		fields.AddField("first_name", forename);
		fields.AddField("last_name", surname);
		var www = new WWW(serverAddress + "/api/v1/create_user_record", fields);
		sendRequest<CreateUserResponse>(NotifyResponse, www, fields);
	}

	/// <summary>
	/// Same endpoint and fields as the overload above, taken from the profile object.
	/// </summary>
	public void createFacebookUser(Action<CreateUserResponse> NotifyResponse, FacebookUserInfo fb){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", fb.email);
		fields.AddField("gender", fb.gender);
		fields.AddField("facebook_id", fb.id);
		fields.AddField("first_name", fb.first_name);
		fields.AddField("last_name", fb.last_name);
		var www = new WWW(serverAddress + "/api/v1/create_user_record", fields);
		sendRequest<CreateUserResponse>(NotifyResponse, www, fields);
	}

	public void authenticate(Action<AuthenticateUserResponse> NotifyResponses, string email, string password){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", email);
		fields.AddField("password", password);
		var www = new WWW(serverAddress + "/api/v1/authenticate_user", fields);
		sendRequest<AuthenticateUserResponse>(NotifyResponses, www, fields);
	}

	public void forgotPassword(Action<ForgotPasswordResponse> NotifyResponses, string email) {
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", email);
		var www = new WWW(serverAddress + "/api/v1/forgot_password", fields);
		sendRequest<ForgotPasswordResponse>(NotifyResponses, www, fields);
	}
	#endregion

	public void addDailyFixComment (Action<CommentResponse> NotifyResponses, User user, DailyFix dailyfix, string comment) {
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("user_id", user.user_id);
		fields.AddField("daily_fix_id", dailyfix.id.ToString());
		fields.AddField("comment", comment);
		var www = new WWW(serverAddress + "/api/v1/add_daily_fix_comment", fields);
		sendRequest<CommentResponse>(NotifyResponses, www, fields);
	}

	/// <summary>
	/// Coroutine counterpart of the worker-thread getContent; the response goes to the callback and
	/// is not saved here.
	/// </summary>
	public void getContent(Action<ContentResponse> NotifyResponses, string date){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("since_date_time", date);
		var www = new WWW(serverAddress + "/api/v1/get_content", fields);
		sendRequest<ContentResponse>(NotifyResponses, www, fields);
	}

	public void getUserRecord(Action<GetUserRecordsResponse> NotifyResponses, string email){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", email);
		var www = new WWW(serverAddress + "/api/v1/get_user_record", fields);
		sendRequest<GetUserRecordsResponse>(NotifyResponses, www, fields);
	}

	/// <summary>
	/// Sends only the api_key field.
	/// </summary>
	public void getPositiveComments(Action<CommentResponse> NotifyResponses){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		var www = new WWW(serverAddress + "/api/v1/get_positive_daily_fix_comments", fields);
		sendRequest<CommentResponse>(NotifyResponses, www, fields);
	}

	public void getDailyFixComments(Action<CommentResponse> NotifyResponses, DailyFix fix){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("daily_fix_id", fix.id.ToString());
		var www = new WWW(serverAddress + "/api/v1/get_daily_fix_comments", fields);
		sendRequest<CommentResponse>(NotifyResponses, www, fields);
	}

	public void purchaseContent(Action<PurchaseBonusContentResponse> NotifyResponses, User user, BonusContent bonusContent){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", user.email);
		fields.AddField("content_id", bonusContent.id);
		var www = new WWW(serverAddress + "/api/v1/purchase_bonus_content", fields);
		sendRequest<PurchaseBonusContentResponse>(NotifyResponses, www, fields);
	}

	public void incrementTokens(Action<IncrementUserTokensResponse> NotifyResponses, string email, int tokensToAdd){
		var url = serverAddress + "/api/v1/increment_user_tokens";
		var form = new WWWForm();
		form.AddField("api_key", "API_KEY_PLACEHOLDER");
		form.AddField("email", email);
		// The token count is added as an integer field.
		form.AddField("tokens", tokensToAdd);
		var www = new WWW(url, form);
		sendRequest<IncrementUserTokensResponse>(NotifyResponses, www, form);
	}

	public void uploadProfileImage(Action<CreateUserResponse> NotifyResponses, string email, byte[] imageData){
		var fields = new WWWForm();
		fields.AddField("api_key", "API_KEY_PLACEHOLDER");
		fields.AddField("email", email);
		fields.AddField("image_identifier", "0");
		// The raw image bytes go in as a binary field named "image".
		fields.AddBinaryData("image", imageData);
		var www = new WWW(serverAddress + "/api/v1/update_user_profile_image", fields);
		sendRequest<CreateUserResponse>(NotifyResponses, www, fields);
	}

	#region request processors
		public void sendRequest<T>(Action<T> NotifyResponse, WWW url, WWWForm form) {
			StartCoroutine(processRequest<T>(NotifyResponse, url, 0, form));
		}

		/// <summary>
		/// Waits for the request to finish. On error it retries with a fresh WWW for the same URL
		/// and form. Count 0 is the first try and retries stop once a failure has count 5, so at
		/// most six attempts are made; after that the callback is not invoked. On success the text
		/// is decoded and passed to the callback.
		/// </summary>
		IEnumerator processRequest <T>(Action<T> NotifyResponse, WWW url, int count, WWWForm form) {
			Debug.Log ("NetworkManager.processRequest: " + url.url);
			// Yielding a WWW suspends the coroutine until the request completes.
			yield return url;
			Debug.Log ("response: " + url.text);
			if(!string.IsNullOrEmpty(url.error)) {
				print(url.url + " - error - " + url.error);
				if (count < 5) {
					StartCoroutine(processRequest(NotifyResponse, new WWW(url.url, form), count + 1, form));
				}
			} else {
				T response = ResourceHelper.DecodeObject<T>(url.text);
				NotifyResponse(response);
			}
		}

		/// <summary>
		/// Builds a multipart/form-data body by hand: a boundary line before each text field, then
		/// the file part's header, the file streamed in 4096-byte chunks, and a closing boundary
		/// ending in "--". The response body is returned as a string, or an empty string if reading
		/// the response fails.
		/// </summary>
		string httpUploadFile (string url, string file, string paramName, string contentType, NameValueCollection nvc) {
			string responseString = String.Empty;
			// The boundary is made unique per call from the current tick count in hex.
			string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
			// The leading CRLF ends the previous part, so the very first boundary is preceded by
			// an empty preamble line.
			byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

			HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
			wr.ContentType = "multipart/form-data; boundary=" + boundary;
			wr.Method = "POST";
			wr.KeepAlive = true;
			wr.Credentials = System.Net.CredentialCache.DefaultCredentials;

			Stream rs = wr.GetRequestStream();

			string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
			foreach (string key in nvc.Keys) {
				rs.Write(boundaryBytes, 0, boundaryBytes.Length);
				string formitem = string.Format(formdataTemplate, key, nvc[key]);
				byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
				rs.Write(formitembytes, 0, formitembytes.Length);
			}
			rs.Write(boundaryBytes, 0, boundaryBytes.Length);

			string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
			// The filename sent is the path exactly as passed in.
			string header = string.Format(headerTemplate, paramName, file, contentType);
			byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
			rs.Write(headerbytes, 0, headerbytes.Length);

			FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
			byte[] buffer = new byte[4096];
			int bytesRead = 0;
			while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0){
				rs.Write(buffer, 0, bytesRead);
			}
			fileStream.Close();

			byte[] trailer = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
			rs.Write(trailer, 0, trailer.Length);
			rs.Close();

			WebResponse wresp = null;
			try  {
				wresp = wr.GetResponse();
				Stream stream = wresp.GetResponseStream();
				StreamReader reader = new StreamReader(stream);
				responseString = reader.ReadToEnd();
			} catch (Exception) {
				if(wresp != null) {
					wresp.Close();
					wresp = null;
				}
			} finally {
				wr = null;
			}
			return responseString;
		}
	#endregion

	/// <summary>
	/// Legacy policy check: accepts the certificate only when the reported error code is 0.
	/// </summary>
	public bool CheckValidationResult(ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate certificate, WebRequest request, int error) {
		return error == 0;
	}

	/// <summary>
	/// Accepts a server certificate only when no SSL policy errors are reported.
	/// </summary>
	public static bool Validator(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
		return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
	}

	/// <summary>
	/// Hands the embedded PEM certificate, as ASCII bytes, to a static Java "trust" method through
	/// the Android bridge, so it works only on Android.
	/// </summary>
	private void trustSSL () {
		string certEncoded = "-----BEGIN CERTIFICATE-----\n" +
			"MIIGAzCCBOugAwIBAgIRALdY32dhSu4BaEudHI5YQeIwDQYJKoZIhvcNAQELBQAw\n" +
			"gZAxCzAJBgNVBAYTAkdCMRswGQYDVQQIExJHcmVhdGVyIE1hbmNoZXN0ZXIxEDAO\n" +
			"BgNVBAcTB1NhbGZvcmQxGjAYBgNVBAoTEUNPTU9ETyBDQSBMaW1pdGVkMTYwNAYD\n" +
			"VQQDEy1DT01PRE8gUlNBIERvbWFpbiBWYWxpZGF0aW9uIFNlY3VyZSBTZXJ2ZXIg\n" +
			"Q0EwHhcNMTUxMDI2MDAwMDAwWhcNMTYxMDI1MjM1OTU5WjBiMSEwHwYDVQQLExhE\n" +
			"b21haW4gQ29udHJvbCBWYWxpZGF0ZWQxITAfBgNVBAsTGFBvc2l0aXZlU1NMIE11\n" +
			"bHRpLURvbWFpbjEaMBgGA1UEAxMRd3d3LmVtaWx5c2t5ZS5jb20wggEiMA0GCSqG\n" +
			"SIb3DQEBAQUAA4IBDwAwggEKAoIBAQC0rZIIj5/CbEKjIdE+Z+sa9pt/zcG4aJ4W\n" +
			"8T9oJtDvZ0j6COjNp7zF1CH2FosnM5gp5pHxxsXCyopnKj1Cbwj35OAy+y690IId\n" +
			"njaLQuM4U7fBumIx44qRRW04Nu5tJ3k/xPC/Ax32QhWsH6TH1yDV8CJP0Y/iw2f1\n" +
			"cfgk0W7CB8AODQA5waUWGQKnCbtrLNpvFE7LFeDsWEPnUuWIgmHONPf0idgVcS94\n" +
			"d0zBwzxENas9J1eNOKtLWwYjejclVQ8WQew3gjKgDsyyhebTjm2SUoXfCzUrQwvn\n" +
			"xaUXYl4IXOXdbjH2wzMCDzgZ2YowyNQAxOMBi3IpGUeAXVC3I1KDAgMBAAGjggKD\n" +
			"MIICfzAfBgNVHSMEGDAWgBSQr2o6lFoL2JDqElZz30O0Oija5zAdBgNVHQ4EFgQU\n" +
			"skU2trvpQnuJRRxlNVFZwd4NHE0wDgYDVR0PAQH/BAQDAgWgMAwGA1UdEwEB/wQC\n" +
			"MAAwHQYDVR0lBBYwFAYIKwYBBQUHAwEGCCsGAQUFBwMCME8GA1UdIARIMEYwOgYL\n" +
			"KwYBBAGyMQECAgcwKzApBggrBgEFBQcCARYdaHR0cHM6Ly9zZWN1cmUuY29tb2Rv\n" +
			"LmNvbS9DUFMwCAYGZ4EMAQIBMFQGA1UdHwRNMEswSaBHoEWGQ2h0dHA6Ly9jcmwu\n" +
			"Y29tb2RvY2EuY29tL0NPTU9ET1JTQURvbWFpblZhbGlkYXRpb25TZWN1cmVTZXJ2\n" +
			"ZXJDQS5jcmwwgYUGCCsGAQUFBwEBBHkwdzBPBggrBgEFBQcwAoZDaHR0cDovL2Ny\n" +
			"dC5jb21vZG9jYS5jb20vQ09NT0RPUlNBRG9tYWluVmFsaWRhdGlvblNlY3VyZVNl\n" +
			"cnZlckNBLmNydDAkBggrBgEFBQcwAYYYaHR0cDovL29jc3AuY29tb2RvY2EuY29t\n" +
			"MIHQBgNVHREEgcgwgcWCEXd3dy5lbWlseXNreWUuY29tghFkZXYuZW1pbHlza3ll\n" +
			"LmNvbYINZW1pbHlza3llLmNvbYIQZW1pbHlza3llZml0LmNvbYIVc3RvcmFnZS5l\n" +
			"bWlseXNreWUuY29tghhzdG9yYWdlLmVtaWx5c2t5ZWZpdC5jb22CGHdlYi1zdGF0\n" +
			"aWMuZW1pbHlza3llLmNvbYIbd2ViLXN0YXRpYy5lbWlseXNreWVmaXQuY29tghR3\n" +
			"d3cuZW1pbHlza3llZml0LmNvbTANBgkqhkiG9w0BAQsFAAOCAQEAOT54oFwKddQ1\n" +
			"WtHROiQpVKiff1r6o0BqklzMWx2ZoP8LMPC7WNEE+4BbBr3lXyXevOHw4qy64/Ay\n" +
			"SCkuBa+Tvb0pqKnZ9Cvm1qogZHKOCUaEBDQmd4n8kELKbL3aaKWtVV/Yy51a3xqQ\n" +
			"XqgQfkZs0RA0hYB3Ag99hUKB4FrY9DXzIeoul7Vj+GbU12/NvsaBgqHjRsWEb8IZ\n" +
			"2s3nGU/400gwh1w61t/ImcJpoLR6asYva5ACvr3axswZjZn+UDbKEh8iZSwXg9rV\n" +
			"SzUHjtx70GzCn7SMLZR0v5c4j0J11/l1gA0Lp3Oyb84xQt/t4eE2dlKHQ9ep946N\n" +
			"nnutsuka+Q==\n" +
			"-----END CERTIFICATE-----";

		AndroidJavaClass jc = new AndroidJavaClass("com.intelligent.galvelio.JavaSSLHelper");
		byte[] encodedCertificate = Encoding.ASCII.GetBytes(certEncoded);
		jc.CallStatic("trust", new object[] { encodedCertificate });
	}
	
}
