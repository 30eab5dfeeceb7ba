/*
 * Keeps a client's live event stream to a server. A background thread opens a request executor and
 * reads frames. It routes each event to SystemEventCame when the event has no channel id, or to
 * ChannelEventCame otherwise. When the stream fails it waits 3 s and reconnects. Per-channel
 * subscriptions are merged in a locked list and sent to the server through an async executor on
 * each connect, on each change, and at most about once a minute while frames arrive. StopReading
 * schedules SwitchOff after a delay, which a later StartReading can cancel. Static members hold
 * the common config and a registry of one channel per server id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Util;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.Config;

using Localization;

/// <summary>
/// Constructing an instance starts nothing; instances normally live in the static registry filled
/// by EstablishInfoChannelForServer.
/// </summary>
public class InfoChannel : ComponentBase
{
	/// <summary>
	/// Id инфору
	/// </summary>
	public Guid Id
	{
		get { return _id;}
	}

	/// <summary>
	/// генерируется при потере связи с сервером
	/// </summary>
	public event EventHandler ConnectionBroken;

	/// <summary>
	/// генерируется при установлении связи с сервером
	/// </summary>
	public event EventHandler Connected;

	/// <summary>
	/// Raised on the reading thread for events whose ChannelId is Guid.Empty.
	/// </summary>
	public event NewChannelEventEventHandler SystemEventCame;

	/// <summary>
	/// Raised on the reading thread for channel events. When the server reports a client limit, it
	/// is also raised once per subscribed channel with a ClientLimitExceededEvent.
	/// </summary>
	public event NewChannelEventEventHandler ChannelEventCame;

	/// <summary>
	/// True only while the reading thread holds an open executor; cleared after each failure and on
	/// abort.
	/// </summary>
	public bool InfoChannelEstablished { get { return _start; } }

	#region Attributes

	/// <summary>
	/// IP & port сервера access
	/// </summary>
	private readonly string _server;

	/// <summary>
	/// Уникальный идентификатор
	/// </summary>
	private readonly Guid _id = Guid.NewGuid();

	/// <summary>
	/// Поток чтения
	/// </summary>
	private Thread _thread;

	/// <summary>
	/// Ссылка на активную транзакцию на сервер
	/// </summary>
	private ServerRequestExecutor _transaction;

	///<summary>
	/// подписка на события
	/// </summary>
	private readonly List<ChannelEventSubscription> _channelEventSubscriptions = new List<ChannelEventSubscription>();

	/// <summary>
	/// System event ids requested in every subscription; starts as all and is replaced only through
	/// SetAvailableSystemEvents.
	/// </summary>
	private SelectedItems<Guid> _systemEventsToSubscribe = SelectedItems<Guid>.CreateAll();

	/// <summary>
	/// Число запущенных инфоканалов
	/// </summary>
	private static int _refCount;

	#region Параметры для команд

	/// <summary>
	/// Когда была отправлена команда keepAlive последний раз
	/// </summary>
	private int _getTicks = Environment.TickCount;

	#endregion

	/// <summary>
	/// предыдущий id команды на подписку на события, для переподключения
	/// </summary>
	private Guid _prevSubscribeEventsRequestId = Guid.Empty;

	/// <summary>
	/// Асинхронный исполнитель
	/// </summary>
	private AsyncExecutor _asyncExecutor;

	/// <summary>
	/// Признак установленного соединения с сервером
	/// </summary>
	private volatile bool _start;

	/// <summary>
	/// Признак того, что идёт установка соединения
	/// </summary>
	private volatile bool _establishing;

	/// <summary>
	/// признак корректного завершения работы
	/// </summary>
	private bool _aborted;

	/// <summary>
	/// Для отписки от всех каналов в случае долгой неактивности
	/// </summary>
	private DelayedAction _switchOffSubscriptionTimer;

	/// <summary>
	/// Параметры авторизации
	/// </summary>
	private readonly AuthInfo _authInfo;

	/// <summary>
	/// Таймаут связи с сервером, мс
	/// </summary>
	private readonly int _timeout;

	/// <summary>
	/// Delay in ms before an unused channel is switched off; ConnectToServer also uses it as the
	/// config request timeout.
	/// </summary>
	private const int _sessionTimeout = 60000;

	/// <summary>
	/// Shared by all instances and created lazily by Logger.
	/// </summary>
	private static IMcLogger _logger;

	private static CommonConfig _clientCmnConfig;

	/// <summary>
	/// Guards _refCount, the switch-off timer and the start/stop of the reading thread.
	/// </summary>
	private static readonly object _syncInfoChannels = new object();
	/// <summary>
	/// Set by Initialize to the id the server reports; ResumeChannels uses it to pick a second
	/// channel to start.
	/// </summary>
	private static Guid _connectedServerId = Guid.Empty;
	/// <summary>
	/// Registry keyed by server id, rebuilt by EstablishInfoChannels.
	/// </summary>
	private static readonly Dictionary<Guid, InfoChannel> _infoChannels = new Dictionary<Guid, InfoChannel>();

	#endregion

	#region Constructors

	/// <summary>
	/// Инфоканал
	/// </summary>
	/// <param name="server">адрес сервера</param>
	/// <param name="authInfo">параметры аутентификации</param>
	/// <param name="timeout">таймаут, мсек</param>
	public InfoChannel(string server, AuthInfo authInfo, int timeout = 30000)
	{
		// Only stores settings; no thread or connection exists until StartReading.
		_server = server;
		_authInfo = authInfo;
		_timeout = timeout;
	}

	#endregion

	public bool IsConnecting { get { return _establishing; } }

	#region Thread

	/// <summary>
	/// Цикл обмена
	/// </summary>
	private void ExchangeLoop(object p)
	{
		// The outer catch gets whatever escapes the reconnect loop; it is logged unless SwitchOff
		// set _aborted.
		try
		{
			// Passed as the request's returnQualityLab flag, the inverse of AppSettings.ShowFQ.
			bool returnQualityLab = !AppSettings.ShowFQ;

			var request = new InfoChannelRequest(_server, _authInfo, returnQualityLab);
			// The same _id goes into every SubscribeEventsRequest built by this instance.
			request.SetId(_id);

			// Reconnect loop: each pass builds a new executor; only a thread abort or an exception
			// outside the inner handlers leaves it.
			while (true)
			{
				try
				{
					// настраиваем команду
					request.TimeoutMs = _timeout;

					// создаём объект потока кадров
					using (var sender = _transaction = new ServerRequestExecutor(request))
					{
						// Set once the executor is constructed, before any frame is read. If
						// construction throws, _establishing stays true, so the catch logs a
						// failed connect rather than a break.
						_start = true;
						_establishing = false;

						LogWriter.LogMessage(this, string.Format("Установлен инфоканал с сервером {0}.", _server));

						try
						{
							OnConnected();
						}
						catch (Exception ex)
						{
							LogWriter.LogException(this, ex, "");
						}

						// Resends the full subscription set on every connect, not only on the
						// first.
						RequestSubscribedEvents();

						while (true)
						{
							// A null frame means nothing was read; CheckTransaction then throws if
							// the executor has died, which sends control to the reconnect path.
							var st = _transaction.ReadFrame();
							if (st == null)
							{
								CheckTransaction();
							}
							else
							{
								#region Необходимо периодически дублировать подписку

								// только если требуется
								const double maxInterval = 60000;
								// Refresh is checked only when a frame arrives, so a silent stream
								// is never resubscribed. For example, when _getTicks is 60 001 ms
								// old, the next frame triggers a resend and resets the clock.
								if (TimeHelper.IsElapsed(_getTicks, maxInterval))
								{
									// необходимо время от времени повторить подписку на события
									RequestSubscribedEvents();

									// и обновить значение времени
									_getTicks = Environment.TickCount;
								}

								#endregion Необходимо периодически дублировать подписку

								// Any non-null frame that is not a CoreEvent raises
								// InvalidCastException here, which drops the connection and
								// triggers a reconnect.
								var coreEvent = (CoreEvent) st;

								// Keep-alive frames still drive the refresh check above but reach
								// no handler.
								if (coreEvent.RawEvent is KeepAliveEvent) continue;

								// A limit event is fanned out to each subscribed channel, and is
								// then also delivered as an ordinary event below.
								var limitException = coreEvent.RawEvent as ClientLimitExceededEvent;
								if (limitException != null)
								{
									NewChannelEventEventHandler handler = ChannelEventCame;
									if (handler != null)
									{
										var channelIds = new List<Guid>();
										// Ids are copied under the lock so that handlers run
										// without holding it.
										lock (_channelEventSubscriptions) channelIds.AddRange(_channelEventSubscriptions.Select(@params => @params.ChannelId));

										foreach (var channelId in channelIds)
										{
											var ev = CoreEvent.CreateChannelEvent(channelId,
													new ClientLimitExceededEvent(limitException.Limit),
													InitiatorProvider.GetInitiator(SystemInitiatorTypes.Normal),
													EventCategories.User);

											handler(this, new NewChannelEventEventArgs(ev, Guid.Empty));
										}
									}
								}

								// Guid.Empty as ChannelId selects the system handler; any other id
								// selects the channel handler.
								NewChannelEventEventHandler h = coreEvent.ChannelId == Guid.Empty ? SystemEventCame : ChannelEventCame;
								if (h != null)
									h(this, new NewChannelEventEventArgs(coreEvent, Guid.Empty));
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					// The abort comes from SwitchOff. ResetAbort lets the thread end by this
					// return instead of the exception propagating.
					if (_start) LogWriter.LogMessage(this, string.Format("Остановка инфо-канала с сервером {0}.", _server));
					_start = false;
					_establishing = false;
					Thread.ResetAbort();
					return;
				}
				catch (Exception ex)
				{
					// Reports only while running and when connected or connecting. Because both
					// flags are cleared after each failure and _establishing is set again only on
					// a successful reconnect, ConnectionBroken fires once per lost connection
					// rather than on every failed retry.
					if (!_aborted && (_start || _establishing))
					{
						if (_establishing)
						{
							LogWriter.LogError(this, ex, string.Format("Не удалось установить инфо-канал с сервером {0}.", _server));
							LogWriter.LogMessage(this, string.Format("Не удалось установить инфо-канал с сервером {0}.", _server));
							_establishing = false;
						}
						else
						{
							LogWriter.LogError(this, ex, string.Format("Обрыв инфо-канала с сервером {0}.", _server));
							LogWriter.LogMessage(this, string.Format("Обрыв инфо-канала с сервером {0}.", _server));
						}

						try
						{
							OnConnectionBroken();
						}
						catch (Exception exCon)
						{
							LogWriter.LogException(this, exCon, "");
						}
					}
				}

				_start = false;
				_establishing = false;

				// Waits 3000 ms before the next connection attempt.
				ThreadUtils.SleepSmart(3000);
			}
		}
		catch (Exception ex)
		{
			if (!_aborted)
				LogWriter.LogException(this, ex, "");
		}
	}

	/// <summary>
	/// Turns a dead executor into an exception so that ExchangeLoop's catch handles it as a broken
	/// link.
	/// </summary>
	private void CheckTransaction()
	{
		if (_transaction.IsAlive)
		{
			return;
		}
		throw new ServerRequestErrorException(Strings.ClientLib.InfoChannelLost);
	}

	#region operations with thread

	/// <summary>
	/// Включает поток
	/// </summary>
	public void StartReading()
	{
		// Shares its lock with SwitchOff, so a pending switch-off is either cancelled here or has
		// already finished before a new thread is created.
		lock (_syncInfoChannels)
		{
			if (_switchOffSubscriptionTimer != null) // если канал ожидает отключения по таймеру, то только отменяем его
			{
				_switchOffSubscriptionTimer.Stop();
				_switchOffSubscriptionTimer = null;
				// UnsubscribeEvents dropped the count before scheduling the switch-off.
				++_refCount;
				return;
			}

			// Created once per start cycle and disposed in SwitchOff; subscription requests are
			// sent only while it exists.
			if (_asyncExecutor == null)
                _asyncExecutor = new AsyncExecutor(string.Format("InfoChannel refresh subscription Id={0} Server={1}", _id, _server), 1, 0);

            // A running thread is reused. _refCount grows only when a new thread starts or a
            // pending switch-off is cancelled.
            if (_thread == null)
			{
				_thread = new Thread(ExchangeLoop)
				{
					Name = string.Format("iChReadingThread server = {0}", _server),
					IsBackground = true
				};
				// _establishing is set before Start, so IsConnecting is true at once and a failed
				// first connect gets logged.
				_aborted = false;
				_establishing = true;
				_thread.Start();
				++_refCount;
			}
		}
	}

	/// <summary>
	/// Выключает поток
	/// </summary>
	/// <param name="immediate">без задержки</param>
	public void StopReading(bool immediate = false)
	{
		// A channel that was never started has nothing to stop.
		if (_thread == null)
			return;

		// Immediate mode cancels any pending delayed switch-off and schedules a new one with delay
		// 0.
		if (immediate)
		{
			var stl = _switchOffSubscriptionTimer;
			if (stl != null)
				stl.Stop();

			_switchOffSubscriptionTimer = null;
		}

		// A switch-off that is already pending keeps its original deadline.
		if (_switchOffSubscriptionTimer != null)
			return;

		// SwitchOff rechecks this field, so when StartReading has cleared it, a fired action stops
		// nothing.
		_switchOffSubscriptionTimer = new DelayedAction("InfoChnSwitchOff", SwitchOff);
		_switchOffSubscriptionTimer.ActivateOnce(immediate ? 0 : _sessionTimeout);
	}

	/// <summary>
	/// подписка на получение событий
	/// </summary>
	/// <param name="channelEventSubscription"></param>
	public void SubscribeChannelEvents(ChannelEventSubscription channelEventSubscription)
	{
		// Takes this lock before _syncInfoChannels (inside StartReading); UnsubscribeEvents takes
		// them in the same order.
		lock (_channelEventSubscriptions)
		{
			UpdateChannelSubscription(channelEventSubscription);
			StartReading();

			// While not connected, the send is left to RequestSubscribedEvents on connect.
			if (_start)
				SendSubscribeEventRequest();
		}
	}

	public void SetAvailableSystemEvents(SelectedItems<Guid> availableSystemEvents)
	{
		if (availableSystemEvents == null) throw new ArgumentNullException("availableSystemEvents");

		lock (_channelEventSubscriptions)
		{
			// An unchanged set sends nothing.
			if(Equals(_systemEventsToSubscribe, availableSystemEvents)) return;

			_systemEventsToSubscribe = availableSystemEvents;

			if (_start)
				SendSubscribeEventRequest();
		}
	}

	/// <summary>
	/// Lets the reading thread send under the same lock that public subscription changes use.
	/// </summary>
	private void RequestSubscribedEvents()
	{
		lock (_channelEventSubscriptions)
		{
			SendSubscribeEventRequest();
		}
	}

	/// <summary>
	/// отписка от получения событий
	/// </summary>
	/// <param name="channelEventSubscription"></param>
	public void UnsubscribeEvents(ChannelEventSubscription channelEventSubscription)
	{
		lock (_channelEventSubscriptions)
		{
			RemoveChannelSubscription(channelEventSubscription);
			// Sent even when nothing was removed.
			SendSubscribeEventRequest();

			// Only a connected channel whose last subscription has gone can be stopped; with
			// _refCount at 1 the channel keeps running.
			if (_channelEventSubscriptions.Count == 0 && _start)
			{
				lock (_syncInfoChannels)
				{
					if (_refCount == 1) return;
					--_refCount;
				}
				StopReading(false);
			}
		}
	}

	/// <summary>
	/// Отправить запрос подписки на сервер
	/// </summary>
	private void SendSubscribeEventRequest()
	{
		// ToList copies the list for the async send; every caller holds the list's lock at this
		// point.
		var subscribeEventsRequest = new SubscribeEventsRequest(_server, _id, _channelEventSubscriptions.ToList(),
                                                            _systemEventsToSubscribe, _prevSubscribeEventsRequestId, _authInfo);
		// Each request carries the previous request's id. That id is updated even when no executor
		// exists and nothing is sent.
		_prevSubscribeEventsRequestId = subscribeEventsRequest.Id;

        if (_asyncExecutor != null)
            _asyncExecutor.ExecuteAsync(() => ServerRequestExecutor.SendCommandRequest(subscribeEventsRequest));
	}

	private void UpdateChannelSubscription(ChannelEventSubscription channelEventSubscription)
	{
		// Holds at most one entry per ChannelId.
		var subscription = _channelEventSubscriptions.Find(s => s.ChannelId == channelEventSubscription.ChannelId);
		if (subscription == null)
		{
			_channelEventSubscriptions.Add(channelEventSubscription);
			return;
		}

		// вычисляем объединение двух подписок
		var combinedValue = ChannelEventTypesHelper.GetCombinedValue(channelEventSubscription.ChannelEventTypes,
																	 subscription.ChannelEventTypes);

		// If the union adds nothing, the existing entry stays. Otherwise it is replaced by a new
		// subscription holding the union.
		if (combinedValue != subscription.ChannelEventTypes)
		{
			// если получилось что-то новое - заменяем текущую подписку
			_channelEventSubscriptions.Remove(subscription);
			var channelEventSubscription1 = new ChannelEventSubscription(channelEventSubscription.ChannelId, combinedValue);
			_channelEventSubscriptions.Add(channelEventSubscription1);
		}
	}

	private void RemoveChannelSubscription(ChannelEventSubscription channelEventSubscription)
	{
		var subscription = _channelEventSubscriptions.Find(s => s.ChannelId == channelEventSubscription.ChannelId);
		if (subscription == null) return;

		// вычисляем объединение двух подписок
		var combinedValue = ChannelEventTypesHelper.GetCombinedValue(channelEventSubscription.ChannelEventTypes,
																	 subscription.ChannelEventTypes);

		// Removes the entry only when the union equals the requested types, meaning the entry
		// holds nothing beyond them. Otherwise the entry stays whole, because types are never
		// subtracted.
		if (combinedValue == channelEventSubscription.ChannelEventTypes)
			// если объединение сошлось с запрашиваемым - удаляем совпавший элемент подписки
			_channelEventSubscriptions.Remove(subscription);
	}

	/// <summary>
	/// Останавливает поток чтения и освобождает ресурсы
	/// </summary>
	private void SwitchOff()
	{
		lock (_syncInfoChannels)
		{
			// A null timer means StartReading cancelled the switch-off.
			if (_switchOffSubscriptionTimer == null)
				return;

			_switchOffSubscriptionTimer = null;
			// Set before the abort, so the reading thread's handlers neither log nor raise
			// ConnectionBroken.
			_aborted = true;
			ThreadUtils.SleepInterruptAndAbort(_thread);

			if (_asyncExecutor != null)
				_asyncExecutor.Dispose();
			_asyncExecutor = null;

			// _transaction is not cleared; the next reading thread replaces it when it connects.
			if (_transaction != null)
				_transaction.Dispose();

			_thread = null;
		}
	}

	#region общение с клиентом

	/// <summary>
	/// Вызывает событие ConnectionBroken
	/// </summary>
	private void OnConnectionBroken()
	{
		var handler = ConnectionBroken;
		if (handler != null) handler(this, new EventArgs());
	}

	/// <summary>
	/// Вызывает событие Connected, если соединение установлено
	/// </summary>
	public void RaiseConnectedIfActive()
	{
		// Lets a late subscriber get Connected for a stream that is already open; the reading
		// thread raises the event on each connect.
		if (_start) OnConnected();
	}

	/// <summary>
	/// Вызывает событие Connected
	/// </summary>
	private void OnConnected()
	{
		var handler = Connected;
		if (handler != null) handler(this, new EventArgs());
	}

	#endregion общение с клиентом

	#endregion operations with thread

	#endregion Thread

	#region Logging

	public IMcLogger Logger
	{
		get
		{
			// Created lazily and without a lock; the result is shared by all instances.
			if (_logger == null)
				_logger = ErrorReporter.GetLogger("InfoChannel");

			return _logger;
		}
	}

	/// <summary>
	/// кастомизация лога
	/// </summary>
	/// <param name="info"></param>
	/// <returns></returns>
	public string GetFormattedLogStr(string info)
	{
		// Returns info unchanged.
		return info;
	}

	#endregion Logging

	#region статические поля

	public static CommonConfig ClientCmnConfig
	{
		get
		{
			return _clientCmnConfig;
		}
	}

	public static void ConnectToServer(ServerConnectionInfo connectionInfo)
	{
		// Fetches the single-user config from the server, then hands it to Initialize.
		var commonConfig = new ConfigProvider(
			ClientSession.CalcServer(connectionInfo.ServerIp, connectionInfo.ServerPort),
			connectionInfo.GetAuthInfo(),
			_sessionTimeout).GetSingleUserConfig();

		Initialize(connectionInfo.ServerIp, connectionInfo.ServerPort, commonConfig);
	}

	public static void Initialize(string serverIp, int serverPort, CommonConfig cmnConf)
	{
		var serverToCheck = ClientSession.CalcServer(serverIp, serverPort);

		_clientCmnConfig = cmnConf;

		// With a null config, only _clientCmnConfig is cleared and no request is sent.
		if (_clientCmnConfig != null)
		{
			// A reply that is not a ServerInfoEx raises an exception, so nothing past this point
			// runs.
			var serverInfo = ServerRequestExecutor.SendRequest(new ServerInfoRequest(serverToCheck)) as ServerInfoEx;
			if (serverInfo == null)
			{
				throw new NullReferenceException("serverInfo");
			}

			_connectedServerId = serverInfo.ServerId;

			// A known server gets its stored Ip and Port overwritten with the address in use now.
			// An unknown one falls back to the reported id and the given address.
			if (_clientCmnConfig.HasServer(serverInfo.ServerId))
			{
				SecServer server = _clientCmnConfig.GetServer(serverInfo.ServerId);

				if (string.Compare(server.Ip, serverIp, StringComparison.OrdinalIgnoreCase) != 0)
				{
					server.Ip = serverIp;
				}
				if (server.Port != serverPort)
				{
					server.Port = serverPort;
				}

				ClientSession.ConnectedCmnSrvId = server.Id;
				ClientSession.ConnectedServer = ClientSession.CalcServer(server.Ip, server.Port);
			}
			else
			{
				ClientSession.ConnectedCmnSrvId = serverInfo.ServerId;
				ClientSession.ConnectedServer = ClientSession.CalcServer(serverIp, serverPort);
			}
			ClientSession.ClientIp = serverInfo.ClientIp;
		}
	}

	public static void ResumeChannels(AuthInfo authInfo)
	{
		// Replaces registry entries with new, unstarted instances.
		EstablishInfoChannels(_clientCmnConfig, authInfo);

		if (_infoChannels.Count > 0)
		{
			var first = _infoChannels.Values.First();
			// Only this first channel, plus the one for the connected server, is started. Other
			// channels start when a subscription calls StartReading.
			first.StartReading();

			if (_connectedServerId == Guid.Empty || first.Id == _connectedServerId)
				return;

			var connected = _infoChannels.FirstOrDefault(item => item.Key == _connectedServerId).Value;
			if (connected != null)
				connected.StartReading();
		}
	}

	public static void EstablishInfoChannels(CommonConfig cmnConf, AuthInfo authInfo)
	{
		foreach (SecServer server in cmnConf.Servers)
		{
			EstablishInfoChannelForServer(server.Id, cmnConf, authInfo);
		}
	}

	public static void EstablishInfoChannelForServer(Guid serverId, CommonConfig cmnConf, AuthInfo authInfo)
	{
		SecServer server = cmnConf.GetServer(serverId);
		var address = ClientSession.CalcServer(server.Ip, server.Port);
		// The timeout depends on the server's UseFastReservation setting.
		int timeout = ServerRequestExecutor.GetTimeout(server.UseFastReservation);

		var infoChannel = new InfoChannel(address, authInfo, timeout);

		// An existing entry for the same id is replaced by the new instance.
		if (_infoChannels.ContainsKey(server.Id))
			_infoChannels.Remove(server.Id);

		_infoChannels.Add(server.Id, infoChannel);
	}

	public static InfoChannel GetByChannel(Guid channelId)
	{
		SecServer server = _clientCmnConfig != null ? _clientCmnConfig.GetServerByChannel(channelId) : null;
		// Returns null when there is no config, no server for the channel, or no registered
		// channel for that server.
		if (server == null || !_infoChannels.ContainsKey(server.Id))
			return null;

		return _infoChannels[server.Id];
	}

	public static InfoChannel GetByReservingChannel(Guid channelId)
	{
		if (_clientCmnConfig == null)
			return null;

		SecServer server = _clientCmnConfig.GetReservingServerByChannel(channelId);
		if (server == null)
			return null;

		// Unlike GetByChannel, the indexer throws KeyNotFoundException when the reserving server
		// has no registered channel.
		return _infoChannels[server.Id];
	}

	public static IEnumerable<InfoChannel> GetAll()
	{
		// Returns the live registry view, not a copy.
		return _infoChannels.Values;
	}

	public static void StopServer(Guid serverId)
	{
		// Delayed stop: the channel switches off after _sessionTimeout unless it is restarted.
		_infoChannels[serverId].StopReading(false);
	}

	public static void StopAll()
	{
		foreach (var infoChannel in _infoChannels.Values)
		{
			// Schedules a switch-off with zero delay for every registered channel.
			infoChannel.StopReading(true);
		}
	}

	#endregion статические поля
}
