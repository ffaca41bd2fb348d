/*
 * Keeps one TCP connection to the game server, reconnecting on a timer, and moves packets between
 * the socket and the game loop. Connect starts an asynchronous connect whose callback begins a
 * receive loop. Each receive appends bytes to _rawData, cuts every complete server packet into
 * ReceiveList and re-arms. Process, called each frame, drains ReceiveList into GameScene and sends
 * queued packets synchronously. A socket error or a zero-byte read ends in Disconnect, after which
 * Process tries again no sooner than RetryDelay ms later.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using Client.MirScenes;
using MirNetwork;

namespace Client.MirNetwork
{
    /// <summary>
    /// The connection to the game server. Packets are framed by the shared library; received server
    /// packets wait in a queue until Process hands them to GameScene on the game loop's thread.
    /// </summary>
    public static class Network
    {
        private const long RetryDelay = 2000;

        private static TcpClient _client;
        private static bool _connecting;
        private static long _nextConnectTime;
        /// <summary>
        /// Bytes received that do not yet form a whole packet. They carry over to the next read and
        /// are cleared when a new connection opens.
        /// </summary>
        private static byte[] _rawData = new byte[0];
        /// <summary>
        /// An 8 KiB buffer; a longer packet arrives over several reads and is joined in _rawData.
        /// </summary>
        private static readonly byte[] RawBytes = new byte[8 * 1024];

        private static readonly ConcurrentQueue<Packet> ReceiveList = new ConcurrentQueue<Packet>();
        private static readonly ConcurrentQueue<Packet> SendList = new ConcurrentQueue<Packet>();

        public static bool Connected { get; private set; }

        public static void Connect()
        {
            if (Connected || _connecting) return;

            _connecting = true;
            _client = new TcpClient { NoDelay = true };
            _client.BeginConnect(Settings.IPAddress, Settings.Port, Connection, _client);
        }

        private static void Connection(IAsyncResult result)
        {
            TcpClient client = (TcpClient)result.AsyncState;
            try
            {
                client.EndConnect(result);
            }
            catch (Exception)
            {
                // A failed connect only clears _connecting, so Process retries once the delay has
                // passed.
                _connecting = false;
                return;
            }

            _rawData = new byte[0];
            Connected = true;
            _connecting = false;
            BeginReceive();
        }

        private static void BeginReceive()
        {
            try
            {
                _client.Client.BeginReceive(RawBytes, 0, RawBytes.Length, SocketFlags.None, ReceiveData, _client);
            }
            catch (Exception)
            {
                Disconnect();
            }
        }

        private static void ReceiveData(IAsyncResult result)
        {
            // The last receive of a connection already closed must not close the one that followed it.
            if (result.AsyncState != _client) return;

            int dataRead;
            try
            {
                dataRead = _client.Client.EndReceive(result);
            }
            catch (Exception)
            {
                Disconnect();
                return;
            }

            // A zero-byte read means the server closed the connection.
            if (dataRead == 0)
            {
                Disconnect();
                return;
            }

            // Joins the leftover bytes with the new read: 3 leftover and 100 new give a 103-byte
            // buffer. ReceivePacket then returns null once no whole packet remains and hands back
            // the unused tail.
            byte[] data = new byte[_rawData.Length + dataRead];
            Buffer.BlockCopy(_rawData, 0, data, 0, _rawData.Length);
            Buffer.BlockCopy(RawBytes, 0, data, _rawData.Length, dataRead);
            _rawData = data;

            Packet p;
            while ((p = Packet.ReceivePacket(_rawData, PacketFactory.GetServerPacket, out _rawData)) != null)
                ReceiveList.Enqueue(p);

            BeginReceive();
        }

        public static void Enqueue(Packet p)
        {
            if (p != null) SendList.Enqueue(p);
        }

        /// <summary>
        /// Runs once a frame: reconnects when the line is down, hands received packets to the game
        /// scene and sends what was queued.
        /// </summary>
        public static void Process()
        {
            if (!Connected)
            {
                if (!_connecting && CMain.Time >= _nextConnectTime)
                {
                    // The next attempt time is set before connecting, so a failing server is tried
                    // once per delay rather than every frame.
                    _nextConnectTime = CMain.Time + RetryDelay;
                    Connect();
                }
                return;
            }

            while (ReceiveList.TryDequeue(out Packet p))
                GameScene.Scene?.ProcessPacket(p);

            // Sending stops as soon as a failed send disconnects; the remaining packets stay in
            // SendList.
            while (Connected && SendList.TryDequeue(out Packet p))
            {
                byte[] bytes = p.GetPacketBytes();
                try
                {
                    _client.Client.Send(bytes);
                }
                catch (Exception)
                {
                    Disconnect();
                }
            }
        }

        public static void Disconnect()
        {
            Connected = false;
            _connecting = false;
            _client?.Close();
        }
    }
}
