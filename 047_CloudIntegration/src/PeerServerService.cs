/*
 * Accepts incoming peer connections and runs one network worker for each initialize request a peer
 * sends. ConnectPeerAsync opens a session through the registry and hooks its message and
 * disconnect events. OnMessageReceived turns an InitializeRequestPeerMessage into a read stream
 * and a frame adapter and starts a worker tagged PeerServer. Workers are tracked per peer in
 * _allNetworkWorkers, a map shared by all handlers, and each list is locked on every change. A
 * completed worker is dropped from its list; a disconnected peer is closed and removed, each
 * remaining worker is pushed to NetworkWorkerManager, and then the peer's events are unhooked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.CloudIntegration.PeerToPeer;
using Gardalor.Config;

internal class PeerServerService : Gardalor.IService, IMobileRegistry
{
    private const string ServerPeerTag = "PeerServer";

    private readonly IGisRegistry _peerServer;
    /// <summary>
    /// Read each time a worker starts, so a worker started before SetWorkerObserver gets whatever
    /// value was set then, initially null.
    /// </summary>
    private IWorkerObserver _workerObserver;

    private readonly IAuthorizator _authorizator;

    private readonly ProxyConnectionChecker _externalProxyConnectionParametersChecker;
    private readonly DisabledFeaturesProvider _multiServerDisabledFeaturesInfoProvider;

    /// <summary>
    /// This registry and the limiter below are shared by every worker this service starts, across
    /// all peers.
    /// </summary>
    private readonly PeerWorkerRegistry _networkWorkerRegistry = new PeerWorkerRegistry();

    private readonly ConcurrencyLimiter _concurrencyLimiter = new ConcurrencyLimiter(true, 0);

    /// <summary>
    /// Maps each peer to its live workers; a peer gets an entry only when its first initialize
    /// request arrives, and each list is guarded by locking on the list itself.
    /// </summary>
    private readonly ConcurrentDictionary<IPeerConnection, List<INetworkWorker>> _allNetworkWorkers = new ConcurrentDictionary<IPeerConnection, List<INetworkWorker>>();

    public PeerServerService(IGisRegistry serverPeerManager
        , IAuthorizator authorizator
        , ProxyConnectionChecker externalProxyConnectionParametersChecker
        , DisabledFeaturesProvider multiServerDisabledFeaturesInfoProvider)
    {
        _peerServer = serverPeerManager;
        _authorizator = authorizator;
        _externalProxyConnectionParametersChecker = externalProxyConnectionParametersChecker;
        _multiServerDisabledFeaturesInfoProvider = multiServerDisabledFeaturesInfoProvider;
    }

    public void SetWorkerObserver(IWorkerObserver observer)
    {
        _workerObserver = observer;
    }

    public async Task<IPeerConnection> ConnectPeerAsync(IPEndPoint clientInternalEndPoint, IPEndPoint clientExternalEndPoint, EncryptionInfo localEncryptionInfo, ServerConnectionDelayInfo delayInfo)
    {
        if (_allNetworkWorkers.Keys.Any(p => p.RemoteEndPoint.Equals(clientInternalEndPoint) || p.RemoteEndPoint.Equals(clientExternalEndPoint)))
        {
            throw new PeerConnectionException("Peer with same client end point exist:"
                + String.Format("clientInternalEndPoint={0},", clientInternalEndPoint)
                + String.Format("clientExternalEndPoint={0}", clientExternalEndPoint));
        }

        var session = await _peerServer.ConnectPeerAsync(clientInternalEndPoint, clientExternalEndPoint, localEncryptionInfo, delayInfo);

        // Both handlers are removed again in DisposeServerPeer.
        session.MessageReceived += OnMessageReceived;
        session.PeerDisconnected += OnPeerDisconnected;

        return session;
    }

    public void DisconnectAll(PeerCloseStatusCode closeStatusCode)
    {
        // ConcurrentDictionary.Keys is a snapshot, so DisposeServerPeer can remove entries while
        // this loop runs.
        foreach (var peer in _allNetworkWorkers.Keys)
        {
            DisposeServerPeer(peer, closeStatusCode);
        }
    }

    private void OnPeerDisconnected(object sender, PeerDisconnectedEventArgs e)
    {
        var serverPeer = sender as IPeerConnection;
        if (serverPeer == null)
        {
            Loggers.PeerToPeerLogger.LogError("OnPeerDisconnected cast sender to IPeer failed");
            return;
        }

        DisposeServerPeer(serverPeer, e.CloseStatusCode);
    }

    private void DisposeServerPeer(IPeerConnection serverPeer, PeerCloseStatusCode closeStatusCode)
    {
        List<INetworkWorker> clientSessionNetworkWorkers;

        // A peer without an entry, one that never sent an initialize request, is not closed or
        // unhooked here.
        if (!_allNetworkWorkers.TryGetValue(serverPeer, out clientSessionNetworkWorkers))
        {
            return;
        }

        serverPeer.Close(closeStatusCode);

        List<INetworkWorker> removedClientSessionNetworkWorkers;
        // If two callers dispose the same peer at once, only one TryRemove succeeds, so the
        // workers are stopped once.
        if (!_allNetworkWorkers.TryRemove(serverPeer, out removedClientSessionNetworkWorkers))
        {
            return;
        }
        List<INetworkWorker> workersToStop;
        lock (removedClientSessionNetworkWorkers)
        {
            // Copying under the lock lets the loop run without holding it, while
            // CompleteAsyncHandler may still lock the same list.
            workersToStop = removedClientSessionNetworkWorkers.ToList();
        }
        foreach (var networkWorker in workersToStop)
        {
            try
            {
                // A failure for one worker is logged and the loop goes on with the rest; if
                // PushInWorker throws, that worker's CompleteAsync handler stays attached.
                NetworkWorkerManager.GetInstance().PushInWorker(networkWorker);
                networkWorker.CompleteAsync -= CompleteAsyncHandler;
            }
            catch (Exception ex)
            {
                Loggers.PeerToPeerLogger.LogException(ex, "Stopping of network worker completed with error");
            }
        }

        serverPeer.MessageReceived -= OnMessageReceived;
        serverPeer.PeerDisconnected -= OnPeerDisconnected;
    }

    private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        var serverPeer = sender as IPeerConnection;
        if (serverPeer == null)
        {
            Loggers.PeerToPeerLogger.LogError("OnMessageReceived cast sender to IPeer failed");
            return;
        }

        var peerMessage = e.Message;

        var peerInitializeMessage = peerMessage as InitializeRequestPeerMessage;

        // Any other message type is ignored here; only initialize requests start a worker.
        if (peerInitializeMessage == null)
            return;

        // The request data gets the peer's actual remote end point, replacing whatever arrived in
        // the message.
        peerInitializeMessage.PeerRequestData.RemoteEndPoint = serverPeer.RemoteEndPoint;

        // The buffer arguments work out to 16,777,216 (1024 * 1024 * 16) and 524,288 (512 * 1024).
        var inputStream = new PeerReadStream(StreamBufferFactory.Create(1024L * 1024 * 16, 512 * 1024), serverPeer, peerMessage.ChannelId,
            peerMessage.RequestId)
        {
            ReadTimeout = 60000
        };

        var peerDuplexTunnelInfo = new PeerDuplexTunnelInfo(serverPeer, peerMessage.ChannelId,
            peerMessage.RequestId);

        var peerInputStreamInfo = new PeerRequestReader(inputStream, peerInitializeMessage.PeerRequestData);

        var peerOutputStreamInfo = new PeerFrameAdapter(peerDuplexTunnelInfo);

        // Reader and frame adapter are built on the same peer, channel id and request id, pairing
        // the input and output of one request.
        var peerDuplexTunnelAndStreamCombiner = new NetworkWorkerSetup(peerInputStreamInfo, peerOutputStreamInfo, NetworkType.P2P);

        var newNetworkWorker = NetworkWorkerManager.GetInstance().StartNetworkWorker(ServerPeerTag,
            peerDuplexTunnelAndStreamCombiner, _workerObserver, _networkWorkerRegistry, _authorizator,
            _concurrencyLimiter, _externalProxyConnectionParametersChecker, _multiServerDisabledFeaturesInfoProvider,
            string.Empty);

        // GetOrAdd creates the list on the peer's first initialize request; later requests add to
        // the same list.
        var peerNetworkWorkers = _allNetworkWorkers.GetOrAdd(serverPeer, key => new List<INetworkWorker>());
        lock (peerNetworkWorkers)
        {
            peerNetworkWorkers.Add(newNetworkWorker);
        }

        // Subscribed after the worker is started and listed; CompleteAsyncHandler takes it out of
        // the list again.
        newNetworkWorker.CompleteAsync += CompleteAsyncHandler;
    }

    private void CompleteAsyncHandler(object sender, EventArgs e)
    {
        var worker = sender as INetworkWorker;

        if (worker == null)
            return;

        // Every peer's list is scanned, since only the worker is known here; TryGetValue fails if
        // the peer was removed meanwhile, and that peer is skipped.
        foreach (var workers in _allNetworkWorkers.Keys)
        {
            List<INetworkWorker> networkWorkers;
            if (!_allNetworkWorkers.TryGetValue(workers, out networkWorkers))
                continue;

            lock (networkWorkers)
            {
                if (networkWorkers.Contains(worker))
                {
                    networkWorkers.Remove(worker);

                    // A worker is added to exactly one list, so the search stops at the first
                    // match; leaving the lock block releases the lock.
                    break;
                }
            }
        }
        // Unhooked even when no list held the worker, such as after DisposeServerPeer removed its
        // peer.
        worker.CompleteAsync -= CompleteAsyncHandler;
    }
}
