/*
 * Keeps one TCP connection to a server and turns its byte stream into length-prefixed messages,
 * reporting each step as an EventManager event named by the string constants. Init must run before
 * data arrives, because the receive path uses the memory stream and reader it creates. Connect
 * stores the address and starts an asynchronous connect. Its callback starts a read loop: each
 * completed read is appended to the memory stream, cut into whole frames, and the read is started
 * again. Outgoing data is framed the same way, and Close clears the client on the connect and read
 * failure paths.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.IO;
namespace Core.Manager
{
    /// <summary>
    /// 网络通讯类
    /// </summary>
    public class SocketManager
    {
        /// <summary>
        /// Dispatched once the connect has completed and the first read has been started.
        /// </summary>
        public const string SOCKET_CONNECT = "SOCKET_CONNECT";

        /// <summary>
        /// Dispatched with a ByteBuffer for each whole received frame.
        /// </summary>
        public const string SOCKET_DATA = "SOCKET_DATA";

        /// <summary>
        /// Dispatched by Close, and only when a client was open.
        /// </summary>
        public const string SOCKET_CLOSE = "SOCKET_CLOSE";

        /// <summary>
        /// Dispatched with a text reason when connecting or reading fails.
        /// </summary>
        public const string SOCKET_ERROR = "SOCKET_ERROR";

        /// <summary>
        /// Size of the receive buffer and the most bytes one read can return; a longer frame is
        /// assembled across several reads by _OnReceive.
        /// </summary>
        const int MAX_READ = 8192;

        /// <summary>
        /// 通讯对象
        /// </summary>
        private TcpClient _client;

        /// <summary>
        /// 网络
        /// </summary>
        private NetworkStream _outStream;

        /// <summary>
        /// 内存流
        /// </summary>
        private MemoryStream _memStream;

        /// <summary>
        /// Reads length prefixes and payloads out of _memStream; both are created only by Init.
        /// </summary>
        private BinaryReader _reader;

        /// <summary>
        /// Target of every BeginRead; its bytes are copied into _memStream before the next read
        /// reuses it.
        /// </summary>
        private byte[] _byteBuffer = new byte[MAX_READ];

        /// <summary>
        /// 服务器IP
        /// </summary>
        private string _ip;

        /// <summary>
        /// 服务器端口
        /// </summary>
        private int _port;

        /// <summary>
        /// Cleared by every call to Close.
        /// </summary>
        public bool isLogin;

        /// <summary>
        /// 构造
        /// </summary>
        public SocketManager()
        {
            // _instance is set by the static initializer below, so it is still null while that
            // first object is built; any later construction logs an error but still creates an
            // object.
            if (_instance != null)
            {
                Debug.LogError("Please use instance to get SocketManager");
            }
        }

        /// <summary>
        /// 实例
        /// </summary>
        private static SocketManager _instance = new SocketManager();

        /// <summary>
        /// Null before the first connect and after Close.
        /// </summary>
        public TcpClient client
        {
            get
            {
                return _client;
            }
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        public static SocketManager instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Holds bytes across reads so a frame split between two reads can be joined; calling
            // Init again drops any partly received frame.
            _memStream = new MemoryStream();
            _reader = new BinaryReader(_memStream);
        }

        /// <summary>
        /// 析构
        /// </summary>
        public void Despose()
        {
            // The socket is closed before the reader and stream it fills; without a prior Init the
            // reader is null and the next line throws.
            Close();
            _reader.Close();
            _memStream.Close();
        }

        /// <summary>
        /// 连接
        /// </summary>
        public void Connect(string ip, int port)
        {
            // Stored so Reconnect can reuse the same address.
            _ip = ip;
            _port = port;
            _Connect();
        }

        /// <summary>
        /// 重连
        /// </summary>
        public void Reconnect()
        {
            // Close dispatches SOCKET_CLOSE if a client existed, then a new client connects to the
            // stored address.
            Close();
            _Connect();
        }

        /// <summary>
        /// 内部连接方法
        /// </summary>
        private void _Connect()
        {
            // A new TcpClient is built each time, since a closed one cannot connect again.
            _client = null;
            _client = new TcpClient();
            // These timeouts apply to synchronous sends and receives, not to the Begin/End calls
            // used here.
            _client.SendTimeout = 1000;
            _client.ReceiveTimeout = 1000;
            _client.NoDelay = true;
            try
            {
                // Only errors raised while starting the connect land here; errors during the
                // connect come out of EndConnect in _OnConnect.
                _client.BeginConnect(_ip, _port, new AsyncCallback(this._OnConnect), null);
            }
            catch (Exception e)
            {
                Close();
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="asr"></param>
        private void _OnConnect(IAsyncResult asr)
        {
            try
            {
                // EndConnect rethrows any connect failure, which sends control to the catch.
                _client.EndConnect(asr);
                _outStream = _client.GetStream();

                // The client is passed as state so _OnRead can tell whether Close or Reconnect has
                // replaced it since.
                _client.GetStream().BeginRead(_byteBuffer, 0, MAX_READ, new AsyncCallback(_OnRead), _client);
            }
            catch (Exception ex)
            {
                Close();
                EventManager.Dispatch(this, SOCKET_ERROR, ex.Message);
                return;
            }
            // Kept outside the try, so an exception thrown by a handler is not turned into a Close
            // and SOCKET_ERROR.
            EventManager.Dispatch(this, SOCKET_CONNECT);
        }

        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="message"></param>
        private void _WriteMessage(byte[] message)
        {
            MemoryStream ms = null;
            // BinaryWriter writes the Int32 length as four little-endian bytes ahead of the
            // payload, so a 10-byte message goes out as 14 bytes.
            using (ms = new MemoryStream())
            {
                ms.Position = 0;
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write(message.Length);
                writer.Write(message);
                writer.Flush();
                // When not connected, the message is logged and dropped, not queued.
                if (_client != null && _client.Connected)
                {
                    byte[] payload = ms.ToArray();
                    // ToArray copies the frame, so the bytes handed to BeginWrite stay valid after
                    // the using block disposes ms.
                    _outStream.BeginWrite(payload, 0, payload.Length, new AsyncCallback(_OnWrite), null);
                }
                else
                {
                    Debug.LogError("client.connected----->>false");
                }
            }
        }

        /// <summary>
        /// 读取消息
        /// </summary>
        /// <param name="asr"></param>
        private void _OnRead(IAsyncResult asr)
        {
            // The client the read was started on, which can differ from _client after Close or
            // Reconnect.
            TcpClient client = (TcpClient)asr.AsyncState;
            int bytesRead = 0;
            try
            {
                lock (client.GetStream())
                {      //读取字节流到缓冲区  
                    bytesRead = client.GetStream().EndRead(asr);
                }
                // A read of zero bytes means the remote side closed the connection.
                if (bytesRead < 1)
                {                //包尺寸有问题，断线处理  
                    Close();
                    EventManager.Dispatch(this, SOCKET_ERROR, "bytesRead < 1");
                    Debug.LogError(StringUtil.Append("Error: Connection was closed by the server -> bytesRead < 1"));
                    return;
                }

                //分析数据包内容，抛给逻辑层
                _OnReceive(_byteBuffer, bytesRead);

                lock (client.GetStream())
                {         //分析完，再次监听服务器发过来的新消息  
                    // Only the first bytesRead bytes were consumed, so this zeroes stale data
                    // before the buffer is reused.
                    Array.Clear(_byteBuffer, 0, _byteBuffer.Length);   //清空数组 
                    // The next read is started only after parsing, so _byteBuffer and _memStream
                    // are used by one read at a time.
                    client.GetStream().BeginRead(_byteBuffer, 0, MAX_READ, new AsyncCallback(_OnRead), client);
                }
            }
            catch (Exception ex)
            {
                // This keeps a stale callback from closing a connection made by Reconnect and from
                // dispatching a second error.
                if (client != _client)
                {   // closed (or reconnected) by Close meanwhile
                    return;
                }
                Close();
                EventManager.Dispatch(this, SOCKET_ERROR, ex.Message);
                Debug.LogError(StringUtil.Append("Error: Connection was closed by the server -> ", ex.Message));
            }
        }

        /// <summary>
        /// Logs all MAX_READ bytes of the buffer as hex, two characters per byte, not just the
        /// bytes of the last read.
        /// </summary>
        private void _PrintBytes()
        {	//打印字节  
            string returnStr = string.Empty;
            for (int i = 0; i < _byteBuffer.Length; i++)
            {
                returnStr += _byteBuffer[i].ToString("X2");
            }
            Debug.LogError(returnStr);
        }

        /// <summary>
        /// write回调
        /// </summary>
        /// <param name="r"></param>
        private void _OnWrite(IAsyncResult r)
        {
            try
            {
                // Write failures are only logged; unlike the read path, this neither closes nor
                // dispatches SOCKET_ERROR.
                _outStream.EndWrite(r);
            }
            catch (Exception ex)
            {
                Debug.LogError(StringUtil.Append("Error: SocketManager._OnWrite -> ", ex.Message));
            }
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="length"></param>
        private void _OnReceive(byte[] bytes, int length)
        {
            // The new bytes go after any partial frame left over from earlier reads.
            _memStream.Seek(0, SeekOrigin.End);
            _memStream.Write(bytes, 0, length);
            //Reset to beginning
            _memStream.Seek(0, SeekOrigin.Begin);

            // Example: 2 leftover bytes plus a 10-byte read give 12; reading a length of 5 leaves
            // 8, taking 5 payload bytes leaves 3, which is under 4, so the loop stops and 3 bytes
            // are carried over.
            while (_GetRemainingBytes() >= 4)
            {
                int messageLen = _reader.ReadInt32();
                // For an incomplete payload, the position steps back over the length so the next
                // call reads it again.
                if (_GetRemainingBytes() >= messageLen)
                {
                    // Each payload gets its own stream, so handlers never see _memStream.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(ms);
                    writer.Write(_reader.ReadBytes(messageLen));
                    ms.Seek(0, SeekOrigin.Begin);
                    _OnReceivedMessage(ms);
                }
                else
                {
                    _memStream.Position = _memStream.Position - 4;
                    break;
                }
            }
            //Keep any leftover bytes for the next read
            byte[] leftover = _reader.ReadBytes((int)_GetRemainingBytes());
            // SetLength(0) also moves Position to 0, so the leftover becomes the start of the next
            // call's data.
            _memStream.SetLength(0);                     //Clear

            _memStream.Write(leftover, 0, leftover.Length);
        }

        /// <summary>
        /// 获取字节长度
        /// </summary>
        /// <returns></returns>
        private long _GetRemainingBytes()
        {
            // Unread bytes between the current position and the end of _memStream.
            return _memStream.Length - _memStream.Position;
        }

        /// <summary>
        /// 接收到消息
        /// </summary>
        /// <param name="ms"></param>
        private void _OnReceivedMessage(MemoryStream ms)
        {
            BinaryReader r = new BinaryReader(ms);
            // ms was rewound to 0 in _OnReceive, so this reads the whole payload.
            byte[] message = r.ReadBytes((int)(ms.Length - ms.Position));

            Core.Net.ByteBuffer buffer = new Core.Net.ByteBuffer(message);

            // Runs inside the read callback before the next read is started, so a slow handler
            // delays further reads.
            EventManager.Dispatch(this, SOCKET_DATA, buffer);

        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            // The null check means SOCKET_CLOSE fires once per client, while isLogin is cleared on
            // every call.
            if (_client != null)
            {
                _client.Close();
                _client = null;
                EventManager.Dispatch(this, SOCKET_CLOSE);
            }
            isLogin = false;
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer"></param>
        public void SendMessage(Core.Net.ByteBuffer buffer)
        {
            // Close is called on the caller's buffer once its bytes are taken, even when the write
            // is dropped.
            _WriteMessage(buffer.ToBytes());
            buffer.Close();
        }
    }
}
