// Stand-in for the Unity engine (a host that is not rebuilt): WWW requests, made for real on a
// background thread, and the forms they send.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
		readonly List<string> fileNames = new List<string>();
		readonly string boundary = "----WWWForm" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			files.Add(new KeyValuePair<string, byte[]>(fieldName, contents));
			fileNames.Add(fileName ?? fieldName + ".dat");
		}

		/// <summary>A form POST: url-encoded, or multipart once binary data was added.</summary>
		public string contentType
		{
			get { return files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + boundary; }
		}

		public byte[] data
		{
			get
			{
				if (files.Count == 0)
				{
					List<string> pairs = new List<string>();
					foreach (var f in fields) pairs.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value));
					return Encoding.UTF8.GetBytes(string.Join("&", pairs.ToArray()));
				}
				MemoryStream body = new MemoryStream();
				Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
				foreach (var f in fields)
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
				for (int i = 0; i < files.Count; i++)
				{
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + files[i].Key + "\"; filename=\"" + fileNames[i] + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
					body.Write(files[i].Value, 0, files[i].Value.Length);
					write("\r\n");
				}
				write("--" + boundary + "--\r\n");
				return body.ToArray();
			}
		}
	}

	/// <summary>
	/// A request that runs on its own thread: GET without a form, POST with one, or a file read for
	/// file:// URLs. error is set on a failed connection or an HTTP error.
	/// </summary>
	public class WWW : IDisposable
	{
		volatile bool m_done;
		byte[] m_bytes = new byte[0];

		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return m_done; } }
		public byte[] bytes { get { return m_bytes; } }
		public string text { get { return m_done ? Encoding.UTF8.GetString(m_bytes) : string.Empty; } }

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Thread thread = new Thread(() => fetch(form));
			thread.IsBackground = true;
			thread.Start();
		}

		void fetch(WWWForm form)
		{
			try
			{
				if (url.StartsWith("file://")) m_bytes = File.ReadAllBytes(new Uri(url).LocalPath);
				else
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
					if (form != null)
					{
						byte[] body = form.data;
						request.Method = "POST";
						request.ContentType = form.contentType;
						request.ContentLength = body.Length;
						using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
					}
					using (WebResponse response = request.GetResponse()) m_bytes = read(response);
				}
			}
			catch (WebException e)
			{
				if (e.Response != null) using (e.Response) m_bytes = read(e.Response);
				error = e.Message;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			m_done = true;
		}

		static byte[] read(WebResponse response)
		{
			MemoryStream copy = new MemoryStream();
			using (Stream s = response.GetResponseStream()) s.CopyTo(copy);
			return copy.ToArray();
		}

		/// <summary>The downloaded image as a texture, or null when it does not decode.</summary>
		public Texture2D textureNonReadable
		{
			get
			{
				Texture2D texture = new Texture2D(2, 2);
				return m_done && texture.LoadImage(m_bytes) ? texture : null;
			}
		}

		public void Dispose() { }
	}
}
