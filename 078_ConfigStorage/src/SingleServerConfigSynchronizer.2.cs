/*
 * Keeps this server's local single-server config in step with the config storage. RunSyncLoopAsync
 * runs SyncConfigIfChanged on a long-running task, waits delayMs, and repeats without end, logging
 * any exception and carrying on. A round is skipped while the controller reports Unavailable or
 * Loading. If the storage says the server is detached, the round clears the storage address and
 * raises StorageLocationChanged. Otherwise it compares revision ids and, on a change, fetches the
 * new config and raises NewerSingleServerConfigDetected. On a ConfigStorageException it tries to
 * correct the saved storage location and then marks the state Disconnected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;

/// <summary>
/// Синхронизатор конфигурации.
/// </summary>
internal class SingleServerConfigSynchronizer
{
  private readonly Guid _currentServerId;
  private readonly IStorageSessionManager _storageLocationService;
  /// <summary>
  /// Supplies CurrentConfigState, which is checked at the start of each round, and receives the
  /// Active or Disconnected state through SetCurrentConfigState.
  /// </summary>
  private readonly IConfigChangeNotifier _singleServerController;
  private readonly ISingleServerConfigReader _singleServerConfigReader;
  private readonly IMcLogger _logger = LoggerProvider.ServerLogger;

  /// <summary>
  /// Адрес хранилища изменился.
  /// </summary>
  public event Action StorageLocationChanged;

  /// <summary>
  /// Обнаружен новый конфиг на хранилище.
  /// </summary>
  public event Action<SingleServerConfig> NewerSingleServerConfigDetected;

  /// <summary>
  /// Конструктор.
  /// </summary>
  public SingleServerConfigSynchronizer(
    IStorageSessionManager storageLocationService
  , Guid serverId
  , IConfigChangeNotifier singleServerController
  , ISingleServerConfigReader singleServerConfigReader)
  {
    if (storageLocationService == null)
      throw new ArgumentNullException("storageLocationService");

    if (singleServerController == null)
      throw new ArgumentNullException("singleServerController");

    if (singleServerConfigReader == null)
      throw new ArgumentNullException("singleServerConfigReader");

    _storageLocationService = storageLocationService;
    _singleServerController = singleServerController;
    _singleServerConfigReader = singleServerConfigReader;
    _currentServerId = serverId;
  }

  /// <summary>
  /// Запуск синхронизатора.
  /// </summary>
  public static async Task RunSyncLoopAsync(SingleServerConfigSynchronizer synchronizer, int delayMs = 5000)
  {
    // The loop has no exit or cancellation. With the default 5000, rounds start about 5 s after
    // the previous round finishes, so a slow round pushes the next one later.
    while (true)
    {
      try
      {
        // Running the round on its own task keeps blocking storage calls off the loop. Awaiting it
        // rethrows any exception from the round, which the catch below logs.
        var task = new Task(synchronizer.SyncConfigIfChanged, TaskCreationOptions.LongRunning);
        task.Start();
        await task.ConfigureAwait(false);
      }
      catch (Exception e)
      {
        LoggerProvider.LogException(e, $@"Синхронизатор конфигурации. Непредвиденная ошибка, продолжаем синхронизацию через {delayMs} ms {e}");
      }

      await Task.Delay(delayMs).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Проверить, нужно ли обновлять серверный конфиг и обновить его если нужно.
  /// </summary>
  public void SyncConfigIfChanged()
  {
    if (_singleServerController.CurrentConfigState == ServerStates.Unavailable
      || _singleServerController.CurrentConfigState == ServerStates.Loading)
      return;

    try
    {
      // A detached server has its address reset in that call, and no revision check is done in
      // that round.
      if (IsServerDetachedFromStorage())
        return;

      UpdateServerConfigIfStorageConfigIsNewer();
    }
    catch (ConfigStorageException ex)
    {
      // Only ConfigStorageException is handled here; other exceptions reach the loop's catch.
      // CheckMustLocation swallows its own errors, so the state below is still set to
      // Disconnected.
      CheckMustLocation();
      if (ConfigHelper.ClassifyException(ex) == ErrorType.CommonConfigurationProblem)
      {
        TryModifyStorageLocationForFirstUserInConfig();
      }

      // The state is set to Disconnected even when one of the address corrections above has just
      // saved a new location.
      _singleServerController.SetCurrentConfigState(AvailabilityStatus.Disconnected);
      LoggerProvider.LogException(ex, "Не удалось проверить, нужно ли обновлять серверный конфиг.");
    }
  }

  private void CheckMustLocation()
  {
    try
    {
      ModifyStorageLocationIfNeed();
    }
    catch (Exception ex)
    {
      LoggerProvider.LogException(ex, "Ошибка при проверке актуальный ли адрес ЕХК.");
    }
  }

  /// <summary>
  /// Проверяет, отсоединён ли сервер от хранилища, и если да - сбрасывает адрес хранилища.
  /// </summary>
  private bool IsServerDetachedFromStorage()
  {
    // Any status other than Attached is treated as detached.
    if (_storageLocationService.GetConfigStorageServer().IsServerDetachedFromStorage(_currentServerId) == ServerAttachmentStatus.Attached)
      return false;

    //NOTE: делаем это всегда независмо от того какой наэтот момент адрес стоит в конфиге.
    var storageAuthInfo = _storageLocationService.GetStorageInfo().StorageAuthInfo;
    _logger.LogInfo($"ModifyStorageLocation from IsServerDetachedFromStorage: {StorageInfo.Empty.StorageUrl}");
    // Keeps the current credentials but replaces the location with StorageInfo.Empty, regardless
    // of which address is saved now.
    _storageLocationService.SaveStorageInfo(storageAuthInfo, StorageInfo.Empty);
    RaiseStorageLocationChanged();
    return true;
  }

  /// <summary>
  /// Проверяет изменения конфига на хранилище и обновляет конфиг на сервере если надо.
  /// </summary>
  private void UpdateServerConfigIfStorageConfigIsNewer()
  {
    var storage = _storageLocationService.GetConfigStorageServer();
    var storageCommonConfigInfo = storage.ReceiveStorageCommonConfigInfo();
    // The state becomes Active as soon as the storage answers, before the revisions are compared,
    // so rounds with no change still mark the server as connected.
    _singleServerController.SetCurrentConfigState(AvailabilityStatus.Active);
    var storageRevId = storageCommonConfigInfo.RevId;

    var singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
    // The local config may be null, as the check in TryModifyStorageLocationForFirstUserInConfig
    // shows; the comparison is left to ConfigHelper.IsRevIdChange.
    if (!ConfigHelper.IsRevIdChange(storageRevId, singleServerConfig))
      return;

    UpdateServerConfig();
  }

  /// <summary>
  /// Обновляет конфиг сервера.
  /// </summary>
  private void UpdateServerConfig()
  {
    // Nothing is saved here; applying the fetched config is left to the event's subscribers.
    var storageSingleServerConfig = _storageLocationService.GetConfigStorageServer().ReceiveSingleServerConfig(_currentServerId);
    _logger.LogInfo($@"SYNCRONIZER detected new singleServerConfig. secChannelsCount: {storageSingleServerConfig.Config.ChannelsConfig.SecChannels.Count()}, " + $@"revId: {storageSingleServerConfig.Config.RevId}");
    RaiseNewerConfigDetected(storageSingleServerConfig);
  }

  /// <summary>
  /// Сверяем текущий адрес хранилища с адресом, который сообщает само хранилище.
  /// Если адреса различаются и по новому адресу в конфиге есть этот сервер - меняем адрес хранилища.
  /// </summary>
  private void ModifyStorageLocationIfNeed()
  {
    var currentLocation = _storageLocationService.GetStorageInfo();
    var currentStorageUrl = currentLocation.StorageUrl;
    var storageAuthInfo = currentLocation.StorageAuthInfo;
    // A separate provider asks the storage at the saved URL for the URL it reports as its own.
    var provider = new ConfigProvider(currentStorageUrl, storageAuthInfo, 60000);
    var realStorageUrl = provider.GetStorageUrl(false);
    // The switch needs a different, non-empty URL, and the config at that URL must list this
    // server, so the server is never repointed to a storage that does not know it.
    if (realStorageUrl != currentStorageUrl && !AddressHelper.IsNullOrEmpty(realStorageUrl))
    {
      var realStorageId = provider.GetStorageId();
      var config = _storageLocationService.GetConfigStorageServer(storageAuthInfo, realStorageUrl).ReceiveConfig();
      if (config.HasServer(_currentServerId))
      {
        var realStorageInfo = new StorageInfo(storageAuthInfo, realStorageUrl, realStorageId);
        _logger.LogInfo($"ModifyStorageLocation from ModifyStorageLocationIfNeed: {realStorageInfo.StorageUrl}");
        // Keeps the existing credentials and stores the reported URL and storage id.
        _storageLocationService.SaveStorageInfo(storageAuthInfo, realStorageInfo);
      }
    }
  }

  private void TryModifyStorageLocationForFirstUserInConfig()
  {
    //NOTE: для резервного случая: если изменился адрес деплоя на первом пользователя в конфиге и сервер не может получить конфиг.
    //Берем данные из конфига, меняем адрес на хранилище локально и удаленно.
    var config = _singleServerConfigReader.TryGetSingleServerConfig();
    if (config == null)
      return;

    try
    {
      // First throws when no user's group can configure; the catch below logs that and leaves the
      // location unchanged.
      var storageAuthInfo = config.Config.Users.First(user => user.Group.CanConfigure).GetAuthInfo();
      var mainConfig = _storageLocationService.GetConfigStorageServer(storageAuthInfo).ReceiveConfig();
      var storageInfo = _storageLocationService.GetStorageInfo();
      var storageId = storageInfo.StorageId;
      var storageUrl = storageInfo.StorageUrl;
      var newAuthInfo = AuthInfo.CreateFromStrings(mainConfig.SuperUser, mainConfig.SuperPass);
      // The check uses the first configuring user's credentials at the current URL. If it passes,
      // the URL and id are kept and the stored auth info becomes the super user pair from the main
      // config.
      if (_storageLocationService.GetConfigStorageServer(storageAuthInfo, storageUrl).ReceiveConfig().HasServer(_currentServerId))
      {
        var validStorage = new StorageInfo(newAuthInfo, storageUrl, storageId);
        _logger.LogInfo($"ModifyStorageLocation from TryModifyStorageLocationForFirstUserInConfig: {validStorage.StorageUrl}");
        _storageLocationService.SaveStorageInfo(storageAuthInfo, validStorage);
      }
    }
    catch (Exception ex)
    {
      LoggerProvider.LogException(ex, "Синхронизатор конфигурации. Ошибка при модификации хранилища с первым пользователем");
    }
  }

  private void RaiseStorageLocationChanged()
  {
    // Handlers run on the calling sync task, and nothing happens when there are no subscribers.
    StorageLocationChanged?.Invoke();
  }

  private void RaiseNewerConfigDetected(SingleServerConfig newConfig)
  {
    NewerSingleServerConfigDetected?.Invoke(newConfig);
  }
}
