/*
 * Checks each server whose channels the current server reserves, turns each check into a
 * ReservedServerStatus, and hands that status to ReservingChannelLauncher. StartServerListUpdater
 * runs Watch on a long-running task, which loads the config and rebuilds the watched-server
 * collections. The DynamicDataAutoCollector built in the constructor is given this receiver and
 * CollectIntervalMs. Its DataUpdated event leads to OnDataUpdated, which passes the stored status
 * for that server to the launcher. The server list, status map and archive-writing states are
 * shared across these calls and are read and written under _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.DynamicDataCollecting;
using Gardalor.RealTimeFrameProviding;

internal class ServerAvailabilityReceiver : IDynamicDataReceiver<Box<AvailabilityStatus>>
{
    /// <summary>
    /// Per-request timeout for fast- and constant-reservation servers.
    /// </summary>
    private const int AvailabilityRequestTimeoutMs = 1000;

    private const int CollectIntervalMs =
        1000;

    /// <summary>
    /// For other servers, NotAvailable replies are retried for up to 60000 ms before that status is
    /// stored.
    /// </summary>
    private const int UnavailabilityTimeoutMs = 60 * 1000;
    /// <summary>
    /// Once a frames-saving error streak starts, the server still counts as writing correctly for
    /// 120000 ms.
    /// </summary>
    private const int ArchiveErrorGracePeriodMs = 2 * 60 * 1000;

    private readonly IMcLogger _logger = ConfigStorageLoggers.ConfigStorageServerLogger;
    private readonly Dictionary<Guid, ReservedServerStatus> _watchingServersStatuses = new Dictionary<Guid, ReservedServerStatus>();
    private readonly List<Guid> _reservedServerIds = new List<Guid>();
    private readonly List<SecServer> _watchingServers = new List<SecServer>();
    private readonly object _syncRoot = new object();
    private readonly Dictionary<Guid, ArchiveWritingStatus> _archiveWritingStatuses = new Dictionary<Guid, ArchiveWritingStatus>();
    private readonly IStorageService _storageLocationService;
    private readonly ReservingChannelLauncher _reservingChannelLauncher;
    private readonly IServerReserving _serverReserving;
    private readonly IConfigFileStorage _configFileStorage;
    private readonly Guid _currentServerId;
    private CommonConfig _config;
    /// <summary>
    /// Returns the live list, which UpdateWatchingServers clears and refills under _syncRoot.
    /// </summary>
    public List<Guid> ReservedServerIds { get { return _reservedServerIds; } }

    public ServerAvailabilityReceiver(IStorageService storageLocationService,
        ISingleServerConfigReader singleServerConfigReader,
        ReservingChannelLauncher reservingChannelLauncher, 
        IConfigFileStorage backuper, 
        IServerReserving serverReserving)
    {
        _currentServerId = singleServerConfigReader.TryGetServerId();
        _storageLocationService = storageLocationService;
        _reservingChannelLauncher = reservingChannelLauncher;
        _configFileStorage = backuper;
        _serverReserving = serverReserving;
        // The collector isn't kept in a field; only its DataUpdated subscription ties it to this
        // instance.
        new DynamicDataAutoCollector<Box<AvailabilityStatus>>(this, CollectIntervalMs).DataUpdated += OnDataUpdated;
    }

    public Box<AvailabilityStatus> ReceiveData(Guid serverId)
    {
        SecServer server;
        lock (_syncRoot)
        {
            server = _watchingServers.FirstOrDefault(s => s.Id == serverId);
        }

        // Unwatched server ids get null instead of a status.
        if (server == null)
            return null;

        // These servers get one check with the 1000 ms timeout. For constant reservation the
        // stored status is always ConstantReservation, so the launcher keeps reserving, while the
        // returned value still follows the real check.
        if (server.UseFastReservation || server.UseConstantReservation)
        {
            var info = GetServerIsAvailableInfo(server);
            var status = GetReserveServerStatus(info, server);
            lock (_syncRoot)
            {
                _watchingServersStatuses[server.Id] = server.UseConstantReservation ? ReservedServerStatus.ConstantReservation : status;
            }

            var available = status == ReservedServerStatus.Available;
            _serverReserving.UpdateServerUnavailableStatus(serverId, available);
            if (!available)
                return new Box<AvailabilityStatus>(AvailabilityStatus.Unavailable);

            return new Box<AvailabilityStatus>(AvailabilityStatus.Available);
        }

        // Without an explicit timeout, each round resends the request and reports availability.
        // NotAvailable loops until 60 s have passed since start; Available or
        // HasErrorInFramesSaving ends the loop at once. Example: a server that answers only after
        // 10 s stores and returns Available.
        var start = Environment.TickCount;
        while (true)
        {
            var protocol = NetworkProtocolProvider.GetProtocol();
            var availableInfo = RequestSender.SendRequest(new Gardalor.ClientServer.ServerIsAvailableRequest(server.GetServerUrls(protocol))) as Gardalor.ClientServer.ServerIsAvailableInfo;

            var serverStatus = GetReserveServerStatus(availableInfo, server);
            var isAvailable = serverStatus == ReservedServerStatus.Available;
            _serverReserving.UpdateServerUnavailableStatus(serverId, isAvailable);

            var timeoutExceeded = TimeHelper.IsTimeoutExpired(start, UnavailabilityTimeoutMs);
            if (!timeoutExceeded && serverStatus == ReservedServerStatus.NotAvailable)
            {
                continue;
            }

            lock (_syncRoot)
            {
                _watchingServersStatuses[server.Id] = serverStatus;
            }

            if (!isAvailable)
                return new Box<AvailabilityStatus>(AvailabilityStatus.Unavailable);

            return new Box<AvailabilityStatus>(AvailabilityStatus.Available);
        }
    }

    public void StartServerListUpdater()
    {
        var updateTask = new Task(Watch, TaskCreationOptions.LongRunning);
        updateTask.Start();
    }

    private Gardalor.ClientServer.ServerIsAvailableInfo GetServerIsAvailableInfo(SecServer server)
    {
        var protocol = NetworkProtocolProvider.GetProtocol();
        var request = new Gardalor.ClientServer.ServerIsAvailableRequest(server.GetServerUrls(protocol))
                                            {
                                                TimeoutMs = AvailabilityRequestTimeoutMs
                                            };

        var info = RequestSender.SendRequest(request) as Gardalor.ClientServer.ServerIsAvailableInfo;
        return info;
    }

    private void OnDataUpdated(Guid serverId)
    {
        ReservedServerStatus status;
        lock (_syncRoot)
        {
            // Only servers that have a stored status are forwarded, so an id dropped by a rebuild
            // is ignored. _config is copied to a local so one snapshot is null-checked and used.
            if (!_watchingServersStatuses.TryGetValue(serverId, out status))
                return;
        }
        var config = _config;
        if (config == null)
            return;

        _reservingChannelLauncher.LaunchReservingIfNeed(serverId, status, config, _currentServerId);
    }

    /// <summary>
    /// Every watched server starts as NotAvailable with a fresh ArchiveWritingStatus. A server is
    /// watched when at least one of its channels is among those the current server reserves.
    /// </summary>
    private void UpdateWatchingServers()
    {
        if (_config == null)
            return;

        lock (_syncRoot)
        {
            _reservedServerIds.Clear();
            _watchingServersStatuses.Clear();
            _watchingServers.Clear();
            _archiveWritingStatuses.Clear();
        }

        var reservedChannels = _config.GetServerReservedChannels(_currentServerId);
        lock (_syncRoot)
        {
            foreach (var serverSettings in _config.Servers)
            {
                if (!_config.GetServerChannels(serverSettings.Id).Any(secChannel => reservedChannels.Contains(secChannel)))
                    continue;

                _logger.LogInfo(string.Format("Добавили сервер для отслеживания резервирования. имя: {0}, id: {1}.",
                    serverSettings.Name, serverSettings.Id));
                var writingStatus = new ArchiveWritingStatus();
                _archiveWritingStatuses.Add(serverSettings.Id, writingStatus);
                _reservedServerIds.Add(serverSettings.Id);
                _watchingServers.Add(serverSettings);
                _watchingServersStatuses.Add(serverSettings.Id, ReservedServerStatus.NotAvailable);
            }
        }
    }

    /// <summary>
    /// Succeeded marks an open error streak and LastPushTime is when that streak began. The first
    /// error opens the streak and returns true. Later errors return true until 2 minutes past that
    /// start, then false. A reply without an error closes the streak. Example: errors at 0 s and 90
    /// s give true, and an error at 130 s gives false. An unknown server id throws inside the try,
    /// which is logged and yields true.
    /// </summary>
    private bool CheckArchiveWritingStatus(Guid serverId, bool hasError)
    {
        try
        {
            ArchiveWritingStatus writingStatus;
            lock (_syncRoot)
            {
                writingStatus = _archiveWritingStatuses[serverId];
            }
            if (hasError)
            {
                if (writingStatus.Succeeded)
                {
                    var lastPushTime = writingStatus.LastPushTime;

                    return lastPushTime.AddMilliseconds(ArchiveErrorGracePeriodMs) > DateTime.UtcNow;
                }
                writingStatus.Succeeded = true;
                writingStatus.LastPushTime = DateTime.UtcNow;

                return true;
            }
            writingStatus.Succeeded = false;
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Error during check archive writing failure status");
        }

        return true;
    }

    private ReservedServerStatus GetReserveServerStatus(Gardalor.ClientServer.ServerIsAvailableInfo info, SecServer server)
    {
        // A reply counts as reachable when it carries this server's id or reports itself active.
        // Archive writing is checked before reachability so every reply updates the error streak;
        // a null reply counts as no error.
        var isReachable = info != null && (info.ServerId == server.Id || info.IsActive);
        var archiveWritingOk = CheckArchiveWritingStatus(server.Id, info != null && info.IsErrorInFramesSaving);
        if (!isReachable)
            return ReservedServerStatus.NotAvailable;

        return archiveWritingOk ? ReservedServerStatus.Available : ReservedServerStatus.HasErrorInFramesSaving;
    }

    /// <summary>
    /// Only failures while rebuilding the lists are caught here; the config load runs before the
    /// try.
    /// </summary>
    private void Watch()
    {
        _config = _configFileStorage.GetConfig();
        try
        {
            UpdateWatchingServers();
        }
        catch (Exception ex)
        {
            ErrorReporter.LogError(ex, "ЕХК: Ошибка при обновлении списка серверов для резервирования.");
        }
    }
}
