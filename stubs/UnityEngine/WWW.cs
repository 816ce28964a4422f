// Stand-in for Unity 4's WWW and WWWForm: real HTTP GET/POST and file reads on a background thread.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		volatile bool _done;
		volatile float _progress;
		byte[] _bytes = new byte[0];
		string _error;
		AssetBundle _bundle;
		internal static int _inFlight;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Interlocked.Increment(ref _inFlight);
			var t = new Thread(() => Fetch(form == null ? null : form.data)) { IsBackground = true };
			t.Start();
		}

		public string url { get; private set; }
		public bool isDone { get { return _done; } }
		public float progress { get { return _progress; } }
		public string error { get { return _done ? _error : null; } }
		public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); } }
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		public AssetBundle assetBundle { get { return _bundle ?? (_bundle = _done && _error == null ? AssetBundle.CreateFromMemoryImmediate(_bytes) : null); } }

		void Fetch(byte[] post)
		{
			try
			{
				string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? "/" + url.Substring(7).TrimStart('/') : Path.IsPathRooted(url) ? url : null;
				if (path != null)
				{
					if (!File.Exists(path)) throw new IOException("Couldn't open file " + path);
					_bytes = File.ReadAllBytes(path);
					return;
				}
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Proxy = null;
				if (post != null)
				{
					req.Method = "POST";
					req.ContentType = "application/x-www-form-urlencoded";
					req.ContentLength = post.Length;
					using (var s = req.GetRequestStream()) s.Write(post, 0, post.Length);
				}
				using (var resp = (HttpWebResponse)req.GetResponse())
				using (var s = resp.GetResponseStream())
				{
					var m = new MemoryStream();
					var buf = new byte[65536];
					for (int n; (n = s.Read(buf, 0, buf.Length)) > 0;)
					{
						m.Write(buf, 0, n);
						if (resp.ContentLength > 0) _progress = (float)m.Length / resp.ContentLength;
					}
					_bytes = m.ToArray();
				}
			}
			catch (WebException e)
			{
				var r = e.Response as HttpWebResponse;
				_error = r != null ? (int)r.StatusCode + " " + r.StatusDescription : e.Message;
				if (r != null) r.Close();
			}
			catch (Exception e) { _error = e.Message; }
			finally
			{
				_progress = 1;
				_done = true;
				Interlocked.Decrement(ref _inFlight);
			}
		}

		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		readonly StringBuilder _data = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (_data.Length > 0) _data.Append('&');
			_data.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
		}

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(_data.ToString()); } }
	}
}
