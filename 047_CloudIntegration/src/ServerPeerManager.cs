/*
 * Keeps one peer-to-peer connection per server id, creating it on first request and dropping it
 * once it disconnects. GetOrCreatePeer maps a server URL to an id and blocks the caller while an
 * async path punches NAT on a new socket, asks the cloud service for the server's addresses and
 * encryption data, and starts connecting. Creation then waits on a shared reset event, which the
 * connected and disconnected handlers set, for at most 30 seconds. A timeout causes one retry that
 * asks the server to delay its side of the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LiteNetLib;
using LiteNetLib.Layers;
using Gardalor;
using Gardalor.ClientServer.ClientLib;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.CloudBroker;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.CloudIntegration.PeerToPeer;
using Gardalor.Config;
using Gardalor.Util;
using Gardalor.Util.TaskUtility;

internal class ServerPeerManager : IService, IPeerManager {
    /// <summary>
    /// Delay sent to the server only on the retry attempt; the first attempt sends zero.
    /// </summary>
    private const int ServerConnectionDelayMs = 3000;
    private readonly ISocketHandshaker _socketHandshaker;
    private readonly IPeerConnectionService _peerConnectionService;
    private readonly IMultiServerConfigReader _multiServerConfigReader;
    private readonly CloudCredentialsChangedProcessor _cloudCredentialsChangedProcessor;
    private readonly CloudUserConnectionInformationProvider _cloudUserConnectionInformationProvider;
    private readonly IBytesMemoryManager _bytesMemoryManager;

    /// <summary>
    /// Loaded lazily on the first GetServerId call and not refreshed afterwards.
    /// </summary>
    private SystemServerConnectionInformation _mainServerConnectionInformation;
    private readonly ConcurrentDictionary<Guid, IPeerConnection> _peers = new ConcurrentDictionary<Guid, IPeerConnection>();
    /// <summary>
    /// Shared by all creation attempts. It is reset at the start of each attempt and set by either
    /// handler.
    /// </summary>
    private readonly ManualResetEvent _peerConnectionEvent = new ManualResetEvent(false);
    /// <summary>
    /// Holds a single id, so a disconnect wakes the waiter only when it belongs to the most
    /// recently started attempt.
    /// </summary>
    private Guid _pendingServerId = Guid.Empty;

    public ServerPeerManager(ISocketHandshaker natPuncher, IPeerConnectionService peerClientCloudConnector, IMultiServerConfigReader multiServerConfigReader, CloudCredentialsChangedProcessor cloudCredentialsChangedProcessor, CloudUserConnectionInformationProvider cloudUserConnectionInformationProvider) {
        _socketHandshaker = natPuncher;
        _peerConnectionService = peerClientCloudConnector;
        _multiServerConfigReader = multiServerConfigReader;
        _cloudCredentialsChangedProcessor = cloudCredentialsChangedProcessor;
        _cloudUserConnectionInformationProvider = cloudUserConnectionInformationProvider;
        _bytesMemoryManager = BytesMemoryManagerFactory.Create(0x1000000L, 0x80000);
    }

    public IPeerConnection GetOrCreatePeer(CloudAccountCredentials credentials, string serverUrl) {
        var serverId = GetServerId(serverUrl);
        // ConcurrentDictionary may run the factory more than once for the same key under
        // contention. The factory also writes _peers[serverId] itself before GetOrAdd stores its
        // result.
        return _peers.GetOrAdd(serverId, CreatePeerSynchronously);
        IPeerConnection CreatePeerSynchronously(Guid _) { return TaskLauncher.RunTaskSynchronously(() => CreatePeerAsync(credentials, serverId)); }
    }

    private Guid GetServerId(string serverUrl) {
        if (_mainServerConnectionInformation == null) {
            var connectionInformation = _cloudUserConnectionInformationProvider.GetConnectionInformation();
            _mainServerConnectionInformation = connectionInformation.MainServerConnectionInformation;
        }

        if (_multiServerConfigReader.ConfigExists) {
            var server = FindServerByServerUrlOrDefault(serverUrl);
            return server != null ? server.Id : _mainServerConnectionInformation.SystemServerInformation.ServerGuid;
        }

        return _mainServerConnectionInformation.SystemServerInformation.ServerGuid;
    }

    /// <summary>
    /// A second PeerTimeoutException from the delayed retry propagates to the caller.
    /// </summary>
    private async Task<IPeerConnection> CreatePeerAsync(CloudAccountCredentials credentials, Guid serverId) {
        try {
            return await CreatePeerWithTimeoutAsync(credentials, serverId, false);
        } catch (PeerTimeoutException) {
            return await CreatePeerWithTimeoutAsync(credentials, serverId, true);
        }
    }

    private async Task<IPeerConnection> CreatePeerWithTimeoutAsync(CloudAccountCredentials credentials, Guid serverId, bool delayServerConnection) {
        _pendingServerId = serverId;
        // Resetting before connecting keeps a signal left over from an earlier attempt from
        // counting as this one's result.
        _peerConnectionEvent.Reset();

        try {
            // The entry is stored before waiting so that OnPeerDisconnected can find it by value
            // and remove it.
            _peers[serverId] = await ConnectPeerAsync(credentials, serverId, delayServerConnection);
        } catch (PeerToPeerException peerException) {
            _peerConnectionEvent.Set();
            Loggers.PeerToPeerLogger.LogException(peerException, "Error during create client peer");
            throw;
        } catch (Exception exception) {
            _peerConnectionEvent.Set();
            Loggers.PeerToPeerLogger.LogException(exception, "Error during create client peer");
            throw new PeerConnectionException("Fail create peer connection. See exception", exception);
        }

        // The wait itself is infinite, so this token is its only limit. On cancellation, connected
        // becomes false.
        var cancellation = new CancellationTokenSource(30000);
        bool connected;
        try {
            connected = await _peerConnectionEvent.WaitOneAsync(Timeout.Infinite, cancellation.Token);
        } catch (TaskCanceledException) { connected = false; }
        // A disconnect also sets the event but removes the entry first, so ContainsKey tells a
        // connect apart from a disconnect.
        if (connected && _peers.ContainsKey(serverId))
            return _peers[serverId];
        var timeoutException = new PeerTimeoutException("Fail create peer by timeout");
        Loggers.PeerToPeerLogger.LogException(timeoutException, "Error during create client peer");
        throw timeoutException;
    }

    private async Task<IPeerConnection> ConnectPeerAsync(CloudAccountCredentials credentials, Guid serverId, bool delayServerConnection) {
        var listener = new EventBasedNetListener();
        var netManager = new NetManager(listener, null);
        // Started first so that its socket exists for the handshake. It is stopped if the
        // handshake throws or reports disabled settings.
        netManager.Start();
        PeerConnectionSettings connectionSettings;
        try {
            connectionSettings = await _socketHandshaker.PerformHandshake(netManager.Socket);
        } catch {
            netManager.Stop();
            throw;
        }
        if (!connectionSettings.Enabled) {
            netManager.Stop();
            throw new NatPunchFailedException(string.Format("Failed punch nat for serverId={0}", serverId));
        }
        var channelPool = new ChannelPool(2000);
        var delayInfo = new ServerConnectionDelayInfo() { IsNeedDelayServerConnection = delayServerConnection, DelayServerConnectionMs = delayServerConnection ? ServerConnectionDelayMs : 0 };
        var clientConnectionInfo = new PeerClientConnectionInfo {
            ClientExternalAddress = new AddressInfo(connectionSettings.LocalEndPoint),
            ClientInternalAddress = new AddressInfo(connectionSettings.RemoteEndPoint),
            ServerConnectionDelayInfo = delayInfo
        };

        // The cloud response supplies both the server's endpoints and the key and salt used below.
        var serverConnectionInfoForClient = await _peerConnectionService.GetPeerServerConnectionInfoAsync(credentials, serverId, clientConnectionInfo);
        var encryptionInfo = serverConnectionInfoForClient.EncryptionInfo;
        // The layer must be set before Connect so that every packet, including the first, is
        // XOR-wrapped with the server's key.
        netManager.ExtraPacketLayer = new XorEncryptLayer(encryptionInfo.Key);
        var packetSerializer = new PeerPacketSerializer(_bytesMemoryManager, encryptionInfo.EncryptionSalt);
        var connection = new PeerToPeerConnection(netManager, listener, channelPool, packetSerializer, connectionSettings.RemoteEndPoint, connectionSettings.LocalEndPoint);
        var serverConnectionInfo = serverConnectionInfoForClient.ServerConnectionInfo;
        var serverExternalEndPoint = serverConnectionInfo.ServerExternalAddress.GetEndPoint();
        var serverInternalEndPoint = serverConnectionInfo.ServerInternalAddress.GetEndPoint();
        // Handlers are attached before Connect so that an early connect or disconnect is not
        // missed.
        connection.PeerDisconnected += OnPeerDisconnected;
        connection.PeerConnected += OnPeerConnected;
        connection.Connect(serverInternalEndPoint, serverExternalEndPoint);
        return connection;
    }

    private SecServer FindServerByServerUrlOrDefault(string serverUrl) {
        // Uri supplies the scheme's default port when the URL omits one, e.g. 443 for https. Host
        // comparison is an exact string match against server.Ip.
        var uri = new Uri(serverUrl);
        var host = uri.Host;
        var port = uri.Port;
        foreach (var server in _multiServerConfigReader.Servers) {
            var hostMatches = server.Ip == host;
            var portMatches = server.Port == port || server.SslPort == port;
            if (hostMatches & portMatches)
                return server;
        }
        return null;
    }

    /// <summary>
    /// First throws if the sender is no longer in _peers. Like any other failure here, that
    /// exception is caught and only logged. The peer's handlers are detached so it raises nothing
    /// further into this manager.
    /// </summary>
    private void OnPeerDisconnected(object sender, PeerDisconnectedEventArgs e) {
        try {
            var disconnectedPeer = (IPeerConnection)sender;
            var pair = _peers.First(x => x.Value.Equals(disconnectedPeer));
            var key = pair.Key;
            IPeerConnection removedPeer;
            _peers.TryRemove(key, out removedPeer);
            removedPeer.PeerDisconnected -= OnPeerDisconnected;
            removedPeer.PeerConnected -= OnPeerConnected;
            // An unknown-peer-id close notifies the credentials processor.
            if (e.CloseStatusCode == PeerCloseStatusCode.UnknownPeerId)
                _cloudCredentialsChangedProcessor.NotifyConfigChanged();
            // Only a disconnect of the peer being awaited releases the wait, which then sees the
            // missing entry and times out the attempt.
            if (_pendingServerId != key) return;
            _peerConnectionEvent.Set();
        } catch (Exception exception) {
            Loggers.PeerToPeerLogger.LogException(exception, "Error on ProcessPeerDisconnect");
        }
    }

    /// <summary>
    /// Any peer's connect sets the event, whichever server it belongs to.
    /// </summary>
    private void OnPeerConnected(object sender, EventArgs e) { _peerConnectionEvent.Set(); }
}
