/*
 * Copies the configuration held by the config storage server into a backup provider, along with
 * plan images and, unless settings skip it, the videowall configuration. StartBackupLoop forces
 * one backup at once and then polls every five seconds. A poll backs up when the saved backup's
 * critical revision differs from the server's backup revision, and it always backs up once the
 * interval has passed. Each check runs on its own long-running task, and its failures are logged
 * instead of thrown, so the loop keeps going.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal class BackupScheduler
{
  private const int DefaultBackupIntervalMs = 12 * 60 * 60 * 1000; // 12 часов
  private const int CheckDelayMs = 5000; // 5с

  private readonly IStorageSessionManager _storageSessionManager;
  private readonly IBackupSettings _backupSettings;
  private readonly IConfigProvider _backuper;
  private readonly IMcLogger _logger = LoggerProvider.BackupLogger;

  public BackupScheduler(IConfigProvider multiServerBackuper, IStorageSessionManager storageLocationService, IBackupSettings backupSettings)
  {
    if (multiServerBackuper == null)
      throw new ArgumentNullException("multiServerBackuper");

    if (storageLocationService == null)
      throw new ArgumentNullException("storageLocationService");

    _storageSessionManager = storageLocationService;
    _backupSettings = backupSettings;
    _backuper = multiServerBackuper;
  }

  public void RunBackupCheck(bool forceBackup = false)
  {
    try
    {
      var server = _storageSessionManager.GetConfigStorageServer();

      // The server lookup is inside the try, so a storage failure is only logged and the next poll
      // tries again.
      if (forceBackup || IsBackupRequired(server))
        SaveBackup(server);
    }
    catch (Exception ex)
    {
      LoggerProvider.LogException(ex, "Ошибка при попытке проверить, нужно ли делать бекап.");
    }
  }

  public static async Task StartBackupLoop(IConfigProvider backuper, IStorageSessionManager storageLocation, IBackupSettings backupSettings,
    int intervalMs = DefaultBackupIntervalMs)
  {
    var scheduler = new BackupScheduler(backuper, storageLocation, backupSettings);
    // The first check is forced, so a backup is written at startup whatever the revisions are.
    await scheduler.RunBackupCheckAsync(true).ConfigureAwait(false);

    var stopWatch = Stopwatch.StartNew();

    while (true)
    {
      // Example: with the default 12 h (43,200,000 ms), polls every 5 s only compare revisions
      // until the stopwatch passes that value. That poll forces a full backup and restarts the
      // count.
      var forceBackup = (stopWatch.ElapsedMilliseconds > intervalMs);

      if (forceBackup)
        stopWatch.Restart();

      // The check is awaited before the delay, so checks never overlap and the 5 s pause starts
      // only after a check finishes.
      await scheduler.RunBackupCheckAsync(forceBackup).ConfigureAwait(false);
      await Task.Delay(CheckDelayMs).ConfigureAwait(false);
    }
  }

  private Task RunBackupCheckAsync(bool forceBackup = false)
  {
    var task = new Task(() =>
    {
      try
      {
        RunBackupCheck(forceBackup);
      }
      catch (Exception ex)
      {
        LoggerProvider.LogException(ex, "Непредвиденная ошибка при сохранения бэкапа.");
      }
    }, TaskCreationOptions.LongRunning);

    task.Start();
    return task;
  }

  private bool IsBackupRequired(IConfigStorageServer server)
  {
    // The server revision is read outside the try, so a failure here goes up to RunBackupCheck and
    // that poll makes no backup.
    var backupRevId = server.ReceiveStorageCommonConfigInfo().BackupRevid;

    try
    {
      if (_backuper.GetConfig().CriticalRevId == backupRevId)
        return false;
    }
    catch (Exception ex)
    {
      // An unreadable local backup counts as needing a new one.
      LoggerProvider.LogException(ex, "Ошибка при чтении бэкапа с диска. Делаем новый бэкап");
    }

    return true;
  }

  private void SaveBackup(IConfigStorageServer server)
  {
    var config = server.ReceiveConfig();
    _logger.LogInfo(string.Format("Инициируем сохранение полного бекапа. commonConfig.Name: {0}, \n", config.Name)
      + string.Format("criticalRevId: {0}, revId: {1}.", config.CriticalRevId, config.RevId));
    // If ReceiveConfig or SaveConfig throws, the method ends before any plan image or videowall
    // data is saved.
    _backuper.SaveConfig(config);

    var plans = config.Plans;

    // A config without plans still gets its videowall backup below.
    if (plans != null)
    foreach (var plan in plans)
    {
      // Plans with no image id or no plan id are skipped. Each image is stored under its image id
      // as the file name.
      if (plan.ImageId == Guid.Empty || plan.Id == Guid.Empty)
        continue;

      try
      {
        // Only ConfigStorageException is caught for each plan, so one failed image does not stop
        // the rest. Any other exception ends the whole backup.
        var imageData = server.ReceiveServerData(plan.ImageId);

        if (imageData == null)
          continue;

        _backuper.SaveFileData(plan.ImageId.ToString(), imageData);
      }
      catch (ConfigStorageException planException)
      {
        LoggerProvider.LogException(planException, string.Format("Ошибка при сохранении плана при сохранении конфига: {0}.", plan.ImageId));
      }
    }

    // When the settings skip the videowall, the backup ends after the config and plan images.
    if (_backupSettings.SkipVideowallBackup())
      return;

    try
    {
      var videowallConfig = server.ReceiveVideowallConfig();
      _backuper.SaveVideowallConfig(videowallConfig);
    }
    catch (ConfigStorageException videowallException)
    {
      LoggerProvider.LogException(videowallException, "Ошибка при попытке сделать бекап видеостены.");
    }
  }
}
