// Stand-in for the game's HTTP servers: the API (server/checkUpdate, log/update, log/activation) and the update-file host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class HttpServer
{
	private readonly HttpListener _listener = new HttpListener();
	private readonly string _filesDir;
	private readonly int _flag;
	private readonly string _updateUrl;

	public HttpServer(int port, string filesDir, int flag, string updateUrl)
	{
		_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		_filesDir = Path.GetFullPath(filesDir);
		_flag = flag;
		_updateUrl = updateUrl;
	}

	public void Start()
	{
		_listener.Start();
		new Thread(Loop) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		_listener.Close();
	}

	private void Loop()
	{
		while (true)
		{
			HttpListenerContext c;
			try
			{
				c = _listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => Handle(c));
		}
	}

	private void Handle(HttpListenerContext c)
	{
		HttpListenerRequest req = c.Request;
		HttpListenerResponse res = c.Response;
		string path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
		try
		{
			if (path == "server/checkUpdate")
			{
				string json = _flag == 1 && _updateUrl != null
					? "{\"flag\":1,\"updateUrl\":\"" + _updateUrl.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}"
					: "{\"flag\":" + _flag + "}";
				Console.WriteLine("[Server] {0} {1} -> {2}", req.HttpMethod, req.Url.PathAndQuery, json);
				Send(res, 200, Encoding.UTF8.GetBytes(json), "application/json");
			}
			else if (req.HttpMethod == "POST" && (path == "log/update" || path == "log/activation"))
			{
				string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
				Console.WriteLine("[Server] POST {0}: {1}", path, string.Join(" ", FormFields(body)));
				Send(res, 200, Encoding.UTF8.GetBytes("ok"), "text/plain");
			}
			else if (req.HttpMethod == "GET" || req.HttpMethod == "HEAD")
			{
				SendFile(req, res, path);
			}
			else
			{
				Send(res, 404, new byte[0], "text/plain");
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("[Server] {0} {1} failed: {2}", req.HttpMethod, path, e.Message);
			res.Abort();
		}
	}

	private static IEnumerable<string> FormFields(string body)
	{
		foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
		{
			yield return Uri.UnescapeDataString(pair.Replace('+', ' '));
		}
	}

	private void SendFile(HttpListenerRequest req, HttpListenerResponse res, string path)
	{
		string file = Path.GetFullPath(Path.Combine(_filesDir, path));
		if (!file.StartsWith(_filesDir + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
		{
			Console.WriteLine("[Server] {0} {1} 404", req.HttpMethod, path);
			Send(res, 404, new byte[0], "text/plain");
			return;
		}
		byte[] data = File.ReadAllBytes(file);
		int start = 0, end = data.Length - 1, status = 200;
		string range = req.Headers["Range"];
		if (range != null && range.StartsWith("bytes="))
		{
			string[] se = range.Substring(6).Split('-');
			start = int.Parse(se[0]);
			if (se.Length > 1 && se[1].Length > 0)
			{
				end = Math.Min(end, int.Parse(se[1]));
			}
			if (start > end)
			{
				res.AddHeader("Content-Range", "bytes */" + data.Length);
				Send(res, 416, new byte[0], "text/plain");
				return;
			}
			status = 206;
			res.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, data.Length));
		}
		Console.WriteLine("[Server] {0} {1} {2} ({3} bytes from {4})", req.HttpMethod, path, status, end - start + 1, start);
		byte[] part = new byte[end - start + 1];
		Array.Copy(data, start, part, 0, part.Length);
		Send(res, status, req.HttpMethod == "HEAD" ? null : part, "application/octet-stream", part.Length);
	}

	private static void Send(HttpListenerResponse res, int status, byte[] body, string type, long length = -1)
	{
		res.StatusCode = status;
		res.ContentType = type;
		res.ContentLength64 = length >= 0 ? length : body.Length;
		if (body != null)
		{
			res.OutputStream.Write(body, 0, body.Length);
		}
		res.Close();
	}
}
