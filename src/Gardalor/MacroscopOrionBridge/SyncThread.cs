/*
 * Bridges Macroscop video channels with the Orion security system. The constructor registers this
 * object as the current Api and subscribes to configuration-change system events. Start runs
 * SyncThreadFunc on a worker thread, which loads the server configuration and reconciles the two
 * index-aligned settings lists (MacroscopIds and OrionIds). It then creates and attaches real-time
 * channels, connects to Orion and loops over _eventsQueue: datagrams from Orion are handled by
 * opcode, and outgoing events are forwarded once the handshake is done. Monitor windows are
 * created and closed on the WPF dispatcher under a lock on _activeMonitors. Stop interrupts the
 * thread and Detach resets all shared state; Restart queues Stop followed by Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Threading;
using Gardalor.Util;
using Gardalor.RealTimeFrameProviding;
using Gardalor.OrionCOMPacket;
using Gardalor.OrionCOMBridge;
using Gardalor.MacroscopSDK.Plugins;
using Gardalor.Config;
using Gardalor.ArchiveFramesProviding;
using Gardalor.MacroscopSDK;
using CommonTools.DataQueue;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// Разделяемый класс
    /// </summary>
    public partial class SyncThread : IService, Api, IRtChannelsProvider
    {
        /// <summary>
        /// Pixel step used to cascade monitor windows and to grow or shrink _monitorPositionOffset
        /// in tiled placement and in the hide/close handlers.
        /// </summary>
        private const int MonitorOffset = 39;

        private readonly ICommonConfigController _commonConfigController;
        private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly IChannelsConfigReader _channelsConfigReader;
        private readonly IMultiServerConfigReader _multiServerConfigReader;
        private readonly FrameDecodingService _frameDecodingService;
        private readonly Guid _syncThreadId = Guid.NewGuid();
        /// <summary>
        /// Holds work for the sync loop: EventFromOrion items queued by OnPacketFromOrion and
        /// EventToOrion items queued by OnConnectorIsChanged. The loop dequeues with a 500 ms wait
        /// and Detach clears it. The capacity is 256; the meaning of the two flags belongs to
        /// DataQueue.
        /// </summary>
        private readonly DataQueue<InternalEvent> _eventsQueue = new DataQueue<InternalEvent>(256, false, false);
        /// <summary>
        /// Static, so the storage is shared across instances and each constructor call replaces it.
        /// </summary>
        private static PersistentConnectionServersUrlsStorage _connectionServersUrlsStorage;
        /// <summary>
        /// One window per Macroscop channel id; the dispatcher callbacks below change it only while
        /// holding lock(_activeMonitors).
        /// </summary>
        private Dictionary<Guid, VideoViewForm> _activeMonitors = new Dictionary<Guid, VideoViewForm>();
        /// <summary>
        /// The key is a position in Settings.Instance.MacroscopIds/OrionIds, found with IndexOf on
        /// the Orion camera number, not the Orion number itself.
        /// </summary>
        private readonly Dictionary<Int32, OrionCameraState> _orionCamerasStates = new Dictionary<int, OrionCameraState>();
        /// <summary>
        /// Real-time channels held by the bridge, keyed by Macroscop channel id; Detach clears it
        /// and CheckAndRemoveRTChannels prunes unbound ones.
        /// </summary>
        private Dictionary<Guid, RealTimeCameraChannel> _channelsList = new Dictionary<Guid, RealTimeCameraChannel>();
        /// <summary>
        /// Becomes true only after a ClientInfoQuery has been answered; until then, dequeued
        /// EventToOrion items are dropped. It is volatile because Detach and the loop can run on
        /// different threads.
        /// </summary>
        private volatile bool _orionIsReadyToGetDatagrams;
        /// <summary>
        /// Start coordinate for new rows in tiled placement. It grows by MonitorOffset when the
        /// screen is full and shrinks when a window at a multiple of it is hidden or closed, never
        /// going below zero.
        /// </summary>
        private int _monitorPositionOffset;
        private ThreadWrapper _syncThread;
        private readonly IClientRealTimeSystemEventsChannel _clientRealTimeSystemEventsChannel = new ClientRealTimeSystemEventsChannel();
        /// <summary>
        /// Shared queue that every attached real-time channel posts into; its notifications are
        /// posted to the client context's synchronization context and handled by
        /// OnRealTimeChannelEvent.
        /// </summary>
        private readonly ChannelEventQueue _channelsEventQueue = new ChannelEventQueue(8*1024, false);
        private readonly CommonContext _context;

        private CommonConfig _cmnConf;
        /// <summary>
        /// CreateAndShowMonitor and GetNextMontiorPosition reach state through this static rather
        /// than through this.
        /// </summary>
        public static SyncThread Instance;

        /// <summary>
        /// Stores the dependencies, resets the tiling offset and makes this object the current Api.
        /// It then starts the client context's common filter, wires channel notifications and
        /// subscribes, under a fixed subscriber id, to CmnConfigChangedEvent only.
        /// </summary>
        public SyncThread(ICommonConfigController commonConfigController, ArchiveFramesReceiverFabric archiveFramesReceiverFabric, IChannelsConfigReader channelsConfigReader, IMultiServerConfigReader multiServerConfigReader, PersistentConnectionServersUrlsStorage connectionServersUrlsStorage)
        {
            _commonConfigController = commonConfigController;
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _channelsConfigReader = channelsConfigReader;
            _multiServerConfigReader = multiServerConfigReader;
            _connectionServersUrlsStorage = connectionServersUrlsStorage;

            _monitorPositionOffset = 0;

            ApiProvider.SetCurrentApi(this);

            CommonContextHolder commonContext = ClientContextProvider.GetClientContext().GetClientClientContext();
            _context = commonContext.GetContext();
            _context.StartCommonFilter();
            // Channel events are delivered through the context's synchronization context, so
            // OnRealTimeChannelEvent runs there rather than on the thread that posted them.
            _channelsEventQueue.SetNotifyData(_context.GetCurrentSynchronizationContext(), new SendOrPostCallback(OnRealTimeChannelEvent), false);
            var subscriberId = new Guid("{606DD64D-1F2E-4845-835E-E60F9F5BF796}");
            // Any earlier subscription under the same id is removed first, so constructing the
            // bridge again leaves a single handler for that id.
            RealTimeSystemEventsChannel.UnsubscribeEvents(subscriberId);
            RealTimeSystemEventsChannel.SubscribeEvents(subscriberId, new SystemEventsSubscriber(SelectedItems<Guid>.CreateSelective(typeof(CmnConfigChangedEvent).GUID), CmnConfigChangeEventHandler));
        }

		public event Action<Guid> RtChannelAdded;
		public event Action<Guid> RtChannelRemoving;
		public event Action<Guid> RtChannelRemoved;
		public event Action<Guid> RtChannelStoped;
		public event Action<Guid> RtChannelStarted;

        /// <summary>
        /// Any raw event that is not a CmnConfigChangedEvent is ignored; a matching one is passed
        /// to OnConfigChangedCritical on the controller.
        /// </summary>
        private void CmnConfigChangeEventHandler(object sender, NewChannelEventEventArgs ea)
        {
            var cmnConfigChangedEvent = ea.ChEvent.RawEvent as CmnConfigChangedEvent;
            if (cmnConfigChangedEvent != null)
            {
                _commonConfigController.OnConfigChangedCritical();
            }
        }
            

        /// <summary>
        /// Exposes the live dictionary, not a copy. Callers should lock on it as the methods here
        /// do, and a replacement set through the setter becomes the object those locks use.
        /// </summary>
        public Dictionary<Guid, VideoViewForm> ActiveMonitors
        {
            get { return _activeMonitors; }
            set { _activeMonitors = value; }
        }

        #region Обработка событий Ориона
        /// <summary>
        /// Disconnect callback given to OrionBridge; Restart only queues the Stop/Start pair on the
        /// dispatcher and does not block here.
        /// </summary>
        private void OnOrionDisconnected()
        {
            Program.Log("Разорвано подключение с Орионом");
            Restart();
        }

        /// <summary>
        /// Only queues the datagram, so all Orion handling happens on the sync thread, in arrival
        /// order.
        /// </summary>
        private void OnPacketFromOrion(OrionDatagram datagram)
        {
            Program.Log("Получена датаграмма от Ориона: " + datagram.Opcode);
            _eventsQueue.Enqueue(new EventFromOrion(datagram));
        }

        /// <summary>
        /// The work is queued with BeginInvoke, so the call returns at once and the window code
        /// runs on the UI thread. A visible window for the channel is restored, set to the
        /// requested topmost state and activated. An invisible one is dropped and replaced by a new
        /// window.
        /// </summary>
        public void CreateAndShowMonitor(Guid channelId, bool topmost)
        {
            var act = new CallbackDelegate(() =>
                {
                    try
                    {
                        lock (_activeMonitors)
                        {
                            VideoViewForm monitor;
                            if (_activeMonitors.ContainsKey(channelId))
                            {
                                monitor = _activeMonitors[channelId];
                                if (monitor.IsVisible)
                                {
                                    monitor.WindowState = WindowState.Normal;
                                    monitor.Topmost = topmost;
                                    monitor.Activate();
                                    // Returning inside the lock releases it; no channel is created
                                    // for a window that is already visible.
                                    return;
                                }
                                // A window that is no longer visible is forgotten here so that the
                                // new one below takes its key.
                                _activeMonitors.Remove(channelId);
                            }

                            monitor = new VideoViewForm(_archiveFramesReceiverFabric, _channelsConfigReader, _multiServerConfigReader);
                            // The window is registered before it is shown. GetNextMontiorPosition
                            // expects the window being placed to be an entry already: it treats a
                            // count of 1 as the first window and the entry before last as the
                            // previous one.
                            _activeMonitors.Add(channelId, monitor);

                            // The bridge list receives a channel created with the flag true, and
                            // only if the id is not there yet; the window gets its own channel
                            // created with the flag false. Example: the user closes channel A's
                            // window and Orion asks to show A again; A is already listed, so only
                            // a new window channel is made.
                            lock (_channelsList)
                            {
                                if (!_channelsList.ContainsKey(channelId))
                                {
                                    RealTimeCameraChannel rtChannel = VideoServerBridge.Instance.CreateRealTimeCameraChannel(channelId, true);
                                    // Added through Instance rather than this; both refer to the
                                    // same dictionary only when Instance is this object.
                                    Instance.ChannelsList.Add(channelId, rtChannel);
                                }
                            }
                            RealTimeCameraChannel channel = VideoServerBridge.Instance.CreateRealTimeCameraChannel(channelId, false);
                            monitor.SetRtChannel(channel);
                            monitor.Topmost = topmost;
                            monitor.Show();
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.HandleException(ex);
                    }
                });

            // Every dispatcher call in this class uses SDKCommon.DefaultPluginDispatcherPriority.
            Application.Current.Dispatcher.BeginInvoke(act, SDKCommon.DefaultPluginDispatcherPriority, null);
        }

        /// <summary>
        /// Closes and forgets the channel's window on the UI thread; the call does nothing if there
        /// is no window for the channel.
        /// </summary>
        public void HideMonitor(Guid channelId)
        {
            var act = new CallbackDelegate(() =>
                {
                    try
                    {
                        lock (_activeMonitors)
                        {
                            VideoViewForm monitor;
                            if (!_activeMonitors.TryGetValue(channelId, out monitor))
                            {
                                return;
                            }
                            // When the window's Top is a whole multiple of the offset, the offset
                            // steps back by MonitorOffset, clamped at zero. Example: offset 78 and
                            // Top 156 give an offset of 39. With an offset of zero, the double
                            // remainder is NaN, so the test fails and the offset stays zero.
                            if (monitor.Top % _monitorPositionOffset == 0)
                            {
                                _monitorPositionOffset -= MonitorOffset;
                                if (_monitorPositionOffset < 0)
                                {
                                    _monitorPositionOffset = 0;
                                }
                            }

                            monitor.Close();
                            _activeMonitors.Remove(channelId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.HandleException(ex);
                    }
                });

            Application.Current.Dispatcher.BeginInvoke(act, SDKCommon.DefaultPluginDispatcherPriority, null);

        }

        /// <summary>
        /// Applies the same offset rule as HideMonitor but does not close the window itself. It
        /// then drops real-time channels that have no Orion binding. The nested lock on
        /// _channelsList is taken inside _activeMonitors, the same order CreateAndShowMonitor uses.
        /// </summary>
        public void OnMonitorClosed(Guid channelId)
        {
            var act = new CallbackDelegate(() =>
                {
                    try
                    {
                        lock (_activeMonitors)
                        {
                            if (!_activeMonitors.ContainsKey(channelId))
                            {
                                return;
                            }

                            VideoViewForm monitor = _activeMonitors[channelId];
                            if (monitor.Top % _monitorPositionOffset == 0)
                            {
                                _monitorPositionOffset -= MonitorOffset;
                                if (_monitorPositionOffset < 0)
                                {
                                    _monitorPositionOffset = 0;
                                }
                            }

                            _activeMonitors.Remove(channelId);
                            // Runs while _activeMonitors is still locked; it takes _channelsList
                            // next.
                            CheckAndRemoveRTChannels();
                        }
                    }
                    catch (Exception ex)
                    {
                        Program.HandleException(ex);
                    }
                });

            Application.Current.Dispatcher.BeginInvoke(act, SDKCommon.DefaultPluginDispatcherPriority, null);
        }
        #endregion
        #region Код для работы с Macroscop

        /// <summary>
        /// Attached to ConfigOnServerChangedCritical by SyncThreadFunc after the first
        /// configuration has arrived. A restart is queued only when both Id and RevId differ from
        /// the cached _cmnConf; if either one matches, nothing happens.
        /// </summary>
        private void OnMacroscopConfigChanged()
        {
            CommonConfig receivedConfig = _commonConfigController.GetCommonConfig();

            if (receivedConfig.Id == this._cmnConf.Id)
            {
                return;
            }

            if (receivedConfig.RevId == this._cmnConf.RevId)
            {
                return;
            }

            // The restart runs on the dispatcher: it sets the status, waits one second, then calls
            // Stop and Start with Kostyl.ShowCurrentStatus false between them and true again
            // afterwards.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Kostyl.SetSyncThreadStatus(SyncThreadStatus.ConfigurationChanged);

                    Program.Log("Изменилась конфигурация Macroscop, глобальный рестарт...");
                    ThreadUtils.SleepSmart(1000);
                    Kostyl.ShowCurrentStatus = false;
                    Stop();
                    Start();
                    Kostyl.ShowCurrentStatus = true;
                }), SDKCommon.DefaultPluginDispatcherPriority, null);
        }

        /// <summary>
        /// Called by the sync thread once the server configuration is in. It caches the
        /// configuration as _cmnConf and logs in as a native user from Settings, with channel-mode
        /// changes and recording management turned off. It then reconciles the settings lists. Any
        /// exception goes to Program.HandleException and the thread carries on.
        /// </summary>
        private void OnConfigurationReceived()
        {
            try
            {
                int serverPort;
                // An empty or unparsable port setting falls back to 8080.
                if (!Int32.TryParse(Settings.Instance.ServerPort, out serverPort))
                {
                    serverPort = 8080;
                }

                this._cmnConf = ClientContextWithSc.ClientCmnConfig;
                ConnectionAuthInfo adminLogin = new ConnectionAuthInfo(Settings.Instance.ServerIP, serverPort, Settings.Instance.UserName, Settings.Instance.UserPasswordHash, UserType.Native);
                CurrentUserHandler.SetCurrentUser(adminLogin);
                CurrentUserHandler.CurrentUser.Group.CanChangeChannelMode = false;
                CurrentUserHandler.CurrentUser.Group.CanManageRec = false;

                // MacroscopIds and OrionIds are index-aligned: entry i of OrionIds is the Orion
                // camera number bound to channel i, and -1 means unbound. This code changes the
                // two lists together, under this lock.
                lock (Settings.Instance.MacroscopIds)
                {
                    bool settingsAreChanged = false;

                    // Проверяем, что все каналы существуют
                    for (var i = 0; i < Settings.Instance.MacroscopIds.Count; )
                    {
                        // The index advances only when an entry is kept; after a removal, the next
                        // entry has shifted into position i. Example: for [A, B, C] with B
                        // missing, i = 1 removes B, then C at index 1 is checked next.
                        Guid macroscopId = Settings.Instance.MacroscopIds[i];
                        SecChannel channel = ClientContextWithSc.ClientCmnConfig.ChannelsConfig.GetChannel(macroscopId);
                        if (channel == null || channel.IsDisabled)
                        {
                            Settings.Instance.OrionIds.RemoveAt(i);
                            Settings.Instance.MacroscopIds.RemoveAt(i);
                            settingsAreChanged = true;
                        }
                        else
                        {
                            i++;
                        }
                    }

                    // Проверяем, для всех новых каналов Макроскопа добавляем пустую запись
                    foreach (SecChannel channel in ClientContextWithSc.ClientCmnConfig.ChannelsConfig.SecChannels)
                        if (Settings.Instance.MacroscopIds.IndexOf(channel.Id) == -1)
                        {
                            // A configured channel not yet in the settings gets an unbound entry
                            // (-1) appended, unless it is disabled.
                            if (channel.IsDisabled)
                            {
                                continue;
                            }
                            Settings.Instance.MacroscopIds.Add(channel.Id);
                            Settings.Instance.OrionIds.Add(-1);
                            settingsAreChanged = true;
                        }

                    // Settings are written only if a removal or addition happened.
                    if (settingsAreChanged)
                    {
                        Program.Log("Необходимо пересохранение настроек...");
                        Settings.Instance.SaveSettings();
                        Program.Log("ok");
                    }
                }
            }
            catch (Exception ex)
            {
                Program.HandleException(ex);
            }
        }
        #endregion
        #region Код для работы с Орионом

        /// <summary>
        /// Blocks, retrying once a second, until OrionBridge connects to the configured URL; the
        /// loop has no cancellation check.
        /// </summary>
        private void WaitConnectionWithOrion()
        {
            Program.Log("Установление COM-моста с Орионом...");
            Kostyl.SetSyncThreadStatus(SyncThreadStatus.ConnectingToOrion);
            while (!OrionBridge.Instance.Connect(Settings.Instance.OrionServerUrl))
            {
                ThreadUtils.SleepSmart(1000);
            }
            Program.Log("ок");
        }

        /// <summary>
        /// Расчет наиболее подходящего IP-адреса плагина для подключения к серверу Ориона
        /// </summary>
        /// <param name="orionIp"> IP-адрес Ориона </param>
        /// <returns> IP-адрес плагина </returns>
        private IPAddress CalcBestIPAddress(IPAddress orionIp)
        {
            try
            {
                // Если в настройках указан адрес - возвращаем его
                IPAddress ipAddress;
                // An explicit, parsable address in the settings always takes precedence.
                if (!string.IsNullOrEmpty(Settings.Instance.IpAddress) && IPAddress.TryParse(Settings.Instance.IpAddress, out ipAddress))
                {
                    return ipAddress;
                }
                // The host addresses are compared with Orion's only when OrionConnectLocal is
                // true; otherwise loopback is used.
                if (!(Settings.Instance.OrionConnectLocal))
                {
                    return IPAddress.Loopback;
                }
                // Получаем все IP-адреса компа
                IPAddress[] ownIpAdresses = Dns.GetHostAddresses(Dns.GetHostName());
                // Создаем массив, в который добавляем адрес loopback
                IPAddress[] addresses = new IPAddress[ownIpAdresses.Length + 1];
                // Переносим исходный массив в расширенный и добавляем loopback в конец
                Array.Copy(ownIpAdresses, addresses, ownIpAdresses.Length);
                // Loopback is placed last, so it is chosen only when its matching prefix is
                // strictly longer than that of every host address; ties keep the earlier address.
                addresses[ownIpAdresses.Length] = IPAddress.Loopback;
                // Расчет наиболее подходящего IP-адреса
                var orionBytes = orionIp.GetAddressBytes();
                // Starting at index 0 means the first host address is returned when no candidate
                // shares even its first byte with Orion's.
                int resultIndex = 0;
                int resultCount = 0;
                for (int i = 0; i < addresses.Length; i++)
                {
                    var currBytes = addresses[i].GetAddressBytes();
                    int count = 0;
                    for (; count < orionBytes.Length; count++)
                    {
                        if (currBytes[count] != orionBytes[count])
                        {
                            break;
                        }
                    }
                    if (count > resultCount)
                    {
                        resultIndex = i;
                        resultCount = count;
                    }
                }
                return addresses[resultIndex];
            }
            catch (Exception)
            {
            }
            // Reached only through the catch, so any failure, including the DNS lookup, yields
            // loopback.
            return IPAddress.Loopback;
        }

        #endregion

        /// <summary>
        /// Worker body started by Start. It clears earlier state, fetches the configuration,
        /// reconciles the settings and creates and attaches channels. It then waits for camera
        /// states and for at least one binding, connects to Orion and runs the event loop until it
        /// is cancelled.
        /// </summary>
        private void SyncThreadFunc(ThreadArgs threadArgs)
        {
            try
            {
                // Clears channels, states and queued events and closes any windows left from a
                // previous run before anything new is built.
                Detach();
                Kostyl.SetSyncThreadStatus(SyncThreadStatus.GettingConfiguration);
                Program.Log("Получение конфигурации...");
                // Asks the server for its configuration every 500 ms until it succeeds or the
                // thread is cancelled.
                while (threadArgs.IsNotCanceled && !VideoServerBridge.Instance.GetConfigFromServer())
                {
                    ThreadUtils.SleepSmart(500);
                }
                OnConfigurationReceived();

                // Attached only now because OnMacroscopConfigChanged reads _cmnConf, which
                // OnConfigurationReceived has just set; Stop detaches it.
                _commonConfigController.ConfigOnServerChangedCritical += OnMacroscopConfigChanged;
                Program.Log("ок");

                Program.Log("Получение инфо-каналов...");
                ClientContextWithSc.CheackIntervalForChangeServerWcfCall(AuthInfo.CreateFromStrings(Settings.Instance.UserName, Settings.Instance.UserPasswordHash));
                Program.Log("ок");

                Program.Log("Создание каналов реального времени...");
                var channelsForRemoving = new List<Guid>();

                // Проход по оставшимся каналам
                int createdChannelsCount = 0;
                // Only bound entries (Orion id not -1) get a real-time channel. A null result
                // marks the Macroscop id for removal from the settings, and an exception for one
                // entry is logged before the loop moves on.
                for (int i = 0; i < Settings.Instance.MacroscopIds.Count; i++)
                {
                    try
                    {
                        Guid macroscopId = Settings.Instance.MacroscopIds[i];
                        Int32 orionId = Settings.Instance.OrionIds[i];
                        if (orionId == -1)
                        {
                            continue;
                        }
                        RealTimeCameraChannel rtChannel;

                        rtChannel = VideoServerBridge.Instance.CreateRealTimeCameraChannel(macroscopId, true);
                        
                        //если канал не создался тогда добавляем его в список каналов для удаления
                        if (rtChannel == null)
                        {
                            channelsForRemoving.Add(macroscopId);
                            continue;
                        }

                        createdChannelsCount++;
                        // Keyed by the channel's own ChannelId rather than by the settings id.
                        _channelsList.Add(rtChannel.ChannelId, rtChannel);
                    }
                    catch (Exception ex)
                    {
                        Program.HandleException(ex);
                    }
                }
                // Removals happen after the loop, so the index-driven loop above never sees the
                // lists shrink.
                if (channelsForRemoving.Count != 0)
                {
                    Program.Log("Обнаружен список каналов для удаления. Выполняем удаление...");
                    foreach (Guid channelForRemoving in channelsForRemoving)
                    {
                        // The index is read before Remove so that the same position can be taken
                        // out of OrionIds, keeping both lists aligned.
                        int index = Settings.Instance.MacroscopIds.IndexOf(channelForRemoving);
                        Settings.Instance.MacroscopIds.Remove(channelForRemoving);
                        if (index != -1)
                        {
                            Settings.Instance.OrionIds.RemoveAt(index);
                        }
                    }
                    Settings.Instance.SaveSettings();
                    Program.Log("ok");
                }
              
                Program.Log("Запуск каналов реального времени...");
                // Attaching the shared queue is what starts event delivery from each channel to
                // OnRealTimeChannelEvent.
                foreach (RealTimeCameraChannel rtChannel in _channelsList.Values)
                {
                    rtChannel.AttachEventQueue(_syncThreadId, _channelsEventQueue);
                }

                // Ждем, пока все каналы отправят настройки MDetector и записи
                var syncThreadTimeout = Environment.TickCount;
                // Waits up to 60 s, checking once a second, until there is one camera state per
                // created channel. Subtracting TickCount values stays correct across its
                // wraparound because int subtraction wraps the same way.
                while (threadArgs.IsNotCanceled && (Environment.TickCount - syncThreadTimeout < 60 * 1000))
                {
                    lock (_orionCamerasStates)
                    {
                        if (_orionCamerasStates.Count == createdChannelsCount)
                        {
                            break;
                        }
                    }
                    ThreadUtils.SleepSmart(1000);
                }

                Program.Log("ок");
                // The settings form is told about the configuration only after the channels exist.
                SettingsForm.Instance.OnConfigurationReceived();

                Program.Log("Проверка конфигурации...");
                // The loop ends once any OrionIds entry is not -1, which sets configurationIsEmpty
                // to true. With no bindings, the thread stays here, rechecking every 500 ms, until
                // one is made or the thread is cancelled.
                var configurationIsEmpty = false;
                while (threadArgs.IsNotCanceled && !configurationIsEmpty)
                {
                    //перепроверяем, если нет привязок, ждем пока пользователь придет и настроит камеры
                    lock (Settings.Instance.MacroscopIds)
                    {
                        for (int i = 0; i < Settings.Instance.OrionIds.Count; i++)
                        {
                            if (Settings.Instance.OrionIds[i] != -1)
                            {
                                configurationIsEmpty = true;
                                break;
                            }
                        }
                    }
                    // The WaitingForSettings status is set on every pass, including the pass that
                    // found a binding.
                    Kostyl.SetSyncThreadStatus(SyncThreadStatus.WaitingForSettings);
                    ThreadUtils.SleepSmart(500);
                }
                Program.Log("ок");

                // A new bridge is made on each run, with its disconnect and receive callbacks
                // wired to this object before it connects.
                OrionBridge.Instance = new OrionBridge
                {
                    OnDisconnectedHandler = OnOrionDisconnected,
                    OnEventReceivedHandler = OnPacketFromOrion
                };
                WaitConnectionWithOrion();
                Kostyl.SetSyncThreadStatus(SyncThreadStatus.Active);

                // The 500 ms queue wait lets the loop check for cancellation about twice a second
                // when idle.
                while (threadArgs.IsNotCanceled)
                {
                    InternalEvent intEvent = _eventsQueue.Dequeue(500);
                    if (intEvent == null)
                    {
                        continue;
                    }
                    if (intEvent is EventFromOrion)
                    {
                        OrionDatagram datagram = ((EventFromOrion)intEvent).Datagram;
                        OrionOpcode opcode = datagram.Opcode;
                        switch (opcode)
                        {
                            // Confirmations and info responses from Orion need no action.
                            case OrionOpcode.CmdExecConfirm:
                                break;

                            case OrionOpcode.ClientInfoResponse:
                                break;

                            // Handshake: the plugin's own address is chosen from Orion's source
                            // address and the response is sent. Only after that does the loop
                            // start forwarding EventToOrion items.
                            case OrionOpcode.ClientInfoQuery:
                                Program.Log("Адрес Ориона: " + datagram.SourceAddress);
                                OrionBridge.Instance.OwnIPAddress = CalcBestIPAddress(datagram.SourceAddress);
                                Program.Log("Расчетный IP: " + OrionBridge.Instance.OwnIPAddress);
                                OrionBridge.Instance.Send(new OrionDatagram(OrionOpcode.ClientInfoResponse));
                                _orionIsReadyToGetDatagrams = true;
                                break;

                            // Packets come in pairs and only the first packet of each pair is
                            // read, for both the event type and the monitor number. An unknown
                            // number is logged and its pair skipped, and one CmdExecConfirm is
                            // sent for the whole datagram.
                            case OrionOpcode.MonitorCmd:
                                // Идем по парам: тип события и номер монитора
                                for (int i = 0; i < datagram.Packets.Length; i += 2)
                                {
                                    OrionEventPacket packet = datagram.Packets[i];
                                    Guid channelId;
                                    lock (Settings.Instance.MacroscopIds)
                                    {
                                        // Проверка существования монитора
                                        int macroscopIndex = Settings.Instance.OrionIds.IndexOf(packet.CameraID);
                                        if (macroscopIndex == -1)
                                        {
                                            Program.Log(string.Format("Передан неверный номер монитора {0}", packet.CameraID));
                                            // Continuing moves to the next pair and releases the
                                            // lock as it leaves the block.
                                            continue;
                                        }
                                        channelId = Settings.Instance.MacroscopIds[macroscopIndex];
                                    }
                                    // A show request goes to the client's alarm monitor in
                                    // InClient mode, otherwise to a topmost window of the plugin's
                                    // own; a hide request is acted on only in InOwnWindow mode.
                                    if (packet.EventType == OrionCameraEvent.OnShowMonitor)
                                    {
                                        if (Settings.Instance.MonitorsShowType == MonitorsShowType.InClient)
                                        {
                                            VideoServerBridge.Instance.ShowInAlarmMonitorRequest(channelId);
                                        }
                                        else
                                        {
                                            CreateAndShowMonitor(channelId, true);
                                        }
                                    }
                                    else if (packet.EventType == OrionCameraEvent.OnHideMonitor
                                        && Settings.Instance.MonitorsShowType == MonitorsShowType.InOwnWindow)
                                    {
                                        HideMonitor(channelId);
                                    }
                                }
                                OrionBridge.Instance.Send(new OrionDatagram(OrionOpcode.CmdExecConfirm));
                                break;

                            // Each packet is one command, except a PTZ command, which uses two
                            // packets. A reply datagram is sent for every command. The settings
                            // lock and then the states lock are held throughout, the same order
                            // CameraStateQuery takes.
                            case OrionOpcode.CameraCmd:
                                lock (Settings.Instance.MacroscopIds)
                                {
                                    lock (_orionCamerasStates)
                                    {
                                        for (int i = 0; i < datagram.Packets.Length; )
                                        {
                                            OrionCameraEvent eventType = datagram.Packets[i].EventType;
                                            int macroscopID = datagram.Packets[i].CameraID;
                                            int presetNum = -1;
                                            if (eventType == OrionCameraEvent.OnPTZCommand)
                                            {
                                                // A PTZ command missing its second packet is
                                                // answered with CmdExecError, and the break ends
                                                // processing of the rest of the datagram.
                                                if (i + 1 >= datagram.Packets.Length)
                                                {
                                                    Program.Log("Передана неполная команда PTZ");
                                                    OrionBridge.Instance.Send(new OrionDatagram(OrionOpcode.CmdExecError));
                                                    break;
                                                }
                                                macroscopID = datagram.Packets[1].CameraID;
                                                presetNum = datagram.Packets[0].CameraID;
                                                // Both packets of the PTZ pair are consumed before
                                                // the next command.
                                                i += 2;
                                            }
                                            else
                                            {
                                                i++;
                                            }

                                            // The Orion camera number is looked up in OrionIds.
                                            // The index found is both the key in
                                            // _orionCamerasStates and the position in
                                            // MacroscopIds; an unknown number or a missing state
                                            // is answered with CmdExecError.
                                            int orionIndex = Settings.Instance.OrionIds.IndexOf(macroscopID);
                                            OrionDatagram currentDatagram;
                                            if (orionIndex == -1 || !_orionCamerasStates.ContainsKey(orionIndex))
                                            {
                                                currentDatagram = new OrionDatagram(OrionOpcode.CmdExecError);
                                            }
                                            else
                                            {
                                                OrionCameraState state = _orionCamerasStates[orionIndex];
                                                // The ClientEvent reply echoes what was applied; a
                                                // failed recording switch replaces it with
                                                // CmdExecError.
                                                currentDatagram = new OrionDatagram(OrionOpcode.ClientEvent);
                                                if (eventType == OrionCameraEvent.EnableMDetector)
                                                {
                                                    state.Settings.IsMDEnabled = true;
                                                    currentDatagram.AddPacket(new OrionEventPacket(macroscopID, OrionCameraEvent.EnableMDetector, DateTime.Now));
                                                }
                                                else if (eventType == OrionCameraEvent.DisableMDetector)
                                                {
                                                    // OnMDetectorAlarmEnd is sent before
                                                    // DisableMDetector, so Orion gets an alarm end
                                                    // together with the disable.
                                                    state.Settings.IsMDEnabled = false;
                                                    currentDatagram.AddPacket(new OrionEventPacket(macroscopID, OrionCameraEvent.OnMDetectorAlarmEnd, DateTime.Now));
                                                    currentDatagram.AddPacket(new OrionEventPacket(macroscopID, OrionCameraEvent.DisableMDetector, DateTime.Now));
                                                }
                                                else if (eventType == OrionCameraEvent.OnCameraRecordBegin
                                                    || eventType == OrionCameraEvent.OnCameraRecordEnd)
                                                {
                                                    bool recStart = eventType == OrionCameraEvent.OnCameraRecordBegin;
                                                    Guid channelId = Settings.Instance.MacroscopIds[orionIndex];
                                                    // The result of SwitchManualRecCommand decides
                                                    // between echoing the recording event and replying
                                                    // with CmdExecError.
                                                    if (VideoServerBridge.Instance.SwitchManualRecCommand(channelId, recStart))
                                                    {
                                                        currentDatagram.AddPacket(new OrionEventPacket(macroscopID, eventType, DateTime.Now));
                                                    }
                                                    else
                                                    {
                                                        currentDatagram = new OrionDatagram(OrionOpcode.CmdExecError);
                                                    }
                                                }
                                                else if (eventType == OrionCameraEvent.OnPTZCommand)
                                                {
                                                    Guid channelId = Settings.Instance.MacroscopIds[orionIndex];
                                                    // No packet is added for a preset, so the reply sent
                                                    // is a ClientEvent with no packets.
                                                    VideoServerBridge.Instance.SetPresetCommand(channelId, presetNum);
                                                }
                                            }
                                            OrionBridge.Instance.Send(currentDatagram);
                                        }
                                    }
                                }
                                break;

                            // Orion is shutting down: the link is closed and forwarding stops,
                            // then after a 2 s pause the thread blocks until it reconnects.
                            // Forwarding stays off until the next ClientInfoQuery handshake.
                            case OrionOpcode.ServerIsClosing:
                                Kostyl.SetSyncThreadStatus(SyncThreadStatus.OrionIsDown);
                                OrionBridge.Instance.Disconnect();
                                _orionIsReadyToGetDatagrams = false;
                                ThreadUtils.SleepSmart(2000);
                                WaitConnectionWithOrion();
                                Kostyl.SetSyncThreadStatus(SyncThreadStatus.Active);
                                break;

                            // All queried cameras are answered in one CameraStateResponse. Unknown
                            // numbers, or numbers without a state, are reported as disconnected;
                            // the rest follow state.IsConnected, and the channel-name lookup only
                            // affects the log.
                            case OrionOpcode.CameraStateQuery:
                                var response = new OrionDatagram(OrionOpcode.CameraStateResponse);
                                lock (Settings.Instance.MacroscopIds)
                                {
                                    lock (_orionCamerasStates)
                                    {
                                        for (int i = 0; i < datagram.Packets.Length; i++)
                                        {
                                            int orionID = datagram.Packets[i].CameraID;
                                            int macroscopIndex = Settings.Instance.OrionIds.IndexOf(orionID);
                                            if (macroscopIndex == -1 || !_orionCamerasStates.ContainsKey(macroscopIndex))
                                            {
                                                Program.Log(String.Format("CameraStateQuery. Камера с индексом {0} не найдена. Отправляем пакет OnCameraDisconnected.", orionID));
                                                response.AddPacket(new OrionEventPacket(orionID, OrionCameraEvent.OnCameraDisconnected, DateTime.Now));
                                            }
                                            else
                                            {
                                                OrionCameraState state = _orionCamerasStates[macroscopIndex];
                                                Guid macroscopID = Settings.Instance.MacroscopIds[macroscopIndex];
                                                if (!_channelsList.ContainsKey(macroscopID))
                                                {
                                                    Program.Log(String.Format("CameraStateQuery. Данный канал {0} отсутствует.", macroscopID));
                                                }
                                                else
                                                {
                                                    Program.Log(String.Format("CameraStateQuery. Состояние камеры {0} - {1}", _channelsList[macroscopID].Name, state.IsConnected ? "Подключена" : "Отключена"));
                                                }
                                                response.AddPacket(new OrionEventPacket(orionID, state.IsConnected ? OrionCameraEvent.OnCameraConnected : OrionCameraEvent.OnCameraDisconnected, DateTime.Now));
                                            }
                                        }
                                    }
                                }
                                OrionBridge.Instance.Send(response);
                                break;
                        }
                    }
                    else if (_orionIsReadyToGetDatagrams && intEvent is EventToOrion)
                    {
                        OrionDatagram datagram = ((EventToOrion)intEvent).Datagram;
                        OrionBridge.Instance.Send(datagram);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (ThreadAbortException)
            {
                // Stop's InterruptAndStop ends the thread through one of these two exceptions;
                // neither triggers a restart.
                Program.Log("Принудительное выключение потока синхронизации");
            }
            catch (Exception ex)
            {
                // Any other failure is logged and a Restart is queued on the dispatcher; Restart
                // queues its own Stop/Start, so the restart runs on a later dispatcher pass.
                Program.HandleException(ex, "Исключение при выполнении потока синхронизации, общий рестарт...");
                Application.Current.Dispatcher.BeginInvoke(new Action(Restart), SDKCommon.DefaultPluginDispatcherPriority, null);
            }
        }

        /// <summary>
        /// Applies a binding change for a channel and returns early when both ids are -1 or when
        /// they are equal. An old binding is detached, its state dropped and its camera reported
        /// disconnected. A new binding reuses or creates a channel and attaches it to the shared
        /// queue. The resulting ClientEvent goes out as an EventToOrion through the sync loop.
        /// </summary>
        public void OnConnectorIsChanged(Guid channelId, Guid oldChannelId, Int32 oldCameraId, Int32 newCameraId)
        {
            try
            {
                if (oldCameraId == -1 && newCameraId == -1)
                {
                    return;
                }
                if (oldCameraId == newCameraId)
                {
                    return;
                }

                var datagram = new OrionDatagram(OrionOpcode.ClientEvent);

                lock (Settings.Instance.MacroscopIds)
                {
                    if (oldCameraId != -1)
                    {
                        // An old channel id that is not in the list makes the indexer throw
                        // KeyNotFoundException; the catch logs it and nothing is queued.
                        RealTimeCameraChannel rtChannel = _channelsList[oldChannelId];
                        rtChannel.DetachEventQueue(_syncThreadId);
                        // The channel stays in the list while its EventReceiver is still active.
                        if (!rtChannel.EventReceiver.Active)
                        {
                            _channelsList.Remove(oldChannelId);
                        }
                        // The key is the settings index of the old channel; an id that is not
                        // found gives -1, and removing a missing key does nothing.
                        _orionCamerasStates.Remove(Settings.Instance.MacroscopIds.IndexOf(oldChannelId));
                        datagram.AddPacket(new OrionEventPacket(oldCameraId, OrionCameraEvent.OnCameraDisconnected, DateTime.Now));
                    }

                    if (newCameraId != -1)
                    {
                        lock (_orionCamerasStates)
                        {
                            RealTimeCameraChannel rtChannel;
                            if (_channelsList.ContainsKey(channelId))
                            {
                                rtChannel = _channelsList[channelId];
                            }
                            else
                            {
                                // A channel for a new binding is created with the same true flag
                                // used at startup and kept in the bridge list.
                                rtChannel = VideoServerBridge.Instance.CreateRealTimeCameraChannel(channelId, true);
                                _channelsList.Add(channelId, rtChannel);
                            }
                            rtChannel.AttachEventQueue(_syncThreadId, _channelsEventQueue);
                        }
                    }
                }
                // Queued even when only a new binding was made and the datagram carries no
                // packets.
                _eventsQueue.Enqueue(new EventToOrion(datagram));
                
             }
            catch (Exception ex)
            {
                Program.HandleException(ex);
            }
        }

        /// <summary>
        /// Removes every listed channel whose settings entry is unbound. A listed id that is not in
        /// MacroscopIds gives IndexOf -1, and indexing OrionIds with -1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void CheckAndRemoveRTChannels()
        {
            lock (_channelsList)
            {
               //ищем и удаляем каналы реального времени, которые не привязаны орионом.
                var forDelete = new List<Guid>();
                // Ids are collected first and removed afterwards, because removing entries while
                // enumerating Keys throws InvalidOperationException.
                foreach (var channelId in _channelsList.Keys)
                {
                    if (Settings.Instance.OrionIds[Settings.Instance.MacroscopIds.IndexOf(channelId)] == -1)
                    {
                        forDelete.Add(channelId);
                    }
                }
                foreach (var channelId in forDelete)
                {
                    _channelsList.Remove(channelId);
                }
            }
        }

        /// <summary>
        /// Returns the top-left corner for a window that is already the newest entry in
        /// ActiveMonitors. In cascade mode, the first window is centred on the primary screen and
        /// each later one is placed 39 px right of and below the entry before it. Otherwise the
        /// windows are tiled from the top-left.
        /// </summary>
        public Point GetNextMontiorPosition(double width, double height)
        {
            Dictionary<Guid, VideoViewForm> activeMonitors = Instance.ActiveMonitors;
            var result = new Point();

            if (Settings.Instance.MonitorsLocationSetting == MonitorsLocationSettings.Cascade)
            {
                lock (activeMonitors)
                {
                    if (activeMonitors.Count == 1)
                    {
                        result.X = (SystemParameters.PrimaryScreenWidth - width) / 2;
                        result.Y = (SystemParameters.PrimaryScreenHeight - height) / 2;
                    }
                    else
                    {
                        // The previous window is the entry before last in the dictionary's
                        // enumeration order.
                        VideoViewForm lastMonitor = activeMonitors.Values.ElementAt(activeMonitors.Count - 2);
                        result.X = lastMonitor.Left + MonitorOffset;
                        result.Y = lastMonitor.Top + MonitorOffset;
                    }
                }
            }
            else
            {
                lock (activeMonitors)
                {
                    if (activeMonitors.Count == 1)
                    {
                        result.X = 0;
                        result.Y = 0;
                    }
                    else
                    {
                        VideoViewForm lastMonitor = activeMonitors.Values.ElementAt(activeMonitors.Count - 2);
                        // Tiling example on a 1920 px wide screen with 640 px windows: the
                        // previous window at Left 0 gives rightX 640, and 640 + 320 < 1920, so the
                        // new window goes to (640, previous Top). At rightX 1920 the test fails,
                        // so the window drops to the next row.
                        double rightX = lastMonitor.Left + lastMonitor.ActualWidth;
                        if (rightX + width / 2 < SystemParameters.PrimaryScreenWidth)
                        {
                            result.X = rightX;
                            result.Y = lastMonitor.Top;
                        }
                        else
                        {
                            double bottomY = lastMonitor.Top + lastMonitor.ActualHeight;
                            // A new row starts at X = _monitorPositionOffset under the previous
                            // window if half the new height still fits. Otherwise the offset grows
                            // by 39 and the window starts a new cascade at (offset, offset).
                            if (bottomY + height / 2 < SystemParameters.PrimaryScreenHeight)
                            {
                                result.X = _monitorPositionOffset;
                                result.Y = bottomY;
                            }
                            else
                            {
                                _monitorPositionOffset += MonitorOffset;
                                result.X = _monitorPositionOffset;
                                result.Y = _monitorPositionOffset;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each call starts a new worker thread and replaces _syncThread; Restart and the
        /// config-change handler call Stop first.
        /// </summary>
        public void Start()
        {
            _syncThread = ThreadWrapper.Run(SyncThreadFunc, "SyncThread");
        }

        /// <summary>
        /// Sets the Shutdowning status. If a thread exists, it detaches the config handler and
        /// interrupts and stops the thread. Detach runs in the finally block on every path,
        /// including the early return when no thread exists.
        /// </summary>
        public void Stop()
        {
            try
            {
                try
                {
                    Kostyl.SetSyncThreadStatus(SyncThreadStatus.Shutdowning);
                    if (_syncThread == null)
                    {
                        return;
                    }
                    _commonConfigController.ConfigOnServerChangedCritical -= OnMacroscopConfigChanged;
                    if (_syncThread != null)
                    {
                        _syncThread.InterruptAndStop();
                    }
                    _syncThread = null;
                }
                finally
                {
                    Detach();
                }
            }
            catch (Exception ex)
            {
                Program.HandleException(ex);
            }
        }

        /// <summary>
        /// Queued so that Stop and Start run on the UI thread, and a caller on the sync thread does
        /// not stop its own thread synchronously.
        /// </summary>
        public void Restart()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Stop();
                        Start();
                    }), SDKCommon.DefaultPluginDispatcherPriority, null);
        }

        /// <summary>
        /// Resets shared state: stops forwarding, detaches every channel from the shared queue and
        /// clears states, channels, pending events and the channel submenu. If Orion is connected,
        /// it reports each bound camera as disconnected and disconnects. Finally it queues the
        /// closing of all windows on the UI thread.
        /// </summary>
        private void Detach()
        {
            try
            {
                _orionIsReadyToGetDatagrams = false;

                foreach (RealTimeCameraChannel rtChannel in _channelsList.Values)
                {
                    rtChannel.DetachEventQueue(_syncThreadId);
                }
                _orionCamerasStates.Clear();
                _channelsList.Clear();
                _eventsQueue.Clear();
                Kostyl.ClearChannelsSubMenu();
                if (OrionBridge.Instance != null && OrionBridge.Instance.IsConnected)
                {
                    lock (Settings.Instance.MacroscopIds)
                    {
                        var datagram = new OrionDatagram(OrionOpcode.ClientEvent);
                        // Предварительно рассылаем в Орион события OffCameraConnection
                        int counter = 0;
                        // Disconnect packets are batched four per datagram: a full datagram is
                        // sent before a fifth packet would be added. Example: ten bound ids give
                        // datagrams of 4, 4 and 2 packets.
                        foreach (int orionId in Settings.Instance.OrionIds)
                        {
                            if (orionId != -1)
                            {
                                if (counter > 3)
                                {
                                    OrionBridge.Instance.Send(datagram);
                                    datagram = new OrionDatagram(OrionOpcode.ClientEvent);
                                    counter = 0;
                                }
                                datagram.AddPacket(new OrionEventPacket(orionId, OrionCameraEvent.OnCameraDisconnected, DateTime.UtcNow.ToLocalTime()));
                                counter++;
                            }
                        }
                        // The last, partly filled datagram is sent only if it holds at least one
                        // packet.
                        if (datagram.Packets.Length != 0)
                        {
                            OrionBridge.Instance.Send(datagram);
                        }
                    }
                    OrionBridge.Instance.Disconnect();
                }

                var act = new CallbackDelegate(() =>
                    {
                        try
                        {
                            lock (_activeMonitors)
                            {
                                foreach (VideoViewForm monitor in _activeMonitors.Values)
                                {
                                    monitor.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Program.HandleException(ex);
                        }
                    });

                Application.Current.Dispatcher.BeginInvoke(act, SDKCommon.DefaultPluginDispatcherPriority, null);

            }
            catch (Exception ex)
            {
                Program.HandleException(ex);
            }
        }


        /// <summary>
        /// Exposes the live dictionary; callers should lock on it as the methods here do.
        /// </summary>
        public Dictionary<Guid, RealTimeCameraChannel> ChannelsList
        {
            get { return _channelsList; }
            set { _channelsList = value; }
        }


        #region Api
        /// <summary>
        /// Always reports success.
        /// </summary>
        public bool Authenticate()
        {
            return true;
        }

        public CommonConfig Config
        {
            get { return ClientContextWithSc.ClientCmnConfig; }
        }

        /// <summary>
        /// A window's current channel takes precedence over the bridge list; the result is null
        /// when neither holds the id.
        /// </summary>
        private RealTimeCameraChannel GetClientRealTimeCameraChannel(Guid channelId)
        {
            RealTimeCameraChannel rtChannel = null;
            if (_activeMonitors.ContainsKey(channelId))
            {
                return _activeMonitors[channelId].CurrentChannel;
            }
            lock (_channelsList)
            {
                if (_channelsList.ContainsKey(channelId))
                {
                    rtChannel = _channelsList[channelId];
                }
            }
            return rtChannel;
        }

        public RealTimeCameraChannel GetServerRealTimeCameraChannel(Guid channelId)
        {
            throw new NotImplementedException();
        }

        public RealTimeCameraChannel GetClientRealTimeCameraChannel(Guid channelId, User user)
        {
            throw new NotImplementedException();
        }

        public RealTimeCameraChannel GetServerRealTimeCameraChannel(Guid channelId, Int32 num)
        {
            throw new NotImplementedException();
        }


        bool IRtChannelsProvider.IsRealTimeCameraChannelExist(Guid channelId)
        {
            lock (_channelsList)
            {
                // Checks only the bridge list, not the monitor windows.
                return _channelsList.ContainsKey(channelId);
            }
        }
        

        RealTimeCameraChannel IRtChannelsProvider.GetRealTimeCameraChannel(Guid channelId)
        {
            return GetClientRealTimeCameraChannel(channelId);
        }

        IEnumerable<RealTimeCameraChannel> IRtChannelsProvider.GetAllRealTimeCameraChannels()
        {
            lock (_channelsList)
            {
                // Returns a copy, so a channel added later cannot break its enumeration.
                return new List<RealTimeCameraChannel>(_channelsList.Values);
            }
        }


        public IRealTimeSystemEventsChannel RealTimeSystemEventsChannel
        {
            get { return _clientRealTimeSystemEventsChannel; }
        }



        public bool IsDatabaseUnavailable
        {
            // Always reports the database as available.
            get { return false; }
        }


        public void SubscribeSystemEvent(Guid subscriberId, Type systemEventType, NewChannelEventEventHandler handler)
        {
            throw new NotImplementedException();
        }

        public void SubscribeSystemEvent(Guid subscriberId, NewChannelEventEventHandler handler)
        {
            throw new NotImplementedException();
        }

        public void UnsubscribeSystemEvent(Guid subscriberId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// System events go to the client system-events channel. Any other event becomes a
        /// GenerateEventCommand on the channel for its ChannelId and is dropped when no such
        /// channel is found.
        /// </summary>
        public void GenerateCoreEventOnServer(CoreEvent coreEvent)
        {
            if (coreEvent.IsSystemEvent())
            {
                _clientRealTimeSystemEventsChannel.GenerateSystemEventOnServer(coreEvent);
                return;
            }

            RealTimeCameraChannel channel = GetClientRealTimeCameraChannel(coreEvent.ChannelId);
            if (channel != null)
            {
                channel.ExecCommand(new GenerateEventCommand(coreEvent), true);
            }
        }
        #endregion
    }
}
