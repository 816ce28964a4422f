// Stand-in for the game's servers: starts the HTTP side and the TCP game protocol on 127.0.0.1.
// Usage: Server.exe [--port 8080] [--tcp-port 8090] [--files DIR] [--flag N] [--update-url URL]
using System;
using System.Threading;

internal static class Program
{
	private static void Main(string[] args)
	{
		int port = 8080, tcpPort = 8090, flag = 0;
		string files = ".", updateUrl = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--tcp-port": tcpPort = int.Parse(args[i + 1]); break;
				case "--files": files = args[i + 1]; break;
				case "--flag": flag = int.Parse(args[i + 1]); break;
				case "--update-url": updateUrl = args[i + 1]; break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return;
			}
		}
		new HttpServer(port, files, flag, updateUrl).Start();
		Console.WriteLine("[Server] HTTP on 127.0.0.1:{0}, files from {1}, checkUpdate flag {2}", port, files, flag);
		TcpGameServer.Start(tcpPort);
		Thread.Sleep(Timeout.Infinite);
	}
}
