using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test a fresh engine: no objects, its own persistentDataPath, the repository's Assets folder.
/// </summary>
public static class TestEnv
{
	public static string assets
	{
		get
		{
			foreach (string start in new string[] { AppDomain.CurrentDomain.BaseDirectory, Environment.CurrentDirectory, typeof(TestEnv).Assembly.Location })
			{
				DirectoryInfo d = new DirectoryInfo(start);
				while (d != null && !File.Exists(Path.Combine(d.FullName, "Game.csproj")))
				{
					d = d.Parent;
				}
				if (d != null)
				{
					return Path.Combine(d.FullName, "Assets");
				}
			}
			return Path.GetFullPath("Assets");
		}
	}

	public static string Fresh()
	{
		FrameLoop.Reset();
		FrameLoop.realTime = false;
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Application.persistentDataPath = dir;
		Application.dataPath = assets;
		Application.platform = RuntimePlatform.WindowsPlayer;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		return dir;
	}

	public static int FreePort()
	{
		System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		l.Start();
		int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}
