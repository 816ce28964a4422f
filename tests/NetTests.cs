/*
 * Drives the networking stack over real loopback sockets: an in-process game server, bare
 * TcpListeners that read or close what the client sends, and Lua functions defined on the main
 * LuaState to observe EventManager dispatches. Listen binds port 0 so the system picks a free
 * port, which Port reads back. The tests advance the game with FrameLoop.Step or RunUntil,
 * sometimes with realTime set, and check both the bytes on the wire and the order of callbacks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AlvaNia.Events;
using AlvaNia.Net;
using AlvaNia.Scene;
using Core.Manager;
using LuaInterface;
using MessagePack;
using MsgPack;
using UnityEngine;
using Xunit;

public class NetTests
{
	static TcpListener Listen()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		return l;
	}

	static int Port(TcpListener l)
	{
		return ((IPEndPoint)l.LocalEndpoint).Port;
	}

	static LuaFunction Lua(string name, string body)
	{
		LuaState state = LuaClient.GetMainState();
		// Defines a global Lua function with varargs and the given body, then returns a handle to
		// it.
		state.DoString("function " + name + "(...) " + body + " end");
		return state.GetFunction(name);
	}

	[Fact]
	public void SceneManager_GotoScene_ReplyRunsBefore_LoadsTerrain_GoesToSceneThenCallback()
	{
		TestEnv.Fresh();
		TestEnv.StartUp();
		int port = TestEnv.FreePort();
		TcpGameServer.Start(port);
		TcpGameClient.GetIns().Connect("127.0.0.1", port);
		Application.dataPath = Path.Combine(Application.persistentDataPath, "Assets");
		TestEnv.Write(Application.dataPath, "Resources/Terrains/Test_net.bytes", AssetTests.Terrain());
		string tsi = null, order = "";
		float progress = 0;
		// Records the tsi field of packet 770, which is expected to equal the 1001 passed to
		// GotoScene.
		TcpGameClient.GetIns().AddDataPacketListener(770, e => tsi = (string)((NetDataEvent)e).body["tsi"]);

		SceneManager.GetIns().InitGameScene();
		// before must run first, and after only once the terrain is loaded and the scene switched,
		// with progress ending at 1.
		SceneManager.GetIns().GotoScene("1001", 2, "Test_net", () => order += "before,", () => order += "after", p => progress = p, 0);

		FrameLoop.realTime = true;
		Assert.True(FrameLoop.RunUntil(() => order != "", 150));
		FrameLoop.realTime = false;
		Assert.True(FrameLoop.RunUntil(() => order.EndsWith("after"), 600));
		Assert.Equal("before,after", order);
		Assert.Equal("1001", tsi);
		Assert.Equal(1f, progress);
		// Grid width 8 comes from the first int of the Terrain() header.
		Assert.Equal(8, MapTerrain.GetInstance().grid.gridWidth);
		Assert.Equal("Test_net", SceneManager.GetIns().curMapSceneId);
	}

	[Fact]
	public void SDKHelper_SwitchAccount_NotConnectedRestartsGame_ConnectedSendsCmd263WithT0()
	{
		TestEnv.Fresh();
		Engine engine = TestEnv.StartUp();
		SDKHelper sdk = engine.GetComponent<SDKHelper>();
		LuaClient lua = LuaClient.Instance;

		// While not connected, the game restarts: LuaClient is gone after one frame and a new one
		// exists after the next.
		sdk._SwitchAccount();

		Assert.False(TcpGameClient.GetIns().isConnected);
		FrameLoop.Step();
		Assert.Null(LuaClient.Instance);
		FrameLoop.Step();
		Assert.True(LuaClient.Instance);
		Assert.NotSame(lua, LuaClient.Instance);

		TcpListener server = Listen();
		TcpGameClient.GetIns().Connect("127.0.0.1", Port(server));
		BinaryReader reader = new BinaryReader(server.AcceptTcpClient().GetStream());
		lua = LuaClient.Instance;

		sdk._SwitchAccount();

		// Frame layout: an Int32 length, a UInt16 command 263, an Int32 skipped here, then the
		// MessagePack body. The length counts the 2 + 4 header bytes plus the body, hence len - 6.
		int len = reader.ReadInt32();
		Assert.Equal(263, reader.ReadUInt16());
		reader.ReadInt32();
		Assert.Equal("{\"t\":0}", MessagePackSerializer.ConvertToJson(reader.ReadBytes(len - 6)));
		FrameLoop.Step();
		FrameLoop.Step();
		// When connected, a command is sent instead of a restart, so after two frames the same
		// LuaClient remains.
		Assert.Same(lua, LuaClient.Instance);
		server.Stop();
	}

	[Fact]
	public void TcpGameClient_ServerCloses_NoLongerConnected_SendsStatus()
	{
		TestEnv.Fresh();
		TcpGameClient client = TcpGameClient.GetIns();
		StringBuilder status = new StringBuilder();
		foreach (string type in new[] { NetStatusEvent.EVENT_CONNECTION_SUCCEED, NetStatusEvent.EVENT_CONNECTION_FAIL, NetStatusEvent.EVENT_DISCONNECT })
		{
			client.AddEventListener(type, e => status.Append(e.type + ":" + ((NetStatusEvent)e).message + ";"));
		}
		TcpListener server = Listen();
		client.Connect("127.0.0.1", Port(server));
		Assert.True(client.isConnected);

		// Accepting and then closing at once makes the client see the connection end.
		server.AcceptTcpClient().Close();

		// Ticks until the disconnect event shows, up to 100 tries of 10 ms each.
		for (int i = 0; i < 100 && !status.ToString().Contains(NetStatusEvent.EVENT_DISCONNECT); i++)
		{
			System.Threading.Thread.Sleep(10);
			client.Tick(0);
		}
		Assert.False(client.isConnected);
		// Succeed and disconnect carry empty messages, in that order.
		Assert.Equal("event_connection_succeed:;event_disconnect:;", status.ToString());
		server.Stop();
		status.Length = 0;
		// With the listener stopped, connecting fails, and the fail event with a non-empty message
		// is expected after one Tick.
		client.Connect("127.0.0.1", Port(server));
		client.Tick(0);
		Assert.Matches("^event_connection_fail:[^;]+;$", status.ToString());
		EventDispatcher.OnEventHandler a = e => status.Append("a"), b = null;
		// b removes itself and a during dispatch. Only b may append, so a, removed mid-dispatch,
		// is not called.
		b = e => { status.Append("b"); client.RemoveEventListener("t", b); client.RemoveEventListener("t", a); };
		client.AddEventListener("t", a);
		client.AddEventListener("t", b);
		client.DispatchEvent(new AlvaNia.Events.Event("t"));
		Assert.EndsWith(";b", status.ToString());
		client.Clear();
	}

	[Fact]
	public void NetDataEvent_MsgPackBodyGivesJsonTextAndBody_OnlyErrMsgMakesError()
	{
		MessagePackObjectDictionary d = new MessagePackObjectDictionary { { "errMsg", "no map" }, { "n", 3 } };
		d.Add("l", new MessagePackObject(new MessagePackObjectDictionary { { "k", "v" } }));

		NetDataEvent evt = new NetDataEvent().Init(770, 9, MsgPackSerializeHelp.Serialize(d));
		NetDataEvent ok = new NetDataEvent().Init(770, 1, MsgPackSerializeHelp.Serialize(new MessagePackObjectDictionary { { "tsi", "1" } }));
		NetDataEvent empty = new NetDataEvent().Init(770, 1, null);
		NetDataEvent scalar = new NetDataEvent().Init(770, 1, MsgPackSerializeHelp.Serialize((MessagePackObject)5));

		// 770 is 0x0302 (3 × 256 + 2), so the type is the four-digit hex of the id.
		Assert.Equal("0302", evt.type);
		// The JSON keeps insertion order, nested maps included.
		Assert.Equal("{\"errMsg\":\"no map\",\"n\":3,\"l\":{\"k\":\"v\"}}", evt.body_str);
		Assert.Equal(3, (int)evt.body["n"]);
		Assert.Equal("v", (string)evt.body["l"]["k"]);
		Assert.Null(evt.body["missing"]);
		// isError depends only on an errMsg key in the body.
		Assert.True(evt.isError);
		Assert.Equal("no map", evt.errMsg);
		Assert.False(ok.isError);
		Assert.Null(ok.errMsg);
		// A null payload gives an empty object, while a scalar gives null text and no body.
		Assert.Equal("{}", empty.body_str);
		Assert.False(empty.isError);
		Assert.Equal("null", scalar.body_str);
		Assert.Null(scalar.body);
		Assert.False(scalar.isError);
	}

	[Fact]
	public void SocketManager_SplitFrameArrivesWholeAsSocketData_ToLuaListener_CloseDispatchesSocketClose()
	{
		TestEnv.Fresh();
		TestEnv.StartUp();
		TcpListener server = Listen();
		LuaFunction onData = Lua("onData", "got = select(1, ...)");
		LuaFunction onClose = Lua("onClose", "closed = (closed or 0) + 1");
		EventManager.AddListener(SocketManager.SOCKET_DATA, onData, "test", false);
		EventManager.AddListener(SocketManager.SOCKET_CLOSE, onClose, "test", true);
		SocketManager.instance.Init();
		SocketManager.instance.Connect("127.0.0.1", Port(server));
		TcpClient peer = server.AcceptTcpClient();
		// NoDelay keeps the 6-byte write from being held back and merged with the later 3 bytes.
		peer.NoDelay = true;
		// The frame is a 4-byte little-endian length of 5 followed by hello, 9 bytes in all.
		byte[] frame = new byte[9];
		BitConverter.GetBytes(5).CopyTo(frame, 0);
		Encoding.ASCII.GetBytes("hello").CopyTo(frame, 4);

		LuaFunction got = Lua("getGot", "return got, closed");

		// Only the length and "he" arrive first, and the listener must not fire on a partial
		// frame.
		peer.GetStream().Write(frame, 0, 6);
		FrameLoop.Step();
		System.Threading.Thread.Sleep(200);
		FrameLoop.Step();
		Assert.Null(got.Call()[0]);
		peer.GetStream().Write(frame, 6, 3);
		FrameLoop.realTime = true;

		// After the remaining 3 bytes arrive, the whole payload comes through as one ByteBuffer.
		Assert.True(FrameLoop.RunUntil(() => got.Call()[0] != null, 300));
		Assert.Equal("hello", Encoding.ASCII.GetString(((Core.Net.ByteBuffer)got.Call()[0]).ToBytes()));
		SocketManager.instance.Close();
		Assert.True(FrameLoop.RunUntil(() => got.Call()[1] != null, 300));
		// The close listener was added with true and fires once, so dispatching SOCKET_CLOSE again
		// leaves closed at 1, which Lua returns as a double.
		EventManager.Dispatch(this, SocketManager.SOCKET_CLOSE);
		FrameLoop.Step();
		Assert.Equal(1.0, got.Call()[1]);
		EventManager.RemoveListener(SocketManager.SOCKET_DATA, "test");
		server.Stop();
		EventManager.AddListener(SocketManager.SOCKET_ERROR, Lua("onError", "failed = true"), "test", true);
		LuaFunction failed = Lua("getFailed", "return failed");
		// Nothing listens on this port, so the error listener must fire and the client must be
		// dropped.
		SocketManager.instance.Connect("127.0.0.1", TestEnv.FreePort());
		Assert.True(FrameLoop.RunUntil(() => failed.Call()[0] != null, 300));
		Assert.Null(SocketManager.instance.client);
	}
}
