using System;
using System.Linq;
using System.ServiceProcess;

using Gardalor;

/// <summary>
/// Restarts the Firebird default-instance Windows service, then restores each database file
/// reported by the connection manager collection by running a DatabaseRestoreTask on it. The
/// overall timeout is split evenly across the files before any of them starts. The method returns
/// false if the service restart fails or a file runs out of time. Other per-file errors are logged,
/// the loop moves to the next file, and the result is still true.
/// </summary>
internal class DatabaseRestoreManager
{
  private readonly FirebirdBackupBase _nBackupAdapter;
  private readonly DbManagerCollection _dbConnectionManager;
  private readonly IMcLogger _logger;
  
  public DatabaseRestoreManager(FirebirdBackupBase n, DbManagerCollection d)
  {
    _dbConnectionManager = d;
    _nBackupAdapter = n;
    _logger = LoggerFactory.GetLogger("DatabaseBackup");
  }
  
  public bool RestoreDbFiles(int timeout)
  {
    _logger.LogInfo("Начинаем восстановление файлов БД");

    // The service is restarted first, and a failure aborts before any file is touched.
    if (!StartFirebirdServerDefaultInstance())
    {
      return false;
    }
    var dbFileExtensionsToRestore = _dbConnectionManager.GetManagers().Select(x => x.Extension).ToList<string>();
    if (dbFileExtensionsToRestore.Count == 0)
    {
      // With no files to restore, the result is true once the service has restarted.
      return true;
    }
    // Integer division: 10000 ms over 3 files gives 3333 ms each, and time a fast file leaves
    // unused is not passed on to the next.
    var timePerFileRestore = timeout / dbFileExtensionsToRestore.Count;
    foreach (var dbFileExt in dbFileExtensionsToRestore)
    {
      try
      {
        string dbPath;
        if (!_nBackupAdapter.TryResolvePath(dbFileExt, out dbPath))
        {
          _logger.LogError("Db restore manager didn't find db file for restore.");
          continue;
        }
        
        var backupper = new DatabaseRestoreTask(new DatabaseFile(dbPath), _nBackupAdapter);
        backupper.PerformBackup(timePerFileRestore);
      }
      catch (System.TimeoutException)
      {
        // A timeout ends the whole run, so the remaining files are not attempted.
        _logger.LogError("Нe успели восстановить файлы БД за время таймаута.");
        return false;
      }
      catch (Exception exception)
      {
        _logger.LogException(exception, string.Format("Произошла ошибка при восстановление файлов с расширением {0}", dbFileExt));
      }
    }

    _logger.LogInfo("Восстановление файлов БД завершено");
    
    return true;
  }

  private bool StartFirebirdServerDefaultInstance()
  {
    try
    {
      using (var sc = new ServiceController("FirebirdServerDefaultInstance"))
      {
        // A running service is stopped first so that it always starts fresh. Each wait allows up
        // to 10 s and throws System.ServiceProcess.TimeoutException when exceeded.
        if (sc.Status == ServiceControllerStatus.Running)
        {
          sc.Stop();
          sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
        }

        sc.Start();
        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
        return true;
      }
    }
    catch (ArgumentException exc)
    {
      _logger.LogException(exc, "Не удалось найти службу firebird");
    }
    catch (System.ServiceProcess.TimeoutException exc)
    {
      _logger.LogException(exc, "Служба firebird не перезапустилась за отведеное время.");
    }
    catch (Exception exc)
    {
      _logger.LogException(exc, "Не удалось перезапустить firebird");
    }

    // Every failure path logs and then returns false.
    return false;
  }
}
