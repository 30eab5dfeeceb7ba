/*
 * Tracks whether the servers that share channels reserved by the current server can be reached,
 * and passes each status to the notifier that decides whether to start reserving.
 * StartLoadingConfig runs Worker on a long-running task. Worker loads the common config from the
 * storage server, falling back to the backup provider, and then rebuilds the watched ids, the
 * server objects and a status cache. ReceiveData probes one watched server and writes the result
 * into the cache. OnDataUpdated is subscribed to the collector's DataUpdated event; it reads the
 * cached status and hands it to the notifier along with the config. The three collections are
 * guarded by _sync, and _config is copied into a local before each use.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.DynamicDataCollecting;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

internal class ServerAvailabilityMonitor : IDynamicDataReceiver<Box<AvailabilityStatus>>
{
  #region Constants

  /// <summary>
  /// Таймаут для сбора состояний на fast ИС
  /// </summary>
  private const int FastCollectingConnectTimeoutMs = 1000;

  /// <summary>
  /// Таймаут для сбора состояний на slow ИС
  /// </summary>
  private const int SlowCollectingConnectTimeoutMs = 60000;

  /// <summary>
  /// Идентификаторы серверов, за которыми следим для резервирования.
  /// </summary>
  [NotNull]
  private readonly List<Guid> _watchingServersIds = new List<Guid>();

  /// <summary>
  /// Серверы, за которыми следим для резервирования.
  /// </summary>
  [NotNull]
  private readonly List<SecServer> _watchingServers = new List<SecServer>();

  /// <summary>
  /// Идентификатор текущего сервера.
  /// </summary>
  [NotNull]
  private readonly Guid _currentServerId;

  /// <summary>
  /// Сервис для получения информации о текущем локейшене.
  /// </summary>
  [NotNull]
  private readonly IStorageSessionManager _storageLocationService;

  /// <summary>
  /// Текущее состояние отслеживаемых серверов.
  /// </summary>
  [NotNull]
  private readonly Dictionary<Guid, AvailabilityStatus> _stateCache = new Dictionary<Guid, AvailabilityStatus>();

  /// <summary>
  /// Последняя версия конфига
  /// </summary>
  [CanBeNull]
  private CommonConfig _config;

  /// <summary>
  /// Запуск резервирования каналов.
  /// </summary>
  [NotNull]
  private readonly AvailabilityNotifier _reservingChannelLauncher;

  /// <summary>
  /// Бэкапер конфигурации.
  /// </summary>
  [NotNull]
  private readonly IConfigProvider _configBackuper;

  /// <summary>
  /// Логгер.
  /// </summary>
  private readonly IMcLogger _logger = LoggerProvider.ServerLogger;
  /// <summary>
  /// Guards _watchingServersIds, _watchingServers and _stateCache; WatchedServerIds hands out the
  /// same list instance without taking it.
  /// </summary>
  private readonly object _sync = new object();

  #endregion

  /// <summary>
  /// Получить список серверов, за которыми слежка.
  /// </summary>
  [NotNull]
  public List<Guid> WatchedServerIds => _watchingServersIds;

  #region Конструктор

  /// <summary>
  /// Конструктор.
  /// </summary>
  public ServerAvailabilityMonitor(IStorageSessionManager storageLocationService, ISingleServerConfigReader singleServerConfigReader,
    AvailabilityNotifier reservingChannelLauncher, IConfigProvider backuper)
  {
    // This id selects the reserved channels in UpdateWatchingServers and is passed to the notifier
    // on every update.
    _currentServerId = singleServerConfigReader.TryGetServerId();
    _storageLocationService = storageLocationService;
    _reservingChannelLauncher = reservingChannelLauncher;
    _configBackuper = backuper;

    // The collector gets this instance as its receiver and the fast timeout, but it is not stored
    // in a field; the only link kept here is the DataUpdated subscription.
    var dynamicDataAutoCollector = new DynamicDataAutoCollector<Box<AvailabilityStatus>>(this, FastCollectingConnectTimeoutMs);
    dynamicDataAutoCollector.DataUpdated += OnDataUpdated;
  }

  #endregion

  /// <summary>
  /// Returns null for an id that is not in the watched list, so servers dropped by a rebuild yield
  /// no status. A reply counts as active when it carries the probed server's id or has IsActive
  /// set. Every result is cached before it is returned.
  /// </summary>
  public Box<AvailabilityStatus> ReceiveData(Guid serverId)
  {
    SecServer secServer;
    // Only the lookup is locked; the network probes below run outside the lock so that a slow
    // probe does not block the rebuild or other readers.
    lock (_sync)
      secServer = _watchingServers.FirstOrDefault(server => server.Id == serverId);
    if (secServer == null)
      return null;

    AvailabilityStatus availabilityStatus;

    if (secServer.UseFastReservation)
    {
      var serverIsAvailableInfo = ServerRequestSender.SendAndWait(new ServerIsAvailableRequest(AddressHelper.FromIpAndPortStrings(secServer.Ip, secServer.Port))
      {
        TimeoutMs = FastCollectingConnectTimeoutMs
      }) as ServerIsAvailableInfo;
      availabilityStatus = serverIsAvailableInfo != null && (serverIsAvailableInfo.ServerId == secServer.Id || serverIsAvailableInfo.IsActive)
                             ? AvailabilityStatus.Active
                             : AvailabilityStatus.Disconnected;
      lock (_sync)
        _stateCache[secServer.Id] = availabilityStatus;
      return new Box<AvailabilityStatus>(availabilityStatus);
    }

    // Slow servers are probed repeatedly until ClientConfigProvider.TicksIsElapsed reports that
    // SlowCollectingConnectTimeoutMs have passed since this tick value; the first active reply
    // ends the wait early.
    var startTime = Environment.TickCount;

    while (!ClientConfigProvider.TicksIsElapsed(startTime, SlowCollectingConnectTimeoutMs))
    {
      // Unlike the fast path, these probes set no TimeoutMs and use the request's own default.
      var isActive = ServerRequestSender.SendAndWait(new ServerIsAvailableRequest(AddressHelper.FromIpAndPortStrings(secServer.Ip, secServer.Port))) as ServerIsAvailableInfo;
      if (isActive != null && (isActive.ServerId == secServer.Id || isActive.IsActive))
      {
        lock (_sync)
          _stateCache[secServer.Id] = AvailabilityStatus.Active;
        return new Box<AvailabilityStatus>(AvailabilityStatus.Active);
      }
    }

    // After the window closes without an active reply, one more probe decides between Active and
    // Disconnected.
    var isServerActive = ServerRequestSender.SendAndWait(new ServerIsAvailableRequest(AddressHelper.FromIpAndPortStrings(secServer.Ip, secServer.Port))) as ServerIsAvailableInfo;
    availabilityStatus = isServerActive != null
                           && (isServerActive.ServerId == secServer.Id || isServerActive.IsActive)
                           ? AvailabilityStatus.Active
                           : AvailabilityStatus.Disconnected;
    lock (_sync)
      _stateCache[secServer.Id] = availabilityStatus;
    return new Box<AvailabilityStatus>(availabilityStatus);
  }

  /// <summary>
  /// Returns at once. Until Worker finishes, _config is null and the lists are empty, so
  /// OnDataUpdated returns early and ReceiveData returns null.
  /// </summary>
  public void StartLoadingConfig()
  {
    var task = new Task(Worker, TaskCreationOptions.LongRunning);
    task.Start();
  }

  #region Методы

  private void OnDataUpdated(Guid serverId)
  {
    // Reads the cache under the lock. A server removed by a concurrent list rebuild is skipped
    // here.
    AvailabilityStatus availabilityStatus;
    lock (_sync)
      if (!_stateCache.TryGetValue(serverId, out availabilityStatus))
        return;

    // A local copy keeps the null check and the call on the same config even if Worker replaces
    // _config in between.
    var config = _config;
    if (config == null)
      return;

    _reservingChannelLauncher.LaunchReservingIfNeed(serverId, availabilityStatus, config, _currentServerId);
  }

  /// <summary>
  /// Обновить список серверов за которыми следим.
  /// </summary>
  private void UpdateWatchingServers()
  {
    // Without a config the previous watch list is left as it was.
    var commonConfig = _config;
    if (commonConfig == null)
      return;
    // The lists are emptied in one lock and refilled in a second one; between the two, ReceiveData
    // finds no server and OnDataUpdated finds no cache entry.
    lock (_sync)
    {
      _watchingServersIds.Clear();
      _stateCache.Clear();
      _watchingServers.Clear();
    }
    var reservedChannels = commonConfig.GetServerReservedChannels(_currentServerId);

    lock (_sync)
    {
      foreach (var server in commonConfig.Servers)
      {
        var growups = commonConfig.GetServerChannels(server.Id);

        // A server is watched when at least one of its channels is among the current server's
        // reserved channels.
        if (growups.Any(secChannel => reservedChannels.Contains(secChannel)))
        {
          _logger.LogInfo($"Добавили сервер для отслеживания резервирования. имя: {server.Name}, id: {server.Id}.");
          _watchingServersIds.Add(server.Id);
          _watchingServers.Add(server);
          // Each new entry starts as Disconnected until a probe succeeds. A repeated server id
          // makes Add throw, which ends the rebuild; Worker catches and logs that exception.
          _stateCache.Add(server.Id, AvailabilityStatus.Disconnected);
        }
      }
    }
  }

  private void Worker()
  {
    try
    {
      // Any failure to read from storage, of whatever exception type, falls back to the backup
      // config.
      _config = _storageLocationService.GetConfigStorageServer().ReceiveConfig();
    }
    catch (Exception ex)
    {
      LoggerProvider.LogException(ex, "Ошибка при получении конфигурации с хранилища, пытаемся взять конфигурацию из бекапа");
      _config = _configBackuper.GetConfig();
    }

    try
    {
      // A failed rebuild is logged and not rethrown, so the long-running task ends normally.
      UpdateWatchingServers();
    }
    catch (Exception ex)
    {
      ApplicationLog.LogException(ex, "ЕХК: Ошибка при обновлении списка серверов для резервирования.");
    }
  }

  #endregion
}
