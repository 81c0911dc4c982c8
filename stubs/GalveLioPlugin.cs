// Stand-in for the app's native Android plugin (a device and store billing, not rebuilt): the web
// view keeps its state and logs what it shows, files are handed to a viewer that only logs them,
// and the store's billing always answers unpaid.
using System.IO;
using UnityEngine;

namespace GalveLioPlugin
{
	public static class SharedManager
	{
		private static bool m_webViewInitialised;
		private static bool m_webViewVisible;
		private static string m_url;

		public static void InitWebview()
		{
			m_webViewInitialised = true;
		}

		public static void LoadURL(string url)
		{
			m_url = url;
		}

		public static void ShowWebView()
		{
			m_webViewVisible = m_webViewInitialised && m_url != null;
			Debug.Log("WebView " + (m_webViewVisible ? "showing " + m_url : "not initialised"));
		}

		public static bool IsWebViewVisible()
		{
			return m_webViewVisible;
		}

		public static void DestoryWebView()
		{
			Debug.Log("WebView closed " + m_url);
			m_webViewVisible = m_webViewInitialised = false;
			m_url = null;
		}

		public static bool OpenPDF(string path)
		{
			return open("PDF", path);
		}

		public static bool OpenPogram(string path)
		{
			return open("Program", path);
		}

		private static bool open(string kind, string path)
		{
			bool exists = File.Exists(path);
			Debug.Log(exists ? "Viewer opened " + kind + " " + path : "Viewer refused missing " + kind + " " + path);
			return exists;
		}

		public static void ShowToast(string message, bool longDuration)
		{
			Debug.Log("Toast: " + message);
		}

		/// <summary>
		/// There is no store here: the purchase is reported as failed, as the plugin's message to the
		/// listener object arrives on a later frame.
		/// </summary>
		public static void PurchaseProduct(string storeId)
		{
			Debug.Log("PurchaseProduct " + storeId + ": no store billing in the stand-in");
			UnityThreadHelper.Dispatcher.Dispatch(() => GalveLioPluginListener.Instance.gameObject.SendMessage("onPurchaseFailed", "Store billing unavailable: " + storeId));
		}
	}
}
