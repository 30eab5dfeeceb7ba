/*
 * Serves replication and license requests of the config storage and passes configuration events on
 * to subscribers. Replication calls build a ChannelReplicator from the injected storage,
 * frame-receiver factory and config storage service, and read schedules and owning servers from
 * the single-server and common configs. Notify methods either store the server state, which
 * GetServerState reads back, or raise the matching event registered through the Add/Remove pairs.
 * License saving goes straight to storage when it is available and otherwise moves to a background
 * thread that retries until it succeeds.
 */
using System;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frozen.ConfigStorage;
using BaseTypes.Helpers;
using BaseTypes.Helpers.Logging;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

internal class ClusterReplicationService : IService, IConfigChangeListener, IReplicationArchiveProvider, ILicenseStore
{
    #region поля и свойства

    private readonly AuthResult _requestProcessorsFactory;
    private readonly IMcLogger _mcLogger = LoggerHub.ConfigStorageServerLogger;
    /// <summary>
    /// Holds the latest background license-sending thread; SaveLicenseParams waits briefly on it
    /// before replacing it with a new one.
    /// </summary>
    private Thread _sendServerLicenseThread;

    /// <summary>
    /// Состояние сервера. Используется в методе NotifyServerStateChanged
    /// </summary>
    private volatile ServerStates _serverState;

    private readonly IStorageService _storageLocationService;
    private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
    private readonly IConfigStorageService _multiServerBackuper;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IServiceInitializer _configStorageService;

    public event Action<SingleServerConfig> SingleServerConfigChanged;

    #endregion

    #region реализация IService

    public AuthResult GetAuthResult()
    {
        return _requestProcessorsFactory;
    }

    /// <summary>
    /// Событие - Состояния сервера поменялось
    /// </summary>
    public event Action<AvailabilityStatus> AvailabilityStatusChanged;
    public void AddAvailabilityStatusChanged(Action<AvailabilityStatus> handler)
    {
        AvailabilityStatusChanged += handler;
    }
    public void RemoveAvailabilityStatusChanged(Action<AvailabilityStatus> handler)
    {
        AvailabilityStatusChanged -= handler;
    }

    public event Action<Guid> ChannelStopped;
    public void AddChannelStopped(Action<Guid> handler)
    {
        ChannelStopped += handler;
    }
    public void RemoveChannelStopped(Action<Guid> handler)
    {
        ChannelStopped -= handler;
    }

    public event Action<Guid> ChannelStarted;
    public void AddChannelStarted(Action<Guid> handler)
    {
        ChannelStarted += handler;
    }
    public void RemoveChannelStarted(Action<Guid> handler)
    {
        ChannelStarted -= handler;
    }

    public ServerStates GetServerState()
    {
        return _serverState;
    }
    #endregion

    #region конструктор

    /// <summary>
    /// Создание экземпляра класса <see cref="ClusterReplicationService"/>.
    /// </summary>
    public ClusterReplicationService(IStorageService storageLocationService,
        IArchiveFramesReceiverFabric archiveFramesReceiverFabric, IConfigStorageService multiServerBackuper,
        ISingleServerConfigReader singleServerConfigReader, IServiceInitializer configStorageService,
        AuthResult requestProcessorsFactory)
    {
        _storageLocationService = storageLocationService;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _multiServerBackuper = multiServerBackuper;
        _singleServerConfigReader = singleServerConfigReader;
        _configStorageService = configStorageService;
        _requestProcessorsFactory = requestProcessorsFactory;
    }
    #endregion

    #region IReplicationArchiveProvider

    /// <summary>
    /// Each call builds a new ChannelReplicator and nothing is cached, so two calls for one channel
    /// give two independent replicators.
    /// </summary>
    public IChannelReplicator GetReplicationArchiveFramesReceiver(Guid channelId)
    {
        return new ChannelReplicator(channelId, _storageLocationService,
            _archiveFramesReceiverFabric, _multiServerBackuper);
    }

    public ReplicationSheduler GetReplicationSheduler(Guid channelId)
    {
        // The schedule comes from the replication server that the current single-server config
        // assigns to this channel.
        var singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
        return singleServerConfig.Config.GetReplicationServerByChannel(channelId).ReplicationSheduler;
    }

    public Guid GetExternalBalancerId(Guid channelId)
    {
        // Yields the id of the server that the channel is bound to in the common config, or
        // Guid.Empty when no server holds the channel or the lookup throws; the exception is
        // logged and not passed on.
        CommonConfig commonConfig = _multiServerBackuper.GetConfig();

        Guid externalBalancerId = Guid.Empty;

        try
        {
            var server = commonConfig.GetServerByChannel(channelId);
            if (server != null)
                externalBalancerId = server.Id;
        }
        catch (Exception e)
        {
            ErrorLogger.LogExceptionWithMessage(e,
                $"Ошибка при определении сервера, за которым закреплен канал. {channelId}");
        }

        return externalBalancerId;
    }
    #endregion

    #region Конфиг, лицензия и состояние сервера

    public void NotifyAboutSingleServerConfigChanged(SingleServerConfig singleServerConfig)
    {
        SingleServerConfigChanged?.Invoke(singleServerConfig);
    }

    public void SaveLicenseParams(LicParams licParams)
    {
        // With storage available, the license is saved synchronously under the current server id
        // through the initializer's storage access.
        if (_storageLocationService.IsStorageAvailable())
        {
            Guid serverId = _singleServerConfigReader.TryGetServerId();
            _configStorageService.StorageAccess.SaveServerLicense(licParams, serverId);
        }
        else
        {
            // Waits up to one second for an earlier sending thread before starting the next one;
            // the background flag lets the process exit while a retry loop is still sleeping.
            _sendServerLicenseThread?.Join(1000);
            _sendServerLicenseThread = new Thread(SendServerLicanseTjStorage) { IsBackground = true };
            _sendServerLicenseThread.Start(licParams);
        }
    }

    public void NotifyServerStateChanged(ServerStates serverState)
    {
        // The field is volatile, so GetServerState called on another thread sees the newest value
        // without a lock.
        _serverState = serverState;
    }

    #endregion

    #region Реализация интерфейса IConfigChangeListener
    public bool IsLicenseParamsIncorrect(LicParams licParams)
    {
        try
        {
            int maxServers = licParams.MaxServers;
            CommonConfig commonConfig = _multiServerBackuper.GetConfig();
            // Only a server count above the licensed maximum counts as incorrect: 3 servers with
            // MaxServers 2 gives true, and 2 with 2 gives false. Any exception is logged and
            // yields false.
            if (commonConfig.ServersCount > maxServers)
                return true;
        }
        catch (Exception e)
        {
            ErrorLogger.LogExceptionWithMessage(e, "ЕХК: Ошибка при IsLicenseParamsIncorrect.");
        }
        return false;
    }

    public void NotifyAvailabilityChanged(AvailabilityStatus availabilityStatus)
    {
        AvailabilityStatusChanged?.Invoke(availabilityStatus);
    }

    public void NotifyServerRemoved(Guid serverId)
    {
        // Passes the removed server's id to the ChannelStopped subscribers, as
        // NotifyServerAttached does through ChannelStarted.
        ChannelStopped?.Invoke(serverId);
    }

    public void NotifyServerAttached(Guid serverId)
    {
        ChannelStarted?.Invoke(serverId);
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Выполняет отправку на сервер EXC лицензию сервера
    /// </summary>
    private void SendServerLicanseTjStorage(object licparams)
    {
        try
        {
            // The parameter is typed object because Thread.Start passes its argument untyped; any
            // argument other than LicParams ends the thread without saving.
            LicParams licParams = licparams as LicParams;
            if (licParams == null)
                return;
            // Retries until one save succeeds: each attempt re-reads the server id and reloads the
            // storage settings, and each failed attempt is logged and followed by a five-second
            // pause.
            while (true)
            {
                try
                {
                    Guid serverId = _singleServerConfigReader.TryGetServerId();
                    _storageLocationService.LoadStorageSettings().SaveServerLicense(licParams, serverId);
                    _mcLogger.LogInfo("Успешно сохранили лицензию сервера на ЕХК.");
                    break;
                }
                catch (Exception exception)
                {
                    LoggerHub.LogExceptionWithMessage(exception, "Ошибка при попытке сохранить лицензию на ЕХК.");
                }

                Thread.Sleep(5000);
            }
        }
        catch (Exception e)
        {
            // Catches anything that escapes the retry loop, so the background thread ends with a
            // log entry instead of an unhandled exception.
            ErrorLogger.LogExceptionWithMessage(e, "ЕХК: Непредвиденная ошибка потока SendServerLicanseTjStorage");
        }
    }
    #endregion
}
