using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Core;
using Core.Interface;
using AlvaNia.Events;

namespace AlvaNia.Net
{
    /// <summary>
    /// The game connection. Frame, both ways, little-endian: int32 length of the rest (written as
    /// SocketManager writes it), uint16 cmd, int32 stamp, msgpack body. A reader thread queues the
    /// received packets; Tick (TickManager, so once a frame in Engine.Update) hands them to the
    /// listeners of their cmd on the main thread. NetStatusEvent tells of the connection: succeed or
    /// fail from Connect, disconnect through Tick when the connection ends other than by Close.
    /// </summary>
    public class TcpGameClient : EventDispatcher, ITickObject
    {
        private static TcpGameClient _ins = new TcpGameClient();
        private TcpClient _client;
        private int _stamp;
        private Queue<Event> _received = new Queue<Event>();

        private TcpGameClient()
        {
            TickManager.GetIns().Add(this);
        }

        public static TcpGameClient GetIns()
        {
            return _ins;
        }

        public bool isConnected
        {
            get { return _client != null && _client.Connected; }
        }

        public void Connect(string host, int port)
        {
            Close();
            try
            {
                _client = new TcpClient();
                _client.NoDelay = true;
                _client.Connect(host, port);
                TcpClient client = _client;
                new Thread(() => _Read(client)) { IsBackground = true }.Start();
                DispatchEvent(new NetStatusEvent().Init(NetStatusEvent.EVENT_CONNECTION_SUCCEED));
            }
            catch (Exception e)
            {
                Close();
                Debug.LogError(e.Message);
                DispatchEvent(new NetStatusEvent().Init(NetStatusEvent.EVENT_CONNECTION_FAIL, e.Message));
            }
        }

        private void _Read(TcpClient client)
        {
            try
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                while (true)
                {
                    int len = reader.ReadInt32();
                    int cmd = reader.ReadUInt16();
                    int stamp = reader.ReadInt32();
                    byte[] body = reader.ReadBytes(len - 6);
                    NetDataEvent evt = new NetDataEvent().Init(cmd, stamp, body.Length > 0 ? body : null);
                    lock (_received)
                    {
                        _received.Enqueue(evt);
                    }
                }
            }
            catch (Exception)
            {
                // The server closed the connection, or Close did (it lets go of the client first).
                client.Close();
                if (client == _client)
                {
                    lock (_received)
                    {
                        _received.Enqueue(new NetStatusEvent().Init(NetStatusEvent.EVENT_DISCONNECT));
                    }
                }
            }
        }

        public void SendBytes(int cmd, byte[] body)
        {
            if (!isConnected)
            {
                Debug.LogError("TcpGameClient.SendBytes: not connected, cmd " + cmd);
                return;
            }
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(body.Length + 6);
            writer.Write((ushort)cmd);
            writer.Write(++_stamp);
            writer.Write(body);
            byte[] frame = ms.ToArray();
            _client.GetStream().Write(frame, 0, frame.Length);
        }

        public void Tick(float deltaTime)
        {
            while (true)
            {
                Event evt;
                lock (_received)
                {
                    if (_received.Count == 0)
                    {
                        return;
                    }
                    evt = _received.Dequeue();
                }
                DispatchEvent(evt);
            }
        }

        public void AddDataPacketListener(int cmd, OnEventHandler handler)
        {
            AddEventListener(cmd.ToString("X4"), handler);
        }

        public void RemoveDataPacketListener(int cmd, OnEventHandler handler)
        {
            RemoveEventListener(cmd.ToString("X4"), handler);
        }

        public void Close()
        {
            if (_client != null)
            {
                TcpClient client = _client;
                _client = null;
                client.Close();
            }
        }

        /// <summary>
        /// Closes, and drops the listeners and the packets not yet handed out (Engine.OnDestroy).
        /// </summary>
        public void Clear()
        {
            Close();
            RemoveAllListener();
            lock (_received)
            {
                _received.Clear();
            }
        }
    }
}
