/*
 * Starts and runs the gateway. Construct resolves services from the locator and publishes this
 * object as the static instance. Run then reads command-line settings, builds and starts the
 * network server, loads the server settings and the backed-up common config, and opens info
 * channels. It also lowers the process priority, starts the archive info service and takes a named
 * mutex. SetNewCommonConfig, reached through SetNewConfigRequestProcessor, reloads the backup
 * config under a lock, stops work on channels whose settings changed, then swaps in the new
 * config. Construct must run before Run and Release, because both use the services it resolves.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Config.Security;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.Server.ArchiveInfo;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using ClientLib;
using ClientServer;
using SymeZo.Server;
using SymeZo.Utils;
using ServerLib;
using ServerLib.Archiving.ArchiveInfo;
using RequestProcessorsLocator = Gardalor.ClientServer.ClientServerMgr;
using ArchiveInfoService = IArchiveServerInfoSource;

namespace SymeZo
{
    public class GatewayServerBuilder : IChannelEvents
    {
        /// <summary>
        /// Stays Guid.Empty until Run reads it. While it is empty, the Config setter and
        /// GetServerUrl skip the server lookup.
        /// </summary>
        private Guid _serverId;
        /// <summary>
        /// Serializes SetNewCommonConfig calls so that two updates cannot interleave their compare,
        /// stop and swap steps.
        /// </summary>
        private object _configChangedLock = new object();

        private NetworkServer _networkServer;
        private IMcLogger _appLogger;
        private Mutex _appMutex;
        private int _cpuUsageLimit;
        private ServerSettings _serverSettings;
        private CommonConfig _config;
        /// <summary>
        /// Locked in LimitCpuUsage because a Random instance is not thread-safe when several
        /// threads use it.
        /// </summary>
        private readonly Random _rnd = new Random(Environment.TickCount);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private ArchiveInfoService _archiveInfoService;
        private ISingleServerConfigReader _serverConfigReader;
        private IAuthorizator _authorizator;
        private GatewayRtChannelProvider _rtChannelProvider;
        private RequestProcessorsLocator _requestProcessorsLocator;
        /// <summary>
        /// Set by Construct. TryGatewayServerBuilder reads it to hand the builder to request
        /// processors and helpers.
        /// </summary>
        private static GatewayServerBuilder _instance;
        private PlatformServices _platformServicesProvider;

        /// <summary>
        /// Returns false until Construct has run.
        /// </summary>
        internal static bool TryGatewayServerBuilder(out GatewayServerBuilder gatewayServerBuilder)
        {
            gatewayServerBuilder = _instance;
            return _instance != null;
        }
        public void Construct(IServiceLocator serviceLocator)
        {
            // Set before any resolution, so TryGatewayServerBuilder reports this instance even if
            // a later Resolve throws.
            _instance = this;
            GardalorCoreServerRequestSender.SetServerForChannelResolver(
                serviceLocator.Resolve<Gardalor.Config.ConfigProviding.IServerForChannelResolver>());
            serviceLocator.Resolve<IChannelsConfigReader>();
            _authorizator = serviceLocator.Resolve<IAuthorizator>();
            _serverConfigReader = serviceLocator.Resolve<ISingleServerConfigReader>();
            _archiveInfoService = serviceLocator.Resolve<ArchiveInfoService>();
            _rtChannelProvider = serviceLocator.Resolve<GatewayRtChannelProvider>();
            _requestProcessorsLocator = serviceLocator.Resolve<RequestProcessorsLocator>();
            _platformServicesProvider = serviceLocator.Resolve<PlatformServices>();
            _appLogger = Logger.GetAppLogger();
        }

        /// <summary>
        /// Start-up and later updates both call this, so both read the same local backup through
        /// BackupConfigGetter.
        /// </summary>
        private CommonConfig DownloadCommonConfigFromStorage()
        {
            return BackupConfigGetter.TryGetBackupLocalConfig();
        }


        /// <summary>
        /// If settings are missing, the application terminates with code 1. A failure to load the
        /// config is logged and rethrown as GardalorException. Failures to open the info channel or
        /// change the priority are only logged and startup continues. An exception from the network
        /// server, or a mutex that already exists, terminates with code 1.
        /// </summary>
        public void Run(ApplicationTerminator appTerminator)
        {
            CommandLineArgs args = CommandLineArgs.Create();
            // args may be null; Settings is then null and the next check terminates the
            // application.
            Settings = args?.Settings;

            if (Settings == null)
            {
                Logger.GetAppLogger().LogFatalString("Не указаны настройки в коммандной строке.");
                appTerminator.Terminate(1, "");
                return;
            }

            // Assigned before Config below, so the Config setter can rewrite this server's Ip.
            _serverId = args.ServerId;

            _networkServer = new NetworkServer(Settings.Port, "Mobile Gateway", _authorizator);
            _networkServer.RegisterRequestProcessorLocator(new GatewayRequestProcessorsLocator(_requestProcessorsLocator));
            _networkServer.RegisterProtocolAdapter(MaGwAppUrlBuilder.CreateProtocolAdapter());

            try
            {
                _serverSettings = _serverConfigReader.TryGetServerSettings();
                Config = DownloadCommonConfigFromStorage();
            }
            catch (Exception)
            {
                Logger.GetAppLogger().LogFatalString("Ошибка при загрузке общей конфигурации.");
                Console.WriteLine("Ошибка при загрузке общей конфигурации.");

                throw new GardalorException(
                    "Невозможно запустить приложение, т.к. не смогли получить конфигурацию системы.");
            }

            // Info channels are opened only when server settings were found. They connect over
            // loopback to this server's port as listed in the config.
            if (_serverSettings != null)
            {
                try
                {
                    InfoChannel.Initialize("127.0.0.1", Config.GetServer(_serverId).Port, Config);
                    InfoChannel.EstablishInfoChannels(Config, new AuthInfo() { Password = "", UserName = "root" }, false);
                }
                catch (Exception se) // the info channel's server not reached (InfoChannel: no server info, a refused request)
                {
                    Logger.GetAppLogger().LogCriticalError(se, "Не удалось установить инфоканал к серверу");
                }
            }

            // The same ProcessUtils query that CheckRam makes on each request runs once here at
            // startup; its result is not kept.
            ProcessUtils.GetInfoByPid(
                _platformServicesProvider.GetSystemServicesProvider().GetSystemEnvironmentServices());

            _appLogger.LogInfo("Запускаем сетевой сервер...");

            Console.WriteLine("Запускаем сетевой сервер...");

            // The port is published as an environment variable only when it is positive.
            if (Settings.Port > 0)
            {
                PlatformAdapterFactory.PlatformAdapter.GetEnvironmentServices()
                    .SetEnvironmentVariable(Settings.Port, "GATEWAY_PORT");
            }

            try
            {
                // A false return is only logged and startup goes on; only an exception terminates
                // the application.
                if (!_networkServer.Start())
                {
                    Logger.GetAppLogger().LogFatalString("Не удаётся стартовать сетевой сервер.");
                }
                else
                {
                    string startedMessage = string.Format("Сетевой сервер запущен, порт {0}", Settings.Port);
                    _appLogger.LogInfo(startedMessage);
                    Console.WriteLine(startedMessage);
                }
            }
            catch (Exception ex)
            {
                Logger.GetAppLogger().LogCriticalError(ex, string.Empty);
                appTerminator.Terminate(1, "");
            }

            try
            {
                // Idle priority lets other processes take the CPU first. A failure here is logged
                // and ignored.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Idle;
            }
            catch (Exception ex)
            {
                Logger.GetAppLogger().LogCriticalError(ex, "Не удалось установить приоритет");
            }

            // A missing limit becomes 0, which LimitCpuUsage treats as no limit.
            _cpuUsageLimit = Settings.CpuUsageLimit ?? 0;

            var archiveInfoRequestCreator = new ServerAppArchiveInfoRequestCreator(_serverConfigReader);
            _archiveInfoService.Start(_serverId, () => null, archiveInfoRequestCreator);

            try
            {
                bool createdNew;
                // The mutex is named and requested with initial ownership. createdNew is false
                // when a mutex of that name already exists; the exception thrown then terminates
                // the application with code 1.
                _appMutex = new Mutex(true, GatewayInternalConstants.GatewayMutexName, out createdNew);
                if (!createdNew)
                {
                    throw new Exception("Не удалось создать мютекс");
                }
            }
            catch (Exception ex)
            {
                Logger.GetAppLogger().LogCriticalError(ex, string.Empty);
                appTerminator.Terminate(1, "");
            }
        }

        /// <summary>
        /// Blocks the caller while total CPU usage, as reported by the platform, is above the
        /// limit, then returns whether it waited at all. Each check sleeps 5 to 19 ms, because
        /// Next(0, 15) yields 0 to 14. Limits of 0 and 100 turn the method off. For example, with a
        /// limit of 70 and readings of 85 then 60, it sleeps once and returns true.
        /// </summary>
        public bool LimitCpuUsage()
        {
            if (_cpuUsageLimit == 0 || _cpuUsageLimit == 100)
                return false;

            bool limited = false;
            var processesList = _platformServicesProvider.GetSystemServicesProvider().GetSystemEnvironmentServices();

            while (processesList.GetServicesListInfo().TotalCpuUsage > _cpuUsageLimit)
            {
                limited = true;
                int k;
                lock (_rnd)
                {
                    k = _rnd.Next(0, 15);
                }
                System.Threading.Thread.Sleep(5 + k);
            }

            return limited;
        }

        /// <summary>
        /// _archiveInfoService is used without a null check, so Construct must have run. The server
        /// and mutex are checked for null because Run may have stopped before creating them.
        /// </summary>
        public void Release()
        {
            _archiveInfoService.Release();

            if (_networkServer != null)
            {
                _networkServer.Stop();
            }

            if (_appMutex != null)
            {
                _appMutex.Dispose();
            }
            _cancellationTokenSource.Cancel();
        }

        public CommonConfig Config
        {
            get => _config;
            private set
            {
                _config = value;
                if (_serverId != Guid.Empty && _config != null)
                {
                    _config.GetServer(_serverId).Ip = "127.0.0.1";
                }
            }
        }

        internal string GetServerUrl()
        {
            string ip = "127.0.0.1";
            int port = 8080;
            if (_serverId != Guid.Empty)
            {
                var server = _config.GetServerOrNull(_serverId);
                if (server != null)
                {
                    ip = server.Ip;
                    port = server.Port;
                }
            }

            return MaGwAppUrlBuilder.BuildAppUrl(ip, port);
        }

        public GatewaySettings Settings { get; set; }

        /// <summary>
        /// Сравнивает объекты побайтовым сравнением сериализованных байт.
        /// Сама конвертация в байты грозится выкидывать ошибку.
        /// </summary>
        private static bool IsObjectTheSame(object obj1, object obj2)
        {
            // Lengths are compared first because the element-wise check indexes byte2 at byte1's
            // positions. Any mismatching byte makes the result false.
            try
            {
                byte[] byte1 = BinarySerializer.TrySerialize(obj1);
                byte[] byte2 = BinarySerializer.TrySerialize(obj2);

                if (byte1.Length != byte2.Length) return false;
                return !byte1.Where((t, i) => t != byte2[i]).Any();
            }
            catch (Exception ex)
            {
                Logger.GetAppLogger().LogCriticalError(ex, "Ошибка при сравнении объектов. sdh42543lj");
                throw;
            }
        }

        /// <summary>
        /// Reloads the backup config and applies it under _configChangedLock. A matching Id and
        /// RevId means there is nothing to do. A null new config stops every active worker whose
        /// processor is an HttpRequestProcessorBase and then clears Config. The first non-null
        /// config is simply stored. Otherwise, each old channel that has a real-time channel and
        /// has either disappeared or serializes differently has its workers, real-time channels and
        /// provider entry torn down. The new config is then stored and the info channels are
        /// reopened.
        /// </summary>
        public void SetNewCommonConfig()
        {
            CommonConfig newConfig;
            try
            {
                newConfig = DownloadCommonConfigFromStorage();
            }
            catch (ConfigProviderException ex)
            {
                Logger.GetAppLogger().LogCriticalError(ex, "Ошибка при обновлении общей конфигурации.");
                throw;
            }

            lock (_configChangedLock)
            {
                _appLogger.LogInfo("Начало применения новой конфигурации...");
                // For example, an old Id/RevId of A/3 and a new one of A/3 stops here, while A/4
                // goes on.
                if (Config != null && newConfig != null && Config.Id == newConfig.Id && Config.RevId == newConfig.RevId)
                {
                    _appLogger.LogInfo("Отмена применения конфигурации.");
                    return;
                }

                if (newConfig == null)
                {
                    foreach (var videoProcessing in NetworkServer.AllActiveWorkers.Values)
                    {
                        if (videoProcessing.GetProcessorObject() is HttpRequestProcessorBase)
                            videoProcessing.Stop();
                    }

                    Config = null;
                }
                else
                {
                    if (Config == null)
                    {
                        Config = newConfig;
                    }
                    else // если не первоначальная установка клиента
                    {
                        // Only channels that currently have a real-time channel are compared;
                        // every other channel is left running.
                        var t = Config.ChannelsConfig.SecChannels.Where(x => _rtChannelProvider.IsRealTimeCameraChannelExist(x.Id));
                        foreach (var secChan1 in t)
                        {
                            var secChan2 = newConfig.ChannelsConfig.SecChannels.FirstOrDefault(x => x.Id == secChan1.Id);

                            // Если каналы отличаются, то полностью останавливаем всю работу с ним.
                            if (secChan2 == null || !IsObjectTheSame(secChan1, secChan2))
                            {
                                foreach (var videoProcessing in NetworkServer.AllActiveWorkers.Values)
                                {
                                    // Matching uses the processor's channel id. A processor that
                                    // is not an HttpRequestProcessorBase gives null and never
                                    // matches. Both the processor and its worker are stopped.
                                    var cProcessing = videoProcessing.GetProcessorObject() as HttpRequestProcessorBase;
                                    if (cProcessing?.GetChannelId() == secChan1.Id)
                                    {
                                        cProcessing.Stop();
                                        videoProcessing.Stop();
                                    }
                                }

                                foreach (var rtOuterCameraChannel in _rtChannelProvider.GetRealTimeCameraChannels(secChan1.Id))
                                {
                                    rtOuterCameraChannel.StopEventsProcessing();
                                    rtOuterCameraChannel.FullStopReceivingFrames();
                                }

                                _rtChannelProvider.RemoveRtChannel(secChan1.Id);
                            }
                        }

                        // The new config is stored before the info channels are reinitialised,
                        // because they read this server's port from it.
                        Config = newConfig;
                        InfoChannel.Initialize("127.0.0.1",
                            Config.GetServer(_serverId).Port, Config);
                        InfoChannel.EstablishInfoChannels(Config,
                            new AuthInfo() { Password = "", UserName = "root" }, false);
                    }
                }

                _appLogger.LogInfo("Конфигурация применена.");
            }
        }
    }
}
