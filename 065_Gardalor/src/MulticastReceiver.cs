/*
 * Receives video frames over UDP multicast for one channel and stream type, and keeps the
 * multicast session registered with the channel's server. Initialize must run before TryOpen,
 * because TryOpen joins the group and binds using the endpoints Initialize builds, and the server
 * lookup needs the config reader that Initialize stores. TryOpen and AcceptsFrames test the group
 * with one blocking receive. ReceiveFrame reads datagrams into a shared buffer and feeds them to a
 * packet group queue until a full group is available, then reassembles it and deserializes one
 * frame. Keep-alive and exit requests carry the same per-instance session id, and _IsWorking
 * records whether the last open or receive produced data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.CameraStreams;
using Gardalor.Network;
using Gardalor.RealTimeFrameProviding;

public class MulticastReceiver : IConnectionStrategy
{
    /// <summary>
    /// Used when the debug setting for the receive buffer is 0; 0x400000 is 4,194,304 bytes.
    /// </summary>
    private const int DefaultReceiveBufferSize = 0x400000;
    /// <summary>
    /// Created once per instance and sent with every keep-alive and exit request, so all of this
    /// receiver's requests name the same session.
    /// </summary>
    private readonly Guid _sessionId;
    private readonly Guid _channelId;
    private readonly StreamTypes _streamType;
    private readonly PacketReassembler _packetReassembler;
    private readonly IMcLogger _mcLogger;
    private readonly PacketGroupQueue _packetGroupQueue;
    private readonly IBytesMemoryManager _bytesMemoryManager;
    private readonly ThrottleGate _keepAliveTimeWatcher;
    private readonly ThrottleGate _lastSuccessReceivedWatcher;
    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;
    private readonly int _mcastReceiveBufferSize;
    private Socket _mcastReceiveSocket;
    private EndPoint _mcastReceiveEndPoint;
    private EndPoint _mcastReceiveEndPointWithAddress;
    /// <summary>
    /// Volatile so that IsConnected, which may run on another thread, sees the latest value written
    /// by open, receive or close.
    /// </summary>
    private volatile bool _IsWorking;
    private IMultiServerConfigReader _multiServerConfigReader;
    public const int ReceiveTimeoutMs = 0x7d0;
    public const int KeepAliveIntervalMs = 9000;
    private readonly FrameDeserializer _frameDeserializer = new FrameDeserializer();
    /// <summary>
    /// One receive buffer serves both the probe in TryOpen and every receive in ReceiveFrame; each
    /// datagram is passed to the memory manager before the next receive overwrites it.
    /// </summary>
    private readonly byte[] _buffer = new byte[0xfde8];

    public MulticastReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        this._conParams = conParams;
        this._subParams = subParams;
        this._sessionId = Guid.NewGuid();
        this._mcLogger = ErrorLogger.CreateMcLogger("MulticastAnalytics");
        this._channelId = conParams.Id;
        this._streamType = subParams.StreamType;
        // Fails early when multicast is disabled or no group address is set, so Initialize can
        // rely on a group string being present when it parses it.
        if (!conParams.IsMulticast || string.IsNullOrEmpty(conParams.MulticastGroup))
        {
            throw new GardalorException("Невозможно установить мультикаст соединение так как передача по мультикаст выключена или не задан адрес группы.");
        }
        this._bytesMemoryManager = RawPacketsPool.CreateMemoryPool(0x1000000L, 0x80000);
        this._packetReassembler = new PacketReassembler(this._bytesMemoryManager, 0x578);
        this._packetGroupQueue = new PacketGroupQueue(25);
        this._keepAliveTimeWatcher = new ThrottleGate(KeepAliveIntervalMs);
        this._lastSuccessReceivedWatcher = new ThrottleGate(ReceiveTimeoutMs);
        this._mcastReceiveBufferSize = Gardalor.DebugParams.Instance.DebugVisualizationParams.MulticastReceiveBufferSizeInBytes;
        // A configured size of 0 means the setting is absent, so the default applies.
        if (this._mcastReceiveBufferSize == 0)
        {
            this._mcastReceiveBufferSize = DefaultReceiveBufferSize;
        }
    }

    public bool TryOpen()
    {
        // Reopening discards any previous socket and marks the receiver as not working until the
        // probe below succeeds.
        this._IsWorking = false;
        if (this._mcastReceiveSocket != null)
        {
            this._mcastReceiveSocket.Close();
        }
        // Forced, so the server hears about this session before the join, whatever the keep-alive
        // interval says.
        this.KeepAliveInMcServers(true);
        this._mcastReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) {
            ReceiveTimeout = 0x7d0,
            ReceiveBufferSize = this._mcastReceiveBufferSize
        };
        // Joins the group held in _mcastReceiveEndPointWithAddress on any local interface; that
        // endpoint stays null until Initialize has run.
        this._mcastReceiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(((System.Net.IPEndPoint) this._mcastReceiveEndPointWithAddress).Address, System.Net.IPAddress.Any));
        // Set before Bind, which is where it takes effect, so other sockets can share the port.
        this._mcastReceiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        this._mcastReceiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, this._mcastReceiveBufferSize);
        try
        {
            // Binds to any local address on the multicast port; a failure is logged and returned
            // as false without rethrowing.
            this._mcastReceiveSocket.Bind(this._mcastReceiveEndPoint);
        }
        catch (Exception exception)
        {
            this._mcLogger.LogException(exception, "Не удалось подключиться к группе multicast.");
            return false;
        }
        // Waits 200 ms after binding before the probe; the probe itself then blocks for up to the
        // 2000 ms receive timeout.
        Thread.Sleep(200);
        try
        {
            // Probe only: the datagram read here is not queued and only shows that data is
            // flowing. A timeout throws SocketException, which falls through to the "no data" log
            // and a false result.
            if (this._mcastReceiveSocket.Receive(this._buffer) > 0)
            {
                this._IsWorking = true;
                return true;
            }
        }
        catch (SocketException)
        {
        }
        this._mcLogger.LogInfo("В группе multicast нет данных.");
        return false;
    }

    public void Close()
    {
        // Closes the socket locally, then asks the server to end this session; when no server is
        // found for the channel, only the local close happens.
        this._IsWorking = false;
        if (this._mcastReceiveSocket != null)
        {
            this._mcastReceiveSocket.Close();
        }
        ServerUrls urls;
        if (this.TryGetServerUrls(out urls))
        {
            CommandServerFacade.ExecuteCommand(new ExitMulticastRequest(urls, this._channelId, NetworkProtocolProvider.CurrentUser.GetAuthInfo(), this._streamType, this._sessionId));
        }
    }

    public string GetSourceAddress()
    {
        System.Net.IPEndPoint endPoint = (System.Net.IPEndPoint) this._mcastReceiveEndPointWithAddress;
        return string.Format("{0}:{1}", endPoint.Address, endPoint.Port);
    }

    public RawFrameWrapper ReceiveFrame()
    {
        PacketGroup rawFrameWithParams = null;
        try
        {
            // Sends a keep-alive only when 9000 ms have passed since the last one.
            this.KeepAliveInMcServers(false);
            // Restarts the 2000 ms window within which a complete packet group must arrive.
            this._lastSuccessReceivedWatcher.Start();
            while ((rawFrameWithParams == null) && !this._lastSuccessReceivedWatcher.HasTimedOut())
            {
                // Blocks for up to the socket's 2000 ms ReceiveTimeout; a timeout throws
                // SocketException, which ends the loop without a group.
                int bytesReceivedCount = this._mcastReceiveSocket.Receive(this._buffer);
                this._packetGroupQueue.AddPacket(this._bytesMemoryManager.CreateReferencedBytesFrom(this._buffer, 0, bytesReceivedCount));
                // Returns null until the queue holds a complete group, so one frame usually takes
                // several datagrams.
                rawFrameWithParams = this._packetGroupQueue.DequeueCompleteGroup();
            }
        }
        catch (SocketException exception)
        {
            this._mcLogger.LogInfo("Не было получено ни одного пакета данных за время таймаута: " + exception.Message);
        }
        // A single window without a complete group is enough for IsConnected to report the
        // receiver as disconnected.
        this._IsWorking = rawFrameWithParams != null;
        if (!this._IsWorking)
        {
            return null;
        }
        // The payloads are copied out before the group is disposed; the copies are reassembled
        // into byte arrays and disposed once those arrays exist.
        IReferencedBytes[] referencedRawFrame = rawFrameWithParams.GetPayloadCopies();
        rawFrameWithParams.Dispose();
        List<ReusableArray<byte>> byteArrays = this._packetReassembler.ToByteArrays(referencedRawFrame).ToList<ReusableArray<byte>>();
        foreach (IReferencedBytes bytes in referencedRawFrame)
        {
            bytes.Dispose();
        }
        try
        {
            return this._frameDeserializer.Deserialize(byteArrays).FrameWrapper;
        }
        catch (OutOfMemoryException)
        {
            // Out-of-memory reaches the caller, while any other deserialization error is logged
            // and the frame is dropped by returning null.
            throw;
        }
        catch (Exception exception2)
        {
            this._mcLogger.LogException(exception2, "Не удалось десериализовать кадр: " + exception2.Message);
            return null;
        }
    }

    public bool IsConnected()
    {
        return this._IsWorking;
    }

    /// <summary>
    /// Returns true at once if working. Otherwise it opens a fresh socket only to probe it, and on
    /// success closes it again and clears _IsWorking, so a true result does not leave the receiver
    /// connected.
    /// </summary>
    public bool AcceptsFrames()
    {
        if (this.IsConnected())
        {
            return true;
        }
        if (!this.TryOpen())
        {
            return false;
        }
        this._IsWorking = false;
        if (this._mcastReceiveSocket != null)
        {
            this._mcastReceiveSocket.Close();
        }
        return true;
    }

    internal void Initialize(IMultiServerConfigReader multiServerConfigReader, ICameraStreamSettingsProvider cameraStreamSettingsProvider)
    {
        // Both endpoints use the port configured for this stream type. One binds to any local
        // address; the other carries the group address used for membership and by
        // GetSourceAddress. IPAddress.Parse throws if MulticastGroup is not a valid IP address.
        int multicastPort = cameraStreamSettingsProvider.GetMulticastPort(this._subParams.StreamType);
        System.Net.IPAddress groupAddress = System.Net.IPAddress.Parse(this._conParams.MulticastGroup);
        this._mcastReceiveEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, multicastPort);
        this._mcastReceiveEndPointWithAddress = new System.Net.IPEndPoint(groupAddress, multicastPort);
        this._multiServerConfigReader = multiServerConfigReader;
    }

    private void KeepAliveInMcServers(bool forceKeepAlive = false)
    {
        // Force bypasses the interval check. The watcher restarts before the lookup, so a failed
        // lookup or request is not retried until the next interval.
        if (forceKeepAlive || this._keepAliveTimeWatcher.HasTimedOut())
        {
            this._keepAliveTimeWatcher.Start();
            ServerUrls urls;
            if (this.TryGetServerUrls(out urls))
            {
                CommandServerFacade.ExecuteCommand(new KeepAliveMulticastRequest(urls, this._channelId, NetworkProtocolProvider.CurrentUser.GetAuthInfo(), this._streamType, this._sessionId));
            }
        }
    }

    /// <summary>
    /// Returns false with urls null when no server is configured for the channel or when the lookup
    /// throws; the exception is logged and not propagated.
    /// </summary>
    private bool TryGetServerUrls(out ServerUrls urls)
    {
        urls = null;
        try
        {
            SecServer server = this._multiServerConfigReader.FindServerByChannel(this._channelId);
            if (server == null)
            {
                return false;
            }
            NetworkProtocol currentProtocol = NetworkProtocolProvider.GetCurrentProtocol();
            urls = server.GetServerUrls(currentProtocol);
            return true;
        }
        catch (Exception exception)
        {
            this._mcLogger.LogException(exception, string.Format("Cannot find server for multicast request (channelId: {0}", this._channelId));
            return false;
        }
    }
}
