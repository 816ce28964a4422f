// Stand-in for the game server's TCP side: TcpGameClient's frame, and the goto-scene reply only (no game logic).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MessagePack;

/// <summary>
/// Frame, both ways, little-endian: int32 length of the rest, uint16 cmd, int32 stamp, msgpack body.
/// Prints each request; answers cmd 769 with cmd 770 carrying the request's tsi and stamp.
/// </summary>
public static class TcpGameServer
{
    public static void Start(int port)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("[TCP] listening on 127.0.0.1:" + port);
        new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            BinaryReader reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    int len = reader.ReadInt32();
                    int cmd = reader.ReadUInt16();
                    int stamp = reader.ReadInt32();
                    byte[] body = reader.ReadBytes(len - 6);
                    Console.WriteLine("[TCP] cmd " + cmd + " stamp " + stamp + " " + (body.Length > 0 ? MessagePackSerializer.ConvertToJson(body) : ""));
                    if (cmd == 769)
                    {
                        Dictionary<object, object> req = (Dictionary<object, object>)MessagePackSerializer.Deserialize<object>(body);
                        byte[] reply = MessagePackSerializer.Serialize(new Dictionary<string, object> { { "tsi", req["tsi"] } });
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(ms);
                        writer.Write(reply.Length + 6);
                        writer.Write((ushort)770);
                        writer.Write(stamp);
                        writer.Write(reply);
                        byte[] frame = ms.ToArray();
                        stream.Write(frame, 0, frame.Length);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
