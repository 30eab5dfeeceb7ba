/*
 * Combines several roles for a server's replication and config storage: it builds per-channel
 * archive frame replicators, reads a channel's replication schedule and owning server, raises
 * events for notifications passed in by callers, holds the current server state, and delivers the
 * server license to config storage. Saving the license goes straight through the config
 * synchronizer when storage is available. Otherwise a background thread retries writing through
 * the storage settings every five seconds until it succeeds. All dependencies come in through the
 * constructor and never change; only the license thread and the server state are reassigned.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Common;
using Gardalor.ConfigProviding;

internal class ReplicationService : IService, ISingleServerNotifier, ILicenseManager, IReplicationArchiveProvider
{
    #region События

    public event Action<Gardalor.ConfigProviding.SingleServerConfig> SingleServerConfigChanged;
    public event Action<AvailabilityStatus> ServerAvailabilityStatusChanged;
    public event Action<Guid> ChannelChanged;
    public event Action<Guid> ChannelRemoved;

    #endregion События

    #region Поля

    private readonly IMcLogger _logger = ConfigStorageLoggers.ConfigStorageServerLogger;
    private readonly IRequestProcessorFactory _requestProcessorsFactory;
    /// <summary>
    /// The most recently started license retry thread, replaced each time SaveLicenseParams finds
    /// storage unavailable.
    /// </summary>
    private Thread _licenseSenderThread;
    /// <summary>
    /// Volatile so that a state written by SetServerState on one thread is seen by GetServerState
    /// on another without a lock.
    /// </summary>
    private volatile ServerStates _serverState;
    private readonly IStorageService _storageService;
    private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
    private readonly IConfigFileStorage _configFileStorage;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IConfigSynchronizer _configSynchronizer;

    #endregion Поля

    #region Конструктор

    public ReplicationService(
        IStorageService storageLocationService,
        IArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        IConfigFileStorage multiServerBackuper,
        ISingleServerConfigReader singleServerConfigReader,
        IConfigSynchronizer configStorageService,
        IRequestProcessorFactory requestProcessorsFactory
        )
    {
        _storageService = storageLocationService;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _configFileStorage = multiServerBackuper;
        _singleServerConfigReader = singleServerConfigReader;
        _configSynchronizer = configStorageService;
        _requestProcessorsFactory = requestProcessorsFactory;
    }

    #endregion Конструктор

    #region Публичные методы

    public FrameStreamBase GetReplicationArchiveFramesReceiver(Guid channelId)
    {
        // Each call builds a new replicator bound to the given channel; nothing is cached here.
        var tmp = new ChannelFrameReplicator(
            channelId,
            _storageService,
            _archiveFramesReceiverFabric,
            _configFileStorage);
        return tmp;
    }

    /// <summary>
    /// Возвращает расписание репликации для указанного канала
    /// </summary>
    public Gardalor.Config.ReplicationSheduler GetReplicationSheduler(Guid channelId)
    {
        // There are no null checks: a null config, or a null entry for the channel, makes this
        // method throw NullReferenceException instead of returning a schedule.
        var tmp = _singleServerConfigReader.TryGetSingleServerConfig();
        var channel = tmp.Config.GetReplicationServerByChannel(channelId);
        return channel.ReplicationSheduler;
    }

    public Guid GetExternalBalancerId(Guid channelId)
    {
        // GetConfig is outside the try, so its failures propagate. Inside the try, a channel with
        // no server or a failed lookup leaves Guid.Empty, and the exception is only logged.
        var config = _configFileStorage.GetConfig();
        var id = Guid.Empty;
        try
        {
            var sever = config.GetServerByChannel(channelId);
            if (sever != null)
            {
                id = sever.Id;
            }
        }
        catch (Exception e)
        {
            ErrorReporter.LogError(e, $"Ошибка при определении сервера, за которым закреплен канал. {channelId}");
        }
        return id;
    }

    public void NotifyAboutSingleServerConfigChanged(
        Gardalor.ConfigProviding.SingleServerConfig singleServerConfig)
    {
        // Copying the delegate to a local means a handler removed on another thread between the
        // check and the call cannot cause a NullReferenceException; the other raise methods do the
        // same.
        var handler = SingleServerConfigChanged;
        if (handler != null)
        {
            handler(singleServerConfig);
        }
    }

    /// <summary>
    /// Сохранить лицензию на сервере хранения для учета в ЕХК.
    /// </summary>
    /// <param name="licParams">Лицензия сервера хранения.</param>
    public void SaveLicenseParams(Gardalor.Config.LicParams licParams)
    {
        // With storage reachable, the license is saved synchronously through the config storage
        // client. Otherwise the work is handed to a background thread so the caller does not
        // block.
        if (_storageService.IsStorageAvailable())
        {
            var serverId = _singleServerConfigReader.TryGetServerId();
            _configSynchronizer.ConfigStorageClient.SaveServerLicense(licParams, serverId);
        }
        else
        {
            // Waits at most one second for the previous retry thread. Join only waits, so a thread
            // still looping after that keeps running next to the new one.
            _licenseSenderThread?.Join(1000);
            // As a background thread, it does not keep the process alive while it retries.
            _licenseSenderThread = new Thread(SendServerLicanseTjStorage)
            {
                IsBackground = true,
            };
            _licenseSenderThread.Start(licParams);
        }
    }

    public void SetServerState(ServerStates status)
    {
        _serverState = status;
    }

    public void OnAvailabilityChanged(AvailabilityStatus status)
    {
        var handler = ServerAvailabilityStatusChanged;
        if (handler != null)
        {
            handler(status);
        }
    }

    public void OnServerRemoved(Guid serverId)
    {
        var handler = ChannelChanged;
        if (handler != null)
        {
            handler(serverId);
        }
    }

    public void OnServerAdded(Guid serverId)
    {
        var handler = ChannelRemoved;
        if (handler != null)
        {
            handler(serverId);
        }
    }

    public IRequestProcessorFactory GetRequestProcessorsFactory()
    {
        return _requestProcessorsFactory;
    }

    public ServerStates GetServerState()
    {
        return _serverState;
    }

    #endregion Публичные методы

    #region Служебные методы

    /// <summary>
    /// Попытка отправки лицензии сервера на конфигурационный сервер.
    /// </summary>
    /// <param name="param">Лицензия сервера хранения.</param>
    private void SendServerLicanseTjStorage(object param)
    {
        // The outer catch keeps an unexpected exception from escaping the thread, where it would
        // end the process.
        try
        {
            var licParams = param as Gardalor.Config.LicParams;
            // A parameter that is not LicParams ends the thread without sending anything.
            if (licParams == null)
            {
                return;
            }
            // The loop repeats until a save succeeds, reading the server id again on each attempt.
            // Each failure is logged and followed by a 5000 ms pause, so while storage stays down
            // the thread runs indefinitely.
            while (true)
            {
                try
                {
                    var serverId = _singleServerConfigReader.TryGetServerId();
                    // This path writes through the loaded storage settings, unlike the direct path
                    // in SaveLicenseParams, which uses the config storage client.
                    _storageService.LoadStorageSettings().SaveServerLicense(licParams, serverId);
                    _logger.LogInfo("Успешно сохранили лицензию сервера на ЕХК.");
                    break;
                }
                catch (Exception e)
                {
                    ConfigStorageLoggers.LogExceptionInfo(e, "Ошибка при попытке сохранить лицензию на ЕХК.");
                }
                Thread.Sleep(5000);
            }
        }
        catch (Exception v)
        {
            ErrorReporter.LogError(v, "ЕХК: Непредвиденная ошибка потока SendServerLicanseTjStorage");
        }
    }

    #endregion Служебные методы
}
