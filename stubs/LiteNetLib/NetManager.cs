// Stand-in for LiteNetLib's reliable UDP (the served LiteNetLib 2.1.5 has no net48 build): peers by key, reliable ordered messages with delivery events, disconnect with data; events raised in PollEvents.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LiteNetLib.Layers;

namespace LiteNetLib
{
    public enum DeliveryMethod
    {
        Unreliable,
        ReliableUnordered,
        Sequenced,
        ReliableOrdered,
        ReliableSequenced
    }

    public enum DisconnectReason
    {
        ConnectionFailed,
        Timeout,
        HostUnreachable,
        NetworkUnreachable,
        RemoteConnectionClose,
        DisconnectPeerCalled,
        ConnectionRejected,
        InvalidProtocol,
        UnknownHost,
        Reconnect,
        PeerToPeerConnection
    }

    public enum ConnectionState
    {
        Outgoing,
        Connected,
        Disconnected
    }

    public struct DisconnectInfo
    {
        public DisconnectReason Reason;

        public SocketError SocketErrorCode;

        /// <summary>The data the remote side closed with (empty when none).</summary>
        public NetPacketReader AdditionalData;
    }

    /// <summary>The user data of a packet: RawData from UserDataOffset, UserDataSize bytes.</summary>
    public class NetPacketReader
    {
        internal NetPacketReader(byte[] rawData, int offset, int size)
        {
            RawData = rawData;
            UserDataOffset = offset;
            UserDataSize = size;
        }

        public byte[] RawData { get; }

        public int UserDataOffset { get; }

        public int UserDataSize { get; }

        public bool IsNull => RawData == null || UserDataSize == 0;

        public byte[] GetRemainingBytes()
        {
            var bytes = new byte[UserDataSize];
            if (UserDataSize > 0)
                Buffer.BlockCopy(RawData, UserDataOffset, bytes, 0, UserDataSize);
            return bytes;
        }
    }

    /// <summary>A peer asking to connect; it is taken only when its key is the one given.</summary>
    public class ConnectionRequest
    {
        private readonly NetManager _manager;
        private readonly string _key;
        private int _answered;

        internal ConnectionRequest(NetManager manager, IPEndPoint remoteEndPoint, string key)
        {
            _manager = manager;
            RemoteEndPoint = remoteEndPoint;
            _key = key;
        }

        public IPEndPoint RemoteEndPoint { get; }

        public NetPeer AcceptIfKey(string key)
        {
            if (Interlocked.Exchange(ref _answered, 1) != 0)
                return null;
            if (key != _key)
            {
                _manager.Reject(RemoteEndPoint);
                return null;
            }
            return _manager.Accept(RemoteEndPoint);
        }

        public NetPeer Accept()
        {
            return Interlocked.Exchange(ref _answered, 1) != 0 ? null : _manager.Accept(RemoteEndPoint);
        }

        public void Reject()
        {
            if (Interlocked.Exchange(ref _answered, 1) == 0)
                _manager.Reject(RemoteEndPoint);
        }
    }

    /// <summary>The other end of a link.</summary>
    public class NetPeer
    {
        internal readonly object Sync = new object();
        internal readonly Dictionary<int, Outgoing> Unacknowledged = new Dictionary<int, Outgoing>();
        internal readonly SortedDictionary<int, Tuple<int, byte[]>> Early = new SortedDictionary<int, Tuple<int, byte[]>>();
        internal int NextSequence;
        internal int ExpectedSequence;
        internal int ConnectAttempts;
        internal DateTime LastConnectAttempt = DateTime.MinValue;
        internal DateTime LastHeard = DateTime.UtcNow;
        internal DateTime LastPing = DateTime.UtcNow;
        private readonly NetManager _manager;

        internal NetPeer(NetManager manager, IPEndPoint endPoint, ConnectionState state)
        {
            _manager = manager;
            EndPoint = endPoint;
            ConnectionState = state;
        }

        public IPEndPoint EndPoint { get; }

        public ConnectionState ConnectionState { get; internal set; }

        public void Send(byte[] data, DeliveryMethod deliveryMethod)
        {
            SendWithDeliveryEvent(data, 0, deliveryMethod, null);
        }

        /// <summary>Sends the data on a channel; once the other end has it, the listener's DeliveryEvent gets userData.</summary>
        public void SendWithDeliveryEvent(byte[] data, int channelNumber, DeliveryMethod deliveryMethod, object userData)
        {
            if (ConnectionState != ConnectionState.Connected)
                throw new InvalidOperationException("Peer is not connected");
            Outgoing outgoing;
            lock (Sync)
            {
                var sequence = NextSequence++;
                var packet = new byte[9 + data.Length];
                packet[0] = NetManager.DataPacket;
                BitConverter.GetBytes(sequence).CopyTo(packet, 1);
                BitConverter.GetBytes(channelNumber).CopyTo(packet, 5);
                Buffer.BlockCopy(data, 0, packet, 9, data.Length);
                outgoing = new Outgoing { Packet = packet, UserData = userData, SentAt = DateTime.UtcNow };
                Unacknowledged[sequence] = outgoing;
            }
            _manager.SendRaw(outgoing.Packet, EndPoint);
        }

        public void Disconnect()
        {
            _manager.DisconnectPeer(this, new byte[0], 0, 0);
        }

        internal class Outgoing
        {
            public byte[] Packet;
            public object UserData;
            public DateTime SentAt;
        }
    }

    /// <summary>The listener whose events NetManager.PollEvents raises.</summary>
    public class EventBasedNetListener
    {
        public delegate void OnPeerConnected(NetPeer peer);

        public delegate void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo);

        public delegate void OnNetworkReceive(NetPeer peer, NetPacketReader reader, DeliveryMethod deliveryMethod);

        public delegate void OnConnectionRequest(ConnectionRequest request);

        public delegate void OnDeliveryEvent(NetPeer peer, object userData);

        public event OnPeerConnected PeerConnectedEvent;

        public event OnPeerDisconnected PeerDisconnectedEvent;

        public event OnNetworkReceive NetworkReceiveEvent;

        public event OnConnectionRequest ConnectionRequestEvent;

        public event OnDeliveryEvent DeliveryEvent;

        internal void RaisePeerConnected(NetPeer peer) => PeerConnectedEvent?.Invoke(peer);

        internal void RaisePeerDisconnected(NetPeer peer, DisconnectInfo info) => PeerDisconnectedEvent?.Invoke(peer, info);

        internal void RaiseNetworkReceive(NetPeer peer, NetPacketReader reader, DeliveryMethod method) => NetworkReceiveEvent?.Invoke(peer, reader, method);

        internal void RaiseConnectionRequest(ConnectionRequest request) => ConnectionRequestEvent?.Invoke(request);

        internal void RaiseDelivery(NetPeer peer, object userData) => DeliveryEvent?.Invoke(peer, userData);
    }

    /// <summary>
    /// One UDP socket and its peers. Start binds the socket; packets are read once the first Connect is made (until then
    /// the socket is free for a NAT handshake on it). Every packet passes the extra packet layer both ways.
    /// </summary>
    public class NetManager
    {
        internal const byte ConnectPacket = 1;
        internal const byte AcceptPacket = 2;
        internal const byte DataPacket = 3;
        internal const byte AckPacket = 4;
        internal const byte DisconnectPacket = 5;
        internal const byte PingPacket = 6;

        private const int ResendDelayMs = 100;
        private const int PingIntervalMs = 1000;

        private readonly EventBasedNetListener _listener;
        private readonly ConcurrentDictionary<IPEndPoint, NetPeer> _peers = new ConcurrentDictionary<IPEndPoint, NetPeer>();
        private readonly ConcurrentDictionary<IPEndPoint, string> _connectKeys = new ConcurrentDictionary<IPEndPoint, string>();
        private readonly ConcurrentDictionary<IPEndPoint, bool> _pendingRequests = new ConcurrentDictionary<IPEndPoint, bool>();
        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private volatile bool _running;
        private int _receiving;

        public NetManager(EventBasedNetListener listener, PacketLayerBase extraPacketLayer = null)
        {
            _listener = listener;
            ExtraPacketLayer = extraPacketLayer;
        }

        public PacketLayerBase ExtraPacketLayer { get; set; }

        public int ChannelsCount { get; set; } = 1;

        public int ReconnectDelay { get; set; } = 500;

        public int MaxConnectAttempts { get; set; } = 10;

        public int DisconnectTimeout { get; set; } = 5000;

        public Socket Socket { get; private set; }

        public bool IsRunning => _running;

        public int LocalPort => ((IPEndPoint)Socket.LocalEndPoint).Port;

        public bool Start()
        {
            return Start(0);
        }

        public bool Start(int port)
        {
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Socket.Bind(new IPEndPoint(IPAddress.Any, port));
            _running = true;
            return true;
        }

        public void Stop()
        {
            _running = false;
            Socket?.Close();
        }

        /// <summary>Dials the end point with the key every ReconnectDelay ms, MaxConnectAttempts times at most.</summary>
        public NetPeer Connect(IPEndPoint target, string key)
        {
            StartReceiving();
            _connectKeys[target] = key;
            var peer = _peers.GetOrAdd(target, ep => new NetPeer(this, ep, ConnectionState.Outgoing));
            return peer;
        }

        public void PollEvents()
        {
            while (_events.TryDequeue(out var raise))
                raise();
        }

        public void DisconnectAll()
        {
            DisconnectAll(new byte[0], 0, 0);
        }

        /// <summary>Closes every peer, sending each the data given.</summary>
        public void DisconnectAll(byte[] data, int start, int count)
        {
            foreach (var peer in _peers.Values)
                DisconnectPeer(peer, data, start, count);
        }

        internal void DisconnectPeer(NetPeer peer, byte[] data, int start, int count)
        {
            if (!_peers.TryRemove(peer.EndPoint, out _))
                return;
            var wasConnected = peer.ConnectionState == ConnectionState.Connected;
            peer.ConnectionState = ConnectionState.Disconnected;
            if (!wasConnected)
                return;
            var packet = new byte[1 + count];
            packet[0] = DisconnectPacket;
            Buffer.BlockCopy(data, start, packet, 1, count);
            // The close is not acknowledged: it is sent three times.
            for (var i = 0; i < 3; i++)
                SendRaw(packet, peer.EndPoint);
            Enqueue(() => _listener.RaisePeerDisconnected(peer, new DisconnectInfo { Reason = DisconnectReason.DisconnectPeerCalled, AdditionalData = new NetPacketReader(null, 0, 0) }));
        }

        internal NetPeer Accept(IPEndPoint endPoint)
        {
            _pendingRequests.TryRemove(endPoint, out _);
            var peer = _peers.GetOrAdd(endPoint, ep => new NetPeer(this, ep, ConnectionState.Outgoing));
            SendRaw(new[] { AcceptPacket }, endPoint);
            SetConnected(peer);
            return peer;
        }

        internal void Reject(IPEndPoint endPoint)
        {
            _pendingRequests.TryRemove(endPoint, out _);
        }

        internal void SendRaw(byte[] packet, IPEndPoint endPoint)
        {
            var data = packet;
            var length = packet.Length;
            if (ExtraPacketLayer != null)
            {
                data = (byte[])packet.Clone();
                ExtraPacketLayer.ProcessOutBoundPacket(ref data, ref length);
            }
            try
            {
                Socket.SendTo(data, 0, length, SocketFlags.None, endPoint);
            }
            catch (SocketException)
            {
                // An unreachable end point reads as silence: the dial or the resends give up in time.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Enqueue(Action raise)
        {
            _events.Enqueue(raise);
        }

        private void SetConnected(NetPeer peer)
        {
            lock (peer.Sync)
            {
                if (peer.ConnectionState != ConnectionState.Outgoing)
                    return;
                peer.ConnectionState = ConnectionState.Connected;
                peer.LastHeard = DateTime.UtcNow;
            }
            Enqueue(() => _listener.RaisePeerConnected(peer));
        }

        private void StartReceiving()
        {
            if (Interlocked.Exchange(ref _receiving, 1) != 0)
                return;
            new Thread(ReceiveLoop) { IsBackground = true, Name = "NetManager receive" }.Start();
            new Thread(LogicLoop) { IsBackground = true, Name = "NetManager logic" }.Start();
        }

        private void ReceiveLoop()
        {
            var buffer = new byte[65536];
            while (_running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = Socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                var data = new byte[length];
                Buffer.BlockCopy(buffer, 0, data, 0, length);
                if (ExtraPacketLayer != null)
                    ExtraPacketLayer.ProcessInboundPacket(ref data, ref length);
                if (length > 0)
                    Handle(data, length, (IPEndPoint)from);
            }
        }

        private void Handle(byte[] data, int length, IPEndPoint from)
        {
            _peers.TryGetValue(from, out var peer);
            if (peer != null)
                peer.LastHeard = DateTime.UtcNow;
            switch (data[0])
            {
                case ConnectPacket:
                    var key = Encoding.UTF8.GetString(data, 1, length - 1);
                    if (peer != null && peer.ConnectionState == ConnectionState.Outgoing && _connectKeys.TryGetValue(from, out var ownKey) && ownKey == key)
                    {
                        // Both ends dialled each other: the link stands.
                        SendRaw(new[] { AcceptPacket }, from);
                        SetConnected(peer);
                    }
                    else if (peer != null && peer.ConnectionState == ConnectionState.Connected)
                        SendRaw(new[] { AcceptPacket }, from);
                    else if (peer == null && _pendingRequests.TryAdd(from, true))
                    {
                        var request = new ConnectionRequest(this, from, key);
                        Enqueue(() => _listener.RaiseConnectionRequest(request));
                    }
                    break;
                case AcceptPacket:
                    if (peer != null)
                        SetConnected(peer);
                    break;
                case DataPacket:
                    if (peer == null || peer.ConnectionState != ConnectionState.Connected || length < 9)
                        break;
                    var sequence = BitConverter.ToInt32(data, 1);
                    var ack = new byte[5];
                    ack[0] = AckPacket;
                    BitConverter.GetBytes(sequence).CopyTo(ack, 1);
                    SendRaw(ack, from);
                    var ready = new List<byte[]>();
                    lock (peer.Sync)
                    {
                        if (sequence < peer.ExpectedSequence)
                            break;
                        var payload = new byte[length - 9];
                        Buffer.BlockCopy(data, 9, payload, 0, payload.Length);
                        peer.Early[sequence] = Tuple.Create(BitConverter.ToInt32(data, 5), payload);
                        while (peer.Early.TryGetValue(peer.ExpectedSequence, out var next))
                        {
                            peer.Early.Remove(peer.ExpectedSequence);
                            peer.ExpectedSequence++;
                            ready.Add(next.Item2);
                        }
                    }
                    foreach (var message in ready)
                    {
                        var reader = new NetPacketReader(message, 0, message.Length);
                        Enqueue(() => _listener.RaiseNetworkReceive(peer, reader, DeliveryMethod.ReliableOrdered));
                    }
                    break;
                case AckPacket:
                    if (peer == null || length < 5)
                        break;
                    NetPeer.Outgoing delivered;
                    lock (peer.Sync)
                    {
                        var acknowledged = BitConverter.ToInt32(data, 1);
                        if (!peer.Unacknowledged.TryGetValue(acknowledged, out delivered))
                            break;
                        peer.Unacknowledged.Remove(acknowledged);
                    }
                    if (delivered.UserData != null)
                        Enqueue(() => _listener.RaiseDelivery(peer, delivered.UserData));
                    break;
                case DisconnectPacket:
                    if (peer == null || !_peers.TryRemove(from, out _))
                        break;
                    var wasConnected = peer.ConnectionState == ConnectionState.Connected;
                    peer.ConnectionState = ConnectionState.Disconnected;
                    if (wasConnected)
                    {
                        var info = new DisconnectInfo { Reason = DisconnectReason.RemoteConnectionClose, AdditionalData = new NetPacketReader(data, 1, length - 1) };
                        Enqueue(() => _listener.RaisePeerDisconnected(peer, info));
                    }
                    break;
            }
        }

        private void LogicLoop()
        {
            while (_running)
            {
                var now = DateTime.UtcNow;
                foreach (var peer in _peers.Values)
                {
                    if (peer.ConnectionState == ConnectionState.Outgoing && _connectKeys.TryGetValue(peer.EndPoint, out var key))
                    {
                        if ((now - peer.LastConnectAttempt).TotalMilliseconds < ReconnectDelay)
                            continue;
                        if (peer.ConnectAttempts >= MaxConnectAttempts)
                        {
                            if (_peers.TryRemove(peer.EndPoint, out _))
                            {
                                peer.ConnectionState = ConnectionState.Disconnected;
                                Enqueue(() => _listener.RaisePeerDisconnected(peer, new DisconnectInfo { Reason = DisconnectReason.ConnectionFailed, AdditionalData = new NetPacketReader(null, 0, 0) }));
                            }
                            continue;
                        }
                        peer.ConnectAttempts++;
                        peer.LastConnectAttempt = now;
                        var keyBytes = Encoding.UTF8.GetBytes(key);
                        var packet = new byte[1 + keyBytes.Length];
                        packet[0] = ConnectPacket;
                        keyBytes.CopyTo(packet, 1);
                        SendRaw(packet, peer.EndPoint);
                    }
                    else if (peer.ConnectionState == ConnectionState.Connected)
                    {
                        if ((now - peer.LastHeard).TotalMilliseconds > DisconnectTimeout)
                        {
                            if (_peers.TryRemove(peer.EndPoint, out _))
                            {
                                peer.ConnectionState = ConnectionState.Disconnected;
                                Enqueue(() => _listener.RaisePeerDisconnected(peer, new DisconnectInfo { Reason = DisconnectReason.Timeout, AdditionalData = new NetPacketReader(null, 0, 0) }));
                            }
                            continue;
                        }
                        List<byte[]> resend;
                        lock (peer.Sync)
                        {
                            resend = new List<byte[]>();
                            foreach (var outgoing in peer.Unacknowledged.Values)
                            {
                                if ((now - outgoing.SentAt).TotalMilliseconds < ResendDelayMs)
                                    continue;
                                outgoing.SentAt = now;
                                resend.Add(outgoing.Packet);
                            }
                        }
                        foreach (var packet in resend)
                            SendRaw(packet, peer.EndPoint);
                        if ((now - peer.LastPing).TotalMilliseconds >= PingIntervalMs)
                        {
                            peer.LastPing = now;
                            SendRaw(new[] { PingPacket }, peer.EndPoint);
                        }
                    }
                }
                Thread.Sleep(20);
            }
        }
    }
}

namespace LiteNetLib.Layers
{
    /// <summary>Changes every packet on its way out and back in.</summary>
    public abstract class PacketLayerBase
    {
        public abstract void ProcessInboundPacket(ref byte[] data, ref int length);

        public abstract void ProcessOutBoundPacket(ref byte[] data, ref int length);
    }

    /// <summary>XORs every packet with the key (cyclically).</summary>
    public class XorEncryptLayer : PacketLayerBase
    {
        private readonly byte[] _key;

        public XorEncryptLayer(byte[] key)
        {
            _key = key == null || key.Length == 0 ? new byte[] { 0 } : (byte[])key.Clone();
        }

        public XorEncryptLayer(string key) : this(Encoding.UTF8.GetBytes(key ?? string.Empty))
        {
        }

        public override void ProcessInboundPacket(ref byte[] data, ref int length)
        {
            Xor(data, length);
        }

        public override void ProcessOutBoundPacket(ref byte[] data, ref int length)
        {
            Xor(data, length);
        }

        private void Xor(byte[] data, int length)
        {
            for (var i = 0; i < length; i++)
                data[i] ^= _key[i % _key.Length];
        }
    }
}
