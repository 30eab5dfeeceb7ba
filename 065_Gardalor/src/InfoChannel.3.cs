/*
 * Keeps one info channel per configured server. A background reading thread opens a
 * CommandRequestExecutor stream, raises Connected and sends the current subscription set. It then
 * routes each incoming CoreEvent to SystemEventCame or ChannelEventCame until the stream fails,
 * and after a failure it waits three seconds and reconnects. Every subscription change rebuilds a
 * SubscribeEventsRequest from the whole _channelEventSubscriptions list and queues it through one
 * shared UI sync context. The static Initialize loads the common config and login endpoint that
 * EstablishInfoChannels needs to fill the per-server registry. StartReading, StopReading, a static
 * usage count and a delayed SwitchOff together decide how long each reading thread lives.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Gardalor;
using Common;
using Localization;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Instances are per server, but the lock, usage count, logger, config and registry below are
/// static and shared by every instance.
/// </summary>
public class InfoChannel : LoggableBase
{
  /// <summary>
  /// Sixty seconds: the delay before a non-immediate StopReading actually switches the thread off,
  /// and the ConfigProvider timeout used in Initialize.
  /// </summary>
  private const int LongTimeoutMs = 60000;

  /// <summary>
  /// Because this lock is static, StartReading, SwitchOff and the usage-count step in
  /// UnsubscribeEvents are serialised across all instances, not just within one.
  /// </summary>
  private static readonly object _sharedLock = new object();
  /// <summary>
  /// Set by Initialize from the ServerInfoRequest answer; EstablishInfoChannels treats Guid.Empty
  /// as "main server unknown" and skips its extra start.
  /// </summary>
  private static Guid _mainServerId = Guid.Empty;
  /// <summary>
  /// Keyed by server id; EstablishInfoChannelForServer replaces an existing entry for the same id,
  /// and no lock guards it.
  /// </summary>
  private static readonly Dictionary<Guid, InfoChannel> _infoChannels = new Dictionary<Guid, InfoChannel>();

  /// <summary>
  /// Created and started lazily on the first ExecuteCommand call, then reused by every instance.
  /// </summary>
  private static UiSyncContext _embedDispatcher;
  /// <summary>
  /// Incremented by StartReading and decremented by UnsubscribeEvents, which returns without
  /// scheduling a stop while the count is 1.
  /// </summary>
  private static int _usageCount;
  private static IMcLogger _logger;
  private static CommonConfig _commonConfig;

  private readonly Guid _id = Guid.NewGuid();
  private readonly string _serverIp;
  private readonly AuthInfo _authInfo;
  private readonly bool _needReloadClientAfterInfoChannelBreak;
  private readonly int _timeout;
  private readonly List<ChannelEventSubscription> _channelEventSubscriptions = new List<ChannelEventSubscription>();
  /// <summary>
  /// Starts as the "all" selection; SubscribeSystemEventsSelected replaces it only with a selection
  /// that is not Equal to it.
  /// </summary>
  private SelectedItems<Guid> _systemEventProperties = SelectedItems<Guid>.CreateAll();
  /// <summary>
  /// Tick count of the last periodic resend of subscriptions, checked against 60000 ms on every
  /// received packet.
  /// </summary>
  private Int32 _lastKeepAliveTickCount = Environment.TickCount;
  /// <summary>
  /// Each new SubscribeEventsRequest gets the previous request's id and then stores its own, so
  /// successive requests from this channel are chained.
  /// </summary>
  private Guid subscribeEventsId = Guid.Empty;

  /// <summary>
  /// Written by the reading thread for each connection; SwitchOff disposes it from another thread
  /// to end the blocking ReadPacket.
  /// </summary>
  private CommandRequestExecutor _executor;
  private Thread _readingThread;
  private DelayedAction _switchOffAction;
  private bool _stopRequested;
  private volatile bool _isConnected;
  private volatile bool _isConnecting;

  public event EventHandler Disconnected;
  public event EventHandler Connected;
  public event NewChannelEventEventHandler SystemEventCame;
  public event NewChannelEventEventHandler ChannelEventCame;

  /// <summary>
  /// Only stores settings; no thread starts and nothing is registered. timeout becomes the
  /// request's TimeoutMs on every connection attempt.
  /// </summary>
  public InfoChannel(string serverIp, AuthInfo authInfo, bool needReloadClientAfterInfoChannelBreak, int timeout = 30000)
  {
    _serverIp = serverIp;
    _authInfo = authInfo;
    _needReloadClientAfterInfoChannelBreak = needReloadClientAfterInfoChannelBreak;
    _timeout = timeout;
  }

  /// <summary>
  /// Returns as soon as the request is posted to the sync context, without waiting for the server.
  /// Every caller holds its instance's subscription lock.
  /// </summary>
  private static void ExecuteCommand(SubscribeEventsRequest sr)
  {
    if (_embedDispatcher == null)
    {
      _embedDispatcher = SecurityConfig.GetInstance().GetUiContextProvider().CreateSyncContext();
      _embedDispatcher.Start();
    }
    _embedDispatcher.Post(req => { CommandRequestExecutor.EnqueueCommand(req as CommandRequest); }, sr);
  }

  public Guid Id => _id;

  public bool IsConnected => _isConnected;

  public bool IsConnecting => _isConnecting;

  /// <summary>
  /// The outer loop retries for ever. It ends only on ThreadAbortException from SwitchOff, or on an
  /// exception thrown outside the inner try.
  /// </summary>
  private void ReadingThreadProc(object state)
  {
    try
    {
      bool isClientSide = !SecurityConfig.IsServerSide;
      // The request is built once and reused for every reconnection, carrying the same _id that
      // goes into each SubscribeEventsRequest.
      var request = new InfoChannelRequest(_serverIp, _authInfo, isClientSide);
      request.SetId(_id);

      while (true)
      {
        try
        {
          request.TimeoutMs = _timeout;
          // The executor is also stored in _executor so SwitchOff can dispose it. An exception
          // from this constructor reaches the catch while _isConnecting is still true, so it is
          // logged as a failed setup rather than a break.
          using (CommandRequestExecutor executor = _executor = new CommandRequestExecutor(request))
          {
            _isConnected = true;
            _isConnecting = false;
            LogService.Info(this, string.Format("Установлен инфоканал с сервером {0}.", _serverIp));

            try
            {
              // Exceptions from Connected handlers are logged and swallowed so that a failing
              // subscriber does not drop a fresh connection.
              ConnectCallback();
            }
            catch (Exception ex)
            {
              LogService.Error(this, ex, "");
            }

            // Sends the full subscription set after every (re)connection, including subscriptions
            // that were added while disconnected and never sent.
            EnableEvents();

            while (true)
            {
              // A null packet ends the connection only if the executor is no longer alive;
              // otherwise the loop just reads again.
              object packet = _executor.ReadPacket();
              if (packet == null)
              {
                ThrowIfChannelLost();
              }
              else
              {
                // Checked only when a packet arrives: once 60000 ms have passed since
                // _lastKeepAliveTickCount, the subscriptions are resent and the timestamp is
                // reset.
                if (TimeoutHelper.IsTimeout(_lastKeepAliveTickCount, 60000d))
                {
                  EnableEvents();
                  _lastKeepAliveTickCount = Environment.TickCount;
                }

                // A packet that is not a CoreEvent throws InvalidCastException here, which the
                // inner catch handles like a broken connection.
                CoreEvent coreEvent = (CoreEvent)packet;
                // Keep-alive events only feed the timing check above; no handler is raised for
                // them.
                if (!(coreEvent.RawEvent is KeepAliveEvent))
                {
                  // A client-limit event is fanned out as one synthetic system-initiated channel
                  // event per subscribed channel. The original event is still dispatched normally
                  // below. Channel ids are copied under the lock so handlers run without holding
                  // it.
                  var limitEvent = coreEvent.RawEvent as ClientLimitExceededEvent;
                  if (limitEvent != null)
                  {
                    NewChannelEventEventHandler channelHandler = ChannelEventCame;
                    if (channelHandler != null)
                    {
                      var channelIds = new List<Guid>();
                      lock (_channelEventSubscriptions)
                      {
                        channelIds.AddRange(_channelEventSubscriptions.Select(s => s.ChannelId));
                      }

                      foreach (Guid channelId in channelIds)
                      {
                        CoreEvent channelEvent = CoreEvent.CreateChannelEvent(channelId, new ClientLimitExceededEvent(limitEvent.Limit),
                                                                              InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None);
                        channelHandler.Invoke(this, new NewChannelEventEventArgs(channelEvent, Guid.Empty));
                      }
                    }
                  }

                  // An empty ChannelId marks a system event; any other value goes to
                  // ChannelEventCame.
                  NewChannelEventEventHandler handler = coreEvent.ChannelId == Guid.Empty ? SystemEventCame : ChannelEventCame;
                  handler?.Invoke(this, new NewChannelEventEventArgs(coreEvent, Guid.Empty));
                }
              }
            }
          }
        }
        catch (ThreadAbortException)
        {
          // SwitchOff aborts the thread. ResetAbort keeps the abort from being rethrown, so the
          // thread returns normally here without reconnecting.
          if (_isConnected)
            LogService.Info(this, string.Format("Остановка инфо-канала с сервером {0}.", _serverIp));

          _isConnected = false;
          _isConnecting = false;
          Thread.ResetAbort();
          return;
        }
        catch (Exception ex)
        {
          // Flags are cleared after each failure and a retry does not set _isConnecting again. So
          // only the first failure after the initial attempt or after a real connection is logged
          // and raises Disconnected; later retry failures stay silent.
          if (!_stopRequested && (_isConnected || _isConnecting))
          {
            if (_isConnecting)
            {
              string message = string.Format("Не удалось установить инфо-канал с сервером {0}.", _serverIp);
              LogService.Debug(this, ex, message);
              LogService.Info(this, message);
              _isConnecting = false;
            }
            else
            {
              string message = string.Format("Обрыв инфо-канала с сервером {0}.", _serverIp);
              LogService.Debug(this, ex, message);
              LogService.Info(this, message);
            }

            try
            {
              BreakDownEventTrigger();
            }
            catch (Exception triggerEx)
            {
              LogService.Error(this, triggerEx, "");
            }
          }

          // This reload request runs on every non-abort failure when enabled, whatever the flags
          // say.
          if (_needReloadClientAfterInfoChannelBreak)
            ClientReloader.Reload(this);
        }

        _isConnected = false;
        _isConnecting = false;
        // A three-second pause before the next attempt, so a server that is down is retried at
        // most about once every 3 s plus the connect timeout.
        SecurityConfig.Sleep(3000);
      }
    }
    catch (Exception ex)
    {
      // Reached only for exceptions outside the inner try; the thread then ends for good and no
      // retry follows.
      if (!_stopRequested)
        LogService.Error(this, ex, "");
    }
  }

  private void ThrowIfChannelLost()
  {
    if (_executor.IsAlive)
      return;

    // The localized channel-lost exception goes to the inner catch, which treats it as a break and
    // reconnects.
    throw new ServerRequestErrorException(Localization.Strings.ClientLib.InfoChannelLost);
  }

  /// <summary>
  /// If a thread is already running and no switch-off is pending, this does nothing and the usage
  /// count stays unchanged.
  /// </summary>
  public void StartReading()
  {
    lock (_sharedLock)
    {
      // A pending delayed switch-off is cancelled and the running thread is kept. The count
      // UnsubscribeEvents dropped before scheduling it is taken again.
      if (_switchOffAction != null)
      {
        _switchOffAction.Stop();
        _switchOffAction = null;
        _usageCount++;
        return;
      }

      if (_readingThread == null)
      {
        _readingThread = new Thread(ReadingThreadProc)
        {
          Name = string.Format("iChReadingThread server = {0}", _serverIp),
          IsBackground = true
        };
        // These flags are set under _sharedLock right before Start (set after it, they overwrote a thread that had
        // already connected: connecting for ever). From here the reading thread owns them.
        _stopRequested = false;
        _isConnecting = true;
        _readingThread.Start();
        _usageCount++;
      }
    }
  }

  /// <summary>
  /// Does not take _sharedLock. A non-immediate call schedules SwitchOff after 60 s unless one is
  /// already pending. An immediate call cancels any pending switch-off and schedules a new one at 0
  /// ms.
  /// </summary>
  public void StopReading(bool immediately = false)
  {
    if (_readingThread == null)
      return;

    if (immediately)
    {
      _switchOffAction?.Stop();
      _switchOffAction = null;
    }

    if (_switchOffAction != null)
      return;

    _switchOffAction = new DelayedAction("InfoChnSwitchOff", SwitchOff);
    _switchOffAction.Start(immediately ? 0 : LongTimeoutMs);
  }

  /// <summary>
  /// The subscription is merged, the thread is started if needed, and a request is sent only while
  /// connected; otherwise EnableEvents sends it after the connection opens. The list lock is taken
  /// before _sharedLock here and in UnsubscribeEvents.
  /// </summary>
  public void SubscribeChannelEvents(ChannelEventSubscription channelEventSubscription)
  {
    lock (_channelEventSubscriptions)
    {
      UpdateChannelSubscription(channelEventSubscription);

      StartReading();

      if (_isConnected)
      {
        // ToList hands the request a snapshot, so later edits to the list don't change a request
        // that is already queued.
        var sr = new SubscribeEventsRequest(_serverIp, _id, _channelEventSubscriptions.ToList(), _systemEventProperties, subscribeEventsId, _authInfo);
        subscribeEventsId = sr.Id;
        ExecuteCommand(sr);
      }
    }
  }

  public void SubscribeChannelEvents(List<ChannelEventSubscription> channelEventSubscriptions)
  {
    // A null list is ignored. Otherwise all entries are merged first, so only one request is sent
    // for the whole batch.
    if (channelEventSubscriptions == null)
      return;

    lock (_channelEventSubscriptions)
    {
      foreach (ChannelEventSubscription channelEventSubscription in channelEventSubscriptions)
        UpdateChannelSubscription(channelEventSubscription);

      StartReading();

      if (_isConnected)
      {
        var sr = new SubscribeEventsRequest(_serverIp, _id, _channelEventSubscriptions.ToList(), _systemEventProperties, subscribeEventsId, _authInfo);
        subscribeEventsId = sr.Id;
        ExecuteCommand(sr);
      }
    }
  }

  public void SubscribeSystemEventsSelected(SelectedItems<Guid> availableSystemEvents)
  {
    // An unchanged selection sends nothing. This method never starts the reading thread.
    if (availableSystemEvents == null)
      throw new ArgumentNullException(nameof(availableSystemEvents));

    lock (_channelEventSubscriptions)
    {
      if (_systemEventProperties.Equals(availableSystemEvents))
        return;

      _systemEventProperties = availableSystemEvents;

      if (_isConnected)
      {
        var sr = new SubscribeEventsRequest(_serverIp, _id, _channelEventSubscriptions.ToList(), _systemEventProperties, subscribeEventsId, _authInfo);
        subscribeEventsId = sr.Id;
        ExecuteCommand(sr);
      }
    }
  }

  /// <summary>
  /// Sends even while disconnected; the reading thread calls it after each connect and on the 60 s
  /// resend.
  /// </summary>
  public void EnableEvents()
  {
    lock (_channelEventSubscriptions)
    {
      var sr = new SubscribeEventsRequest(_serverIp, _id, _channelEventSubscriptions.ToList(), _systemEventProperties, subscribeEventsId, _authInfo);
      subscribeEventsId = sr.Id;
      ExecuteCommand(sr);
    }
  }

  public void UnsubscribeEvents(ChannelEventSubscription channelEventSubscription)
  {
    // A request is sent even when no entry was removed.
    lock (_channelEventSubscriptions)
    {
      RemoveChannelSubscription(channelEventSubscription);

      var sr = new SubscribeEventsRequest(_serverIp, _id, _channelEventSubscriptions.ToList(), _systemEventProperties, subscribeEventsId, _authInfo);
      subscribeEventsId = sr.Id;
      ExecuteCommand(sr);

      // When the last subscription goes while connected, one usage is released and a delayed stop
      // is scheduled. With a count of 1, the return leaves both locks and the channel keeps
      // running.
      if (_channelEventSubscriptions.Count == 0 && _isConnected)
      {
        lock (_sharedLock)
        {
          if (_usageCount == 1)
            return;
          _usageCount--;
        }

        StopReading(false);
      }
    }
  }

  private void ConnectCallback()
  {
    // Handlers run on the calling thread: the reading thread on connect, or the caller of
    // CallConnectCallback, which replays the event only while connected.
    var connected = Connected;
    connected?.Invoke(this, new EventArgs());
  }

  public void CallConnectCallback()
  {
    if (_isConnected)
      ConnectCallback();
  }

  /// <summary>
  /// A channel not yet in the list is appended as given. An existing entry is replaced by a new
  /// object only when combining the types changes its value; otherwise the list is left as it is.
  /// </summary>
  private void UpdateChannelSubscription(ChannelEventSubscription channelEventSubscription)
  {
    var chnSubscr = _channelEventSubscriptions.Find(s => s.ChannelId == channelEventSubscription.ChannelId);
    if (chnSubscr == null)
    {
      _channelEventSubscriptions.Add(channelEventSubscription);
      return;
    }

    ChannelEventTypes newEvntsFlgs = ChannelEventTypesHelper.GetCombinedValue(channelEventSubscription.ChannelEventTypes, chnSubscr.ChannelEventTypes);
    if (newEvntsFlgs != chnSubscr.ChannelEventTypes)
    {
      _channelEventSubscriptions.Remove(chnSubscr);
      var newSubscrpt = new ChannelEventSubscription(channelEventSubscription.ChannelId, newEvntsFlgs);
      _channelEventSubscriptions.Add(newSubscrpt);
    }
  }

  /// <summary>
  /// The whole entry is removed only when combining the requested and existing types gives exactly
  /// the requested types; otherwise the entry is kept unchanged and nothing is partly removed.
  /// </summary>
  private void RemoveChannelSubscription(ChannelEventSubscription channelEventSubscription)
  {
    var chnSubscr = _channelEventSubscriptions.Find(s => s.ChannelId == channelEventSubscription.ChannelId);
    if (chnSubscr == null)
      return;

    ChannelEventTypes newEvntsFlgs = ChannelEventTypesHelper.GetCombinedValue(channelEventSubscription.ChannelEventTypes, chnSubscr.ChannelEventTypes);
    if (newEvntsFlgs == channelEventSubscription.ChannelEventTypes)
      _channelEventSubscriptions.Remove(chnSubscr);
  }

  // при разрыве срабатывает из потока создания инфо-канала при попытке его установления
  private void BreakDownEventTrigger()
  {
    // Raised on the reading thread, once per reported break or failed setup.
    EventHandler disconnected = Disconnected;
    disconnected?.Invoke(this, new EventArgs());
  }

  public IMcLogger Logger
  {
    get
    {
      // Lazily created and shared by all instances; not locked.
      if (_logger == null)
        _logger = ErrorLogger.GetLogger("InfoChannel");
      return _logger;
    }
  }

  public string GetFormattedLogStr( string info )
  {
    // Returns info unchanged.
    return ( info );
  }

  public static CommonConfig Config => _commonConfig;

  public static void Initialize(ClientInitArgs address)
  {
    // Fetches the single-user config from the server with the 60 s timeout, then passes it to the
    // overload below.
    CommonConfig cmnConf = new ConfigProvider(EndpointFormatter.CreateServerUri(address.ServerIp, address.ServerPort), address.GetAuthInfo(), LongTimeoutMs).GetSingleUserConfig();
    Initialize(address.ServerIp, address.ServerPort, cmnConf);
  }

  /// <summary>
  ///   Устанавливает соединение с сервером.
  /// </summary>
  /// <param name="serverIp">IP-адрес сервера.</param>
  /// <param name="serverPort">Порт.</param>
  /// <param name="cmnConf">Единый конфигурационный файл.</param>
  public static void Initialize(string serverIp, int serverPort, CommonConfig cmnConf)
  {
    var uri = EndpointFormatter.CreateServerUri(serverIp, serverPort);

    // A null config is still stored, which clears any earlier one, and the method returns before
    // contacting the server, so _mainServerId and EndpointFormatter keep their old values.
    _commonConfig = cmnConf;
    if (_commonConfig == null)
      return;

    // A null answer, or one that is not a ServerInfoEx, ends up as a NullReferenceException.
    var si = CommandRequestExecutor.Execute(new ServerInfoRequest(uri)) as ServerInfoEx;
    if (si == null)
      throw new NullReferenceException("serverInfo");

    _mainServerId = si.ServerId;
    // For a server already in the config, the stored address is overwritten with the one used for
    // this login, and the login URI is built from that record. For an unknown server, the given
    // address is used directly.
    if (_commonConfig.HasServer(si.ServerId))
    {
      var server = _commonConfig.GetServer(si.ServerId);
      if (String.Compare(server.ServerNetworkInfo.Ip, serverIp, StringComparison.OrdinalIgnoreCase) != 0) // если сервер был перемещен, тогда ...
        server.ServerNetworkInfo.Ip = serverIp;
      if (server.Port != serverPort) // было такое, что порт поменялся
        server.ServerNetworkInfo.Port = serverPort;

      EndpointFormatter.LoginServerId = server.Id;
      EndpointFormatter.LoginServerUri = EndpointFormatter.CreateServerUri(server.ServerNetworkInfo.Ip, server.Port);
    }
    else
    {
      EndpointFormatter.LoginServerId = si.ServerId;
      EndpointFormatter.LoginServerUri = EndpointFormatter.CreateServerUri(serverIp, serverPort);
    }

    EndpointFormatter.ClientIp = si.ClientIp;
  }

  /// <summary>
  /// Relies on Initialize having set _commonConfig. It creates a channel for every configured
  /// server, then starts the entry that Values enumerates first. It also starts the main server's
  /// channel if found; a second StartReading on a running channel does nothing.
  /// </summary>
  public static void EstablishInfoChannels(AuthInfo authInfo, bool needReloadClientAfterInfoChannelBreak)
  {
    EstablishInfoChannels(_commonConfig, authInfo, needReloadClientAfterInfoChannelBreak);
    if (_infoChannels.Count > 0)
    {
      InfoChannel sic = _infoChannels.Values.First();
      sic.StartReading();

      if (_mainServerId != Guid.Empty && sic.Id != _mainServerId)
      {
        KeyValuePair<Guid, InfoChannel> infoChannelKvp = _infoChannels.FirstOrDefault(item => item.Key == _mainServerId);
        if (infoChannelKvp.Value != null)
          infoChannelKvp.Value.StartReading();

        return;
      }
    }
  }

  public static void EstablishInfoChannels( CommonConfig cmnConf , AuthInfo authInfo , bool needReloadClientAfterInfoChannelBreak )
  {
    // Each server's channel is created but not started here.
    foreach( SecServer server in cmnConf.Servers )
      EstablishInfoChannelForServer( server.Id , cmnConf , authInfo , needReloadClientAfterInfoChannelBreak );
  }

  public static void EstablishInfoChannelForServer(Guid serverId, CommonConfig cmnConf,
                                                   AuthInfo authInfo, bool needReloadClientAfterInfoChannelBreak)
  {
    var server = cmnConf.GetServer(serverId);
    string ipUri = EndpointFormatter.CreateServerUri(server.ServerNetworkInfo.Ip, server.Port);

    // The per-channel timeout depends on the server's UseFastReservation setting.
    int timeout = CommandRequestExecutor.GetTimeout(server.UseFastReservation);

    InfoChannel infoChn = new InfoChannel(ipUri, authInfo, needReloadClientAfterInfoChannelBreak, timeout);
    // An old entry for the same server is dropped from the registry; its thread is not stopped
    // here.
    if (_infoChannels.ContainsKey(server.Id))
      _infoChannels.Remove(server.Id);

    _infoChannels.Add(server.Id, infoChn);
  }

  public static InfoChannel GetInfoChannelByObjectId( Guid objectId )
  {
    // Returns null when the resolver finds no server or no channel is registered for it.
    var serverByObject = SecurityConfig.ServerResolver.ServerForChannelResolver( objectId );
    if( serverByObject == null )
      return ( null );
    return ( _infoChannels.ContainsKey( serverByObject.Id ) ) ? _infoChannels[ serverByObject.Id ] : null;
  }

  // The reserving server's info channel of a channel (InfoChannel.2.cs's, which 065's InfoChannelReceiver calls).
  public static InfoChannel GetByReservingChannel(Guid channelId)
  {
    if (_commonConfig == null)
      return null;

    SecServer server = _commonConfig.GetReservingServerByChannel(channelId);
    if (server == null)
      return null;

    // Unlike GetInfoChannelByObjectId, this throws KeyNotFoundException when the reserving server has no
    // established channel.
    return _infoChannels[server.Id];
  }

  public static InfoChannel GetInfoChannelByServerId( Guid serverId )
  {
    SecServer server = EndpointFormatter.GetServerResolver()( serverId );
    if( server == null )
      return ( null );

    // Unlike GetInfoChannelByObjectId, this throws KeyNotFoundException when the resolved server
    // has no registered channel.
    return ( _infoChannels[ server.Id ] );
  }

  public static IEnumerable<InfoChannel> GetAllInfoChannels()
  {
    // Returns the dictionary's live Values collection, so later registry changes show through it.
    return ( _infoChannels.Values );
  }

  public static void StopInfoChannel( Guid serverId )
  {
    // Throws KeyNotFoundException for an unregistered server id; otherwise schedules the 60 s
    // delayed stop.
    _infoChannels[ serverId ].StopReading( false );
  }

  public static void StopAllInfoChannels( ) 
  {
    foreach( InfoChannel infoChannel in _infoChannels.Values ) 
      infoChannel.StopReading( true );
  }

  private void SwitchOff()
  {
    // SwitchOff can run after StartReading has already cancelled it, so a null _switchOffAction
    // means there is nothing left to do. It takes StartReading's lock, so the two cannot both
    // see the pending switch-off.
    lock (_sharedLock)
    {
      if (_switchOffAction == null)
        return;

      _switchOffAction = null;
      // Set before disposing, so the exception that the dispose causes in the reading thread is
      // not logged as a break or raised as Disconnected.
      _stopRequested = true;
      _executor?.Dispose();
      SecurityConfig.AbortThread(_readingThread);
      // Clearing the field lets the next StartReading create a fresh thread. The usage count is
      // not changed here.
      _readingThread = null;
    }
  }
}
