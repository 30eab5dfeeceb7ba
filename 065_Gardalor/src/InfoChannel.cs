/*
 * Keeps a long-lived event stream open to one server and raises what it receives as system or
 * channel events. A background thread opens a RequestConnection and reads CoreEvent objects one by
 * one; when the connection fails it reconnects after a 3-second pause. Per-channel subscriptions
 * are merged in a list guarded by its own monitor and sent to the server as SubscribeEventsRequest
 * through a single-worker AsyncExecutor, each request carrying the id of the one before. Start
 * launches the thread or cancels a pending close; SwitchOff schedules CloseChannel, which stops
 * the thread and disposes the executor and the connection. Static members hold the shared
 * CommonConfig and a registry of channels keyed by server id; Initialize sets the config before
 * EstablishInfoChannels or OpenInfoChannels use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Localization;
using InitiatorType = Gardalor.SystemInitiatorTypes;

using Gardalor.Network;

// ReSharper disable once CheckNamespace
public class InfoChannel : ChannelBase
{
    /// <summary>
    /// Static, so Start, CloseChannel and the count check in UnsubscribeEvents are serialized
    /// across every InfoChannel instance, not just this one.
    /// </summary>
    private static readonly object LockObj = new object();
    /// <summary>
    /// Sent to the server by request.SetId and in every SubscribeEventsRequest.
    /// </summary>
    private readonly Guid id = Guid.NewGuid();
    private readonly ServerUrls _serverUrls;

    /// <summary>
    /// Holds at most one entry per ChannelId, because UpdateChannelSubscription merges into an
    /// existing entry; its monitor also guards _availableSystemEvents and _prevSubscrId.
    /// </summary>
    private readonly List<ChannelEventSubscription> _channelEventSubscriptions = new List<ChannelEventSubscription>();

    /// <summary>
    /// Replaced by the reading thread on every reconnect and disposed by CloseChannel from another
    /// thread.
    /// </summary>
    private RequestConnection _conn;

    /// <summary>
    /// Created in Start with one worker; SendSubscription sends nothing while this is null.
    /// </summary>
    private AsyncExecutor _asyncExecutor;
    private ThreadWrapper _readingThread;
    /// <summary>
    /// Static count of Start calls across all instances; UnsubscribeEvents never lowers it below 1.
    /// </summary>
    private static int _theCount;
    /// <summary>
    /// Non-null while a SwitchOff is pending; Start cancels it instead of starting a new thread.
    /// </summary>
    private DelayedCallback _closeInfo;
    /// <summary>
    /// Set by CloseChannel so the exceptions caused by tearing the connection down are neither
    /// logged nor reported as ConnectionLost.
    /// </summary>
    private bool alreadyClosed;
    private volatile bool _connected;
    private readonly AuthInfo _authInfo;
    private readonly int _timeoutMs;

    /// <summary>
    /// Serves both as the interval for re-sending the subscription and as the default delay before
    /// SwitchOff closes the channel.
    /// </summary>
    private const int KeepAliveNoticeTimeout = 60000;
    private volatile bool _isConnecting;

    /// <summary>
    /// Starts with all system events selected until SetAvailableSystemEvents replaces it.
    /// </summary>
    private SelectedItems<Guid> _availableSystemEvents = SelectedItems<Guid>.CreateAll();
    private int _keepAliveTickCount = Environment.TickCount;
    /// <summary>
    /// Guid.Empty until the first SubscribeEventsRequest is sent.
    /// </summary>
    private Guid _prevSubscrId = Guid.Empty;

    public Guid Id
    {
        get { return id; }
    }

    public event EventHandler ConnectionLost;
    public event EventHandler Connected;
    public event NewChannelEventEventHandler SystemEventCame;
    public event NewChannelEventEventHandler ChannelEventCame;

    public InfoChannel(ServerUrls serverUrls, AuthInfo authInfo, int timeoutMs = 30000)
    {
        _serverUrls = serverUrls;
        _authInfo = authInfo;
        _timeoutMs = timeoutMs;
    }

    public bool IsConnected
    {
        get { return _connected; }
    }

    public bool IsConnecting
    {
        get { return _isConnecting; }
    }
    /// <summary>
    /// Runs on the reading thread. Each pass of the outer loop is one connection: connect, raise
    /// Connected, re-send the subscription, then read events until cancellation or an exception.
    /// After a failure the flags are reset and the thread sleeps 3000 ms before reconnecting.
    /// </summary>
    private void ReadingFunc(ThreadArgs threadArgs)
    {
        try
        {
            // Forwarding is requested only when not in multi-client mode.
            bool isForwardedRequired = !AlternativeStreamSupport.IsMultiClient;
            var request = new InfoChannelRequest(_serverUrls, _authInfo, isForwardedRequired);
            request.SetId(id);

            while (threadArgs.IsNotCanceled)
            {
                try
                {
                    request.TimeoutMs = _timeoutMs;

                    // response and _conn are the same object; the finally below disposes it
                    // however the inner loop ends.
                    var response = _conn = new RequestConnection(request);
                    try
                    {
                        _connected = true;
                        // Clearing the connecting flag here makes a later failure count as a
                        // dropped channel rather than a failed connect.
                        _isConnecting = false;
                        LogService.LogInfo(this, string.Format("Установлен инфоканал с сервером {0}.", _serverUrls));

                        try
                        {
                            // Subscriber exceptions are only logged, so a faulty handler cannot
                            // drop the connection.
                            OnConnected();
                        }
                        catch (Exception ex)
                        {
                            LogService.LogError(this, ex, "");
                        }
                        
                        //  ну это на случай если сервер был перезагружен
                        RefreshSubscription();

                        while (threadArgs.IsNotCanceled)
                        {
                            // A null read ends in EnsureNotLost, which returns only when the
                            // connection was canceled; otherwise its exception ends this
                            // connection through the general catch.
                            var resp = _conn.ReadNext();
                            if (resp == null)
                            {
                                EnsureNotLost();
                            }
                            else
                            {
                                if (!threadArgs.IsNotCanceled)
                                {
                                    break;
                                }

                                // Checked only when something arrives, including keep-alives, so
                                // the 60-second refresh depends on server traffic.
                                if (TimeoutHelper.IsTimeout(_keepAliveTickCount, KeepAliveNoticeTimeout))
                                {
                                    RefreshSubscription();
                                    _keepAliveTickCount = Environment.TickCount;
                                }

                                var coreEvent = (CoreEvent) resp;
                                // Keep-alive events only drive the refresh check above and are
                                // never raised.
                                if (!(coreEvent.RawEvent is KeepAliveEvent))
                                {
                                    // A limit-exceeded event is fanned out: one new channel event
                                    // per subscribed channel, with unknown initiator and category,
                                    // raised on ChannelEventCame; the original is then raised
                                    // again below.
                                    if (coreEvent.RawEvent is ClientLimitExceededEvent limitExceededEvent)
                                    {
                                        var ch = ChannelEventCame;
                                        if (ch != null)
                                        {
                                            var channelIds = new List<Guid>();
                                            // The ids are copied under the lock so the handlers
                                            // run without holding it.
                                            lock (_channelEventSubscriptions)
                                            {
                                                channelIds.AddRange(_channelEventSubscriptions.Select(@params => @params.ChannelId));
                                            }

                                            foreach (var channelId in channelIds)
                                            {
                                                var gardalorEvent = CoreEvent.CreateChannelEvent(channelId,
                                                    new ClientLimitExceededEvent(limitExceededEvent.Limit),
                                                    InitiatorProvider.GetInitiator(InitiatorType.Unknown),
                                                    EventCategories.Unknown);
                                                ch(this, new NewChannelEventEventArgs(gardalorEvent, Guid.Empty));
                                            }
                                        }
                                    }

                                    // An empty ChannelId routes the event to SystemEventCame, any
                                    // other to ChannelEventCame; for example a limit-exceeded
                                    // event with an empty ChannelId reaches SystemEventCame after
                                    // its fan-out.
                                    var handler = coreEvent.ChannelId == Guid.Empty ? SystemEventCame : ChannelEventCame;
                                    handler?.Invoke(this, new NewChannelEventEventArgs(coreEvent, Guid.Empty));
                                }
                            }
                        }
                    }
                    finally
                    {
                        response?.Dispose();
                    }
                }
                catch (ThreadAbortException)
                {
                    if (_connected)
                    {
                        LogService.LogInfo(this, string.Format("Остановка инфо-канала с сервером {0}.", _serverUrls));
                    }

                    _connected = false;
                    _isConnecting = false;
                    Thread.ResetAbort();
                    return;
                }
                catch (Exception ex)
                {
                    if (!alreadyClosed)
                    {
                        if (_connected || _isConnecting)
                        {
                            if (_isConnecting)
                            {
                                LogService.LogWarning(this, ex, string.Format("Не удалось установить инфо-канал с сервером {0}.", _serverUrls));
                                LogService.LogInfo(this, string.Format("Не удалось установить инфо-канал с сервером {0}.", _serverUrls));
                                _isConnecting = false;
                            }
                            else
                            {
                                LogService.LogWarning(this, ex, string.Format("Обрыв инфо-канала с сервером {0}.", _serverUrls));
                                LogService.LogInfo(this, string.Format("Обрыв инфо-канала с сервером {0}.", _serverUrls));
                            }

                            try
                            {
                                OnConnectionLost();
                            }
                            catch (Exception exception)
                            {
                                LogService.LogError(this, exception, "");
                            }
                        }
                    }
                }

                // Reached after a handled failure or a normal exit from the inner loop.
                _connected = false;
                _isConnecting = false;

                if (threadArgs.IsNotCanceled)
                {
                    ThreadUtils.SleepSmart(3000);
                }
            }
        }
        catch (Exception ex)
        {
            // Catches failures outside the per-connection handling, such as building the request.
            if (!alreadyClosed)
            {
                LogService.LogError(this, ex, "");
            }
        }
    }

    private void EnsureNotLost()
    {
        if (_conn.IsCanceled)
        {
            return;
        }

        throw new ServerRequestErrorException(Strings.ClientLib.InfoChannelLost);
    }

    /// <summary>
    /// Three cases: a pending close is canceled and the running thread kept; otherwise the executor
    /// and the thread are each created once. A Start while the thread already runs changes nothing
    /// and does not bump the count.
    /// </summary>
    public void Start()
    {
        lock (LockObj)
        {
            if (_closeInfo != null)
            {
                _closeInfo.Cancel();
                _closeInfo = null;
                _theCount += 1;
                return;
            }

            if (_asyncExecutor == null)
            {
                _asyncExecutor = new AsyncExecutor(
                    string.Format("InfoChannel refresh subscription Id={0} Server={1}", id, _serverUrls), 1, 0);
            }

            if (_readingThread == null)
            {
                _readingThread = ThreadWrapper.Run(ReadingFunc,
                    string.Format("iChReadingThread server = {0}", _serverUrls));
                alreadyClosed = false;
                _isConnecting = true;
                _theCount += 1;
            }
        }
    }

    /// <summary>
    /// With no thread this does nothing. A normal call schedules CloseChannel after 60000 ms unless
    /// one is already pending; an immediate call replaces any pending close with one at 0 ms. A
    /// Start before the delay ends cancels it.
    /// </summary>
    public void SwitchOff(bool immediately = false)
    {
        if (_readingThread == null)
        {
            return;
        }

        if (immediately && _closeInfo != null)
        {
            _closeInfo.Cancel();
            _closeInfo = null;
        }

        if (_closeInfo != null)
        {
            return;
        }

        _closeInfo = new DelayedCallback("InfoChnSwitchOff", CloseChannel);
        _closeInfo.Start(immediately ? 0 : KeepAliveNoticeTimeout);
    }

    public void SubscribeChannelEvents(ChannelEventSubscription channelEventSubscription)
    {
        // The lock order is list first, then LockObj inside Start, the same order
        // UnsubscribeEvents uses.
        lock (_channelEventSubscriptions)
        {
            UpdateChannelSubscription(channelEventSubscription);
            Start();

            // When not yet connected, the reading thread sends the subscription itself once it
            // connects.
            if (_connected)
            {
                SendSubscription();
            }
        }
    }

    public void SetAvailableSystemEvents(SelectedItems<Guid> availableSystemEvents)
    {
        if (availableSystemEvents == null)
        {
            throw new ArgumentNullException("availableSystemEvents");
        }

        lock (_channelEventSubscriptions)
        {
            // An equal selection is not re-sent.
            if (_availableSystemEvents.Equals(availableSystemEvents))
            {
                return;
            }

            _availableSystemEvents = availableSystemEvents;

            if (_connected)
            {
                SendSubscription();
            }
        }
    }

    /// <summary>
    /// Takes the list lock because SendSubscription reads the list and writes _prevSubscrId.
    /// </summary>
    private void RefreshSubscription()
    {
        lock (_channelEventSubscriptions)
        {
            SendSubscription();
        }
    }

    /// <summary>
    /// Always re-sends the reduced subscription. When no subscriptions remain while connected, the
    /// shared count is lowered and a delayed switch-off scheduled, except when the count is 1, in
    /// which case the channel stays open.
    /// </summary>
    public void UnsubscribeEvents(ChannelEventSubscription channelEventSubscription)
    {
        lock (_channelEventSubscriptions)
        {
            RemoveChannelSubscription(channelEventSubscription);
            
            SendSubscription();

            if (_channelEventSubscriptions.Count == 0 && _connected)
            {
                lock (LockObj)
                {
                    if (_theCount == 1)
                    {
                        return;
                    }

                    _theCount -= 1;
                }
                
                SwitchOff(false);
            }
        }
    }

    /// <summary>
    /// Callers must hold the list lock. The list is copied before the request is queued, so later
    /// changes do not reach this request. If the executor is null the request is built and
    /// _prevSubscrId advances, but nothing is sent.
    /// </summary>
    private void SendSubscription()
    {
        var request = new SubscribeEventsRequest(_serverUrls, id,
            _channelEventSubscriptions.ToList(), _availableSystemEvents, _prevSubscrId, _authInfo);
        _prevSubscrId = request.Id;

        _asyncExecutor?.ExecuteAsync(() => RequestConnection.ExecuteCommand(request));
    }

    private void OnConnected()
    {
        Connected?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Re-raises Connected for current subscribers, only while connected.
    /// </summary>
    public void Refresh()
    {
        if (_connected)
        {
            OnConnected();
        }
    }

    /// <summary>
    /// A new channel is appended; an existing entry is replaced by a new object holding the value
    /// GetCombinedValue returns for both type sets. If that value equals the old types, the list is
    /// left untouched.
    /// </summary>
    private void UpdateChannelSubscription(ChannelEventSubscription channelEventSubscription)
    {
        var oldSubscr = _channelEventSubscriptions.Find(s => s.ChannelId == channelEventSubscription.ChannelId);
        if (oldSubscr == null)
        {
            _channelEventSubscriptions.Add(channelEventSubscription);
        }
        else
        {
            var newEvents = ChannelEventTypesHelper.GetCombinedValue(new[] { channelEventSubscription.ChannelEventTypes, oldSubscr.ChannelEventTypes });
            if (newEvents != oldSubscr.ChannelEventTypes)
            {
                _channelEventSubscriptions.Remove(oldSubscr);
                var subscription = new ChannelEventSubscription(channelEventSubscription.ChannelId, newEvents);
                _channelEventSubscriptions.Add(subscription);
            }
        }
    }

    /// <summary>
    /// The entry is removed only if combining its types with the requested ones gives exactly the
    /// requested types; otherwise it stays unchanged. Example: old A, request A|B gives A|B, so it
    /// is removed; old A|B, request A gives A|B, not A, so it is kept.
    /// </summary>
    private void RemoveChannelSubscription(ChannelEventSubscription channelEventSubscription)
    {
        var oldSubscr = _channelEventSubscriptions.Find(s => s.ChannelId == channelEventSubscription.ChannelId);
        if (oldSubscr == null)
        {
            return;
        }

        var newEvents = ChannelEventTypesHelper.GetCombinedValue(new[] { channelEventSubscription.ChannelEventTypes, oldSubscr.ChannelEventTypes });
        if (newEvents == channelEventSubscription.ChannelEventTypes)
        {
            _channelEventSubscriptions.Remove(oldSubscr);
        }
    }

    private void OnConnectionLost()
    {
        var handler = ConnectionLost;
        if (handler != null)
        {
            handler(this, new EventArgs());
        }
    }


    // LOGGING

    private static IMcLogger _logger;

    public IMcLogger Logger
    {
        get
        {
            // Created lazily on first access and shared by all instances through the static field.
            if (_logger == null)
            {
                _logger = ErrorLogger.CreateLogger("InfoChannel");
            }

            return _logger;
        }
    }

    public string GetFormattedLogStr(string info)
    {
        return info;
    }

    private static CommonConfig _clientCmnConfig;

    public static CommonConfig ClientCmnConfig
    {
        get { return _clientCmnConfig; }
    }

    /// <summary>
    /// Loads the single-user config from the server named in args, then runs the address-based
    /// overload with it.
    /// </summary>
    public static void Initialize(ClientInitArgs args)
    {
        var serverUrls = new ServerUrls(args.GetServerBaseUrl());
        var configProvider = new ConfigProvider(serverUrls, args.GetAuthInfo());
        var cmnConf = configProvider.GetSingleUserConfig(ClientsConfigPriority.Unknown);

        Initialize(args.ServerIp, args.ServerPort, args.GetProtocol(), cmnConf);
    }

    private static Guid _mainServerId = Guid.Empty;
    private static readonly Dictionary<Guid, InfoChannel> _infoChannels = new Dictionary<Guid, InfoChannel>();

    public static void Initialize(CommonConfig cmnConf)
    {
        _clientCmnConfig = cmnConf;
    }

    public static void Initialize(CommonConfig cmnConf, Guid serverId)
    {
        _clientCmnConfig = cmnConf;
        _mainServerId = serverId;
    }

    /// <summary>
    /// Asks the server for its info, records the main server id and this client's IP, and, if the
    /// config lists that server, overwrites its stored IP (compared case-insensitively) and port
    /// with the given ones. With a null config only the config field is set.
    /// </summary>
    public static void Initialize(string serverIp, int serverPort, NetworkProtocol connectionProtocol, CommonConfig cmnConf)
    {
        var serverUrls = new ServerUrls(UrlFactory.GetServerBaseUrl(serverIp, serverPort, connectionProtocol));

        _clientCmnConfig = cmnConf;
        if (_clientCmnConfig != null)
        {
            var serverInfo = RequestConnection.Execute(new ServerInfoRequest(serverUrls)) as ServerInfoEx;
            if (serverInfo == null)
            {
                throw new NullReferenceException("serverInfo");
            }

            _mainServerId = serverInfo.ServerId;
            UrlFactory.ClientIp = serverInfo.ClientIp;

            if (!_clientCmnConfig.HasServer(serverInfo.ServerId))
            {
                return;
            }

            var server = _clientCmnConfig.GetServer(serverInfo.ServerId);
            if (string.Compare(server.Ip, serverIp, StringComparison.OrdinalIgnoreCase) != 0)
            {
                server.Ip = serverIp;
            }
            if (server.Port != serverPort)
            {
                server.Port = serverPort;
            }
        }
    }

    /// <summary>
    /// Rebuilds the registry from the stored config, starts the first channel in dictionary order
    /// and then the channel stored under _mainServerId if one exists. The remaining channels stay
    /// unstarted until something calls Start on them, such as SubscribeChannelEvents.
    /// </summary>
    public static void OpenInfoChannels(AuthInfo authInfo)
    {
        EstablishInfoChannels(_clientCmnConfig, authInfo);
        if (_infoChannels.Count > 0)
        {
            var infoChannel = _infoChannels.Values.First();
            infoChannel.Start();

            if (_mainServerId == Guid.Empty || infoChannel.Id == _mainServerId)
            {
                return;
            }

            var value = _infoChannels.FirstOrDefault(item => item.Key == _mainServerId).Value;
            if (value != null)
            {
                value.Start();
            }
        }
    }

    public static void EstablishInfoChannels(CommonConfig cmnConf, AuthInfo authInfo)
    {
        foreach (SecServer server in cmnConf.Servers)
        {
            EstablishInfoChannelForServer(server.Id, cmnConf, authInfo);
        }
    }

    /// <summary>
    /// Replaces any registry entry for the server with a new, unstarted channel whose timeout
    /// follows the server's fast-reservation setting.
    /// </summary>
    public static void EstablishInfoChannelForServer(Guid serverId, CommonConfig cmnConf, AuthInfo authInfo)
    {
        var server = cmnConf.GetServer(serverId);
        var protocol = NetworkProtocolProvider.GetServerProtocolForClient();
        var serverUrls = server.GetServerUrls(protocol);

        var timeoutMs = RequestConnection.GetTimeoutMs(server.UseFastReservation);

        var infoChannel = new InfoChannel(serverUrls, authInfo, timeoutMs);

        if (_infoChannels.ContainsKey(server.Id))
        {
            _infoChannels.Remove(server.Id);
        }

        _infoChannels.Add(server.Id, infoChannel);
    }

    /// <summary>
    /// Maps the channel to its owning server through the config; null when the config is missing or
    /// that server has no registered channel.
    /// </summary>
    public static InfoChannel GetByChannel(Guid channelId)
    {
        var server = _clientCmnConfig?.GetServerByChannel(channelId);
        if (server == null || !_infoChannels.ContainsKey(server.Id))
        {
            return null;
        }

        return _infoChannels[server.Id];
    }

    /// <summary>
    /// Like GetByChannel, but for the server that reserves the channel.
    /// </summary>
    public static InfoChannel GetReservingByChannel(Guid channelId)
    {
        if (_clientCmnConfig == null)
        {
            return null;
        }

        var server = _clientCmnConfig.GetReservingServerByChannel(channelId);
        if (server == null || !_infoChannels.ContainsKey(server.Id))
        {
            return null;
        }

        return _infoChannels[server.Id];
    }

    public static IEnumerable<InfoChannel> GetAll()
    {
        return _infoChannels.Values;
    }

    public static void SwitchOffServer(Guid serverId)
    {
        // The dictionary indexer throws KeyNotFoundException for a server id that is not
        // registered.
        _infoChannels[serverId].SwitchOff();
    }

    public static void SwitchOffAll()
    {
        foreach (var item2 in _infoChannels.Values)
        {
            // Each channel is closed without the 60-second delay.
            item2.SwitchOff(true);
        }
    }

    /// <summary>
    /// Runs from the DelayedCallback. If Start canceled the close in the meantime, _closeInfo is
    /// null and nothing happens. alreadyClosed is set before the thread is stopped so its exception
    /// handlers stay silent. Clearing the thread and executor lets a later Start build fresh ones.
    /// </summary>
    private void CloseChannel()
    {
        lock (LockObj)
        {
            if (_closeInfo == null)
            {
                return;
            }

            _closeInfo = null;
            alreadyClosed = true;
            _readingThread?.InterruptAndStop();
            _asyncExecutor?.Dispose();
            _asyncExecutor = null;
            _conn?.Dispose();
            _readingThread = null;
        }
    }
}
