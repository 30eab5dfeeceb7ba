/*
 * Runs a background thread that, about once per interval, backs up the database file behind each
 * extension reported by the connection manager collection. BeginBackupping starts the thread only
 * when none is alive. RequestStop and WaitStopped set a shared stop flag that the loop checks
 * after each 5-second sleep, and WaitStopped also joins the thread with a timeout. Each file is
 * passed to DatabaseBackupChecker.EnsureBackup. A RestoreException raises BackupFailed, a
 * WinApiError BackupException raises WinApiErrorOccurred, and any other BackupException is ignored
 * until the next pass.
 */
using System;
using System.Linq;
using System.Threading;

using Gardalor.Archiving;
using Gardalor.Archiving.DatabaseBackup;
using Gardalor.Util.ThreadUtility;

internal class BackupManager
{
  /// <summary>
  /// Time between backup passes. It is checked only after each 5-second sleep, so a pass can start
  /// up to about 5 s late.
  /// </summary>
  public const int BackupIntervalMs = 60000;

  /// <summary>
  /// Shared between the calling threads and the worker loop. Setting it to true makes the loop exit
  /// after its current sleep.
  /// </summary>
  private bool _needStop;
  private Thread _thread;

  private readonly FirebirdBackupBase _nBackupAdapter;
  private readonly DbManagerCollection _dbConnectionManager;
  private readonly Gardalor.IMcLogger _logger;

  public event WorkerCallback BackupFailed;
  public event WorkerCallback WinApiErrorOccurred;

  public BackupManager(FirebirdBackupBase n, DbManagerCollection d)
  {
    _dbConnectionManager = d;
    _nBackupAdapter = n;
    _logger = LoggerFactory.GetLogger("DatabaseBackup");
  }

  public void BeginBackupping()
  {
    _needStop = false;

    try
    {
      // Only a missing or finished thread is replaced, so repeated calls never start a second
      // worker.
      if (_thread == null || !_thread.IsAlive)
      {
        _thread = new Thread(Run)
        {
          Name = "DbBackup",
          IsBackground = true
        };
        _thread.Start();
      }
      else
      {
        // A thread that is still alive keeps running, since _needStop has already been cleared.
        if (!_thread.IsAlive)
        {
          _thread.Resume();
        }
      }
    }
    catch (DatabaseException ex)
    {
      // A DatabaseException is logged and rethrown as it is, so it is not wrapped a second time
      // below.
      _logger.LogException(ex, "Ошибка при запуске менеджера бекапов");
      throw;
    }
    catch (Exception e)
    {
      // The flag is raised so that a thread which did get started leaves its loop, and the error
      // is wrapped so callers catch a single type.
      _needStop = true;
  
      _logger.LogException(e, "Ошибка при запуске менеджера бекапов");
      throw new DatabaseException("Не удалось запустить менеджер бекапов.", e);
    }
  }

  public void RequestStop()
  {  
    _needStop = true;
  }

  public bool WaitStopped(int timeout)
  {
    // Setting the flag before Join lets the loop exit within one 5-second sleep. Dropping the
    // thread once it has ended lets BeginBackupping create a new one.
    _needStop = true;
    var stopped = true;
    if (_thread != null)
    {
      stopped = _thread.Join(timeout);
      if (stopped)
      {
        _thread = null;
      }
    }
    return stopped;
  }

  private void Run()
  {
    try
    {
      ThreadUtility.EnterBackgroundProcessingMode();

      _logger.LogInfo("Менеджер бекапов запущен.");

      // The start time is backdated by one full interval so the first pass need not wait a whole
      // minute after startup.
      var startPeriod = DateTime.UtcNow.AddMilliseconds(-BackupIntervalMs);
      while (!_needStop)
      {
        Thread.Sleep(5000);

        if (DateTime.UtcNow.IsTimeExpired(startPeriod, BackupIntervalMs, true))
        {
          // The timer is reset before the pass, so the interval is measured from the start of one
          // pass to the start of the next, and a long pass shortens the gap.
          startPeriod = DateTime.UtcNow;
          // The extensions are read again on every pass, so managers added to the collection are
          // picked up on the next pass.
          var extensions = _dbConnectionManager.GetManagers().Select(x => x.Extension).ToList();
          extensions.ForEach(DoBackupDbFile);
        }
      }
      _logger.LogInfo("Менеджер бекапов остановлен.");
    }
    catch (Exception exc)
    {
      // Any exception ends the thread after it is logged, and no event is raised. _thread stays
      // set until WaitStopped clears it or BeginBackupping finds it dead.
      _logger.LogException(exc, "Поток менеджера бэкапов был неожидано прерван");
    }
  }

  private void DoBackupDbFile(string dbFileExt)
  {
    string dbPath;
    // An extension that cannot be resolved is logged and skipped, and the remaining files in the
    // pass still run.
    if (!_nBackupAdapter.TryResolvePath(dbFileExt, out dbPath))
    {
      _logger.LogError("Backup manager didn't find db file for backup.");
      return;
    }

    var backupper = new DatabaseBackupChecker(new DatabaseFile(dbPath), _nBackupAdapter);
    try
    {
      backupper.EnsureBackup();
    }
    catch (RestoreException exception)
    {
      _logger.LogException(exception, string.Format("Failed to perform backup on file: {0}", dbPath));
      RaiseDbCorruptedEvent();
    }
    catch (BackupException ex)
    {
      // Only WinApiError failures are logged and reported. Other backup errors return silently and
      // are retried on the next pass.
      if (ex.ErrorType != BackupErrorType.WinApiError)
      {
        return;
      }

      var message = "There was an error related to WinApi in the nbackup program. " +
                    "See TECH-5560. Stopping backup manager.";

      _logger.LogException(ex, message);
      // Only the event is raised here and _needStop is not set, so ending the loop is left to the
      // event's handlers.
      RaiseBackupManagerStoppedEvent();
    }
  }

  /// <summary>
  /// Handlers run on the backup thread. An exception they throw leaves DoBackupDbFile and ends Run
  /// through its outer catch.
  /// </summary>
  private void RaiseDbCorruptedEvent()
  {
    if (BackupFailed != null)
    {
      BackupFailed();
    }
  }

  private void RaiseBackupManagerStoppedEvent()
  {
    if (WinApiErrorOccurred != null)
    {
      WinApiErrorOccurred();
    }
  }
}
