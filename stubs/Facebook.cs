// Stand-in for the Facebook SDK (a sign-in service, not rebuilt): one account, set by the host,
// signs in with the permissions asked for; the Graph API answers that account's profile and takes
// photo posts while signed in.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using ZaltaZa;

namespace Facebook.Unity
{
	public interface IFacebook { }
	public interface IFacebookCallbackHandler { }
	public interface IAppInviteResult : IResult { }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
		public string TokenString { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	public static class FB
	{
		private static int m_postCount;

		/// <summary>The stand-in's one account; the host may set its fields.</summary>
		public static FacebookUserInfo account = new FacebookUserInfo {
			id = "10000000001", first_name = "Sam", last_name = "Taylor", name = "Sam Taylor",
			email = "sam.taylor@example.com", gender = "female", locale = "en_GB"
		};

		/// <summary>What the user does in the next sign-in dialog: null signs in, else "cancel" or an error message.</summary>
		public static string nextLoginAnswer;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			// Signs in at once from nextLoginAnswer, with no dialog; the SDK instead shows the
			// login dialog and calls back when the user answers it.
			logIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			logIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		private static void logIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string answer = nextLoginAnswer;
			nextLoginAnswer = null;
			Result result;
			if (answer == "cancel") {
				result = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
			} else if (answer != null) {
				result = new Result { Error = answer };
			} else {
				AccessToken current = AccessToken.CurrentAccessToken;
				IEnumerable<string> granted = (current != null ? current.Permissions : new string[0]).Union(permissions ?? new string[0]).ToList();
				AccessToken.CurrentAccessToken = new AccessToken {
					UserId = account.id, TokenString = Guid.NewGuid().ToString("N"), Permissions = granted
				};
				result = new Result {
					RawResult = JsonConvert.SerializeObject(new { user_id = account.id, access_token = AccessToken.CurrentAccessToken.TokenString, granted_permissions = granted }),
					AccessToken = AccessToken.CurrentAccessToken
				};
			}
			if (callback != null) callback(result);
		}

		/// <summary>
		/// Answers only GET "me" and POST "me/photos", always synchronously; the real Graph API
		/// serves any path and calls back later.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, WWWForm formData = null)
		{
			Result result;
			string path = query.Trim('/');
			if (!IsLoggedIn) {
				result = new Result { Error = "An active access token must be used to query information about the current user." };
			} else if (path == "me" && method == HttpMethod.GET) {
				result = new Result { RawResult = JsonConvert.SerializeObject(account) };
			} else if (path == "me/photos" && method == HttpMethod.POST && formData != null && formData.data.Length > 0) {
				if (!AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions")) {
					result = new Result { Error = "(#200) Requires publish_actions permission" };
				} else {
					m_postCount++;
					string id = account.id + "_" + m_postCount;
					result = new Result { RawResult = JsonConvert.SerializeObject(new { id = id, post_id = id }) };
				}
			} else {
				result = new Result { Error = "Unsupported request: " + method + " " + query };
			}
			if (callback != null) callback(result);
		}

		private class Result : ILoginResult, IGraphResult
		{
			public string Error { get; set; }
			public string RawResult { get; set; }
			public bool Cancelled { get; set; }
			public AccessToken AccessToken { get; set; }

			public IDictionary<string, object> ResultDictionary
			{
				get { return RawResult == null ? null : JsonConvert.DeserializeObject<Dictionary<string, object>>(RawResult); }
			}

			public IList<object> ResultList { get { return new List<object>(); } }
		}
	}
}
