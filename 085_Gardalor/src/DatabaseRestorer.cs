/*
 * Restarts the Firebird service and then restores the database data files. RestoreDatabases first
 * calls RestartFirebird, then reads the data file metadata from the database manager. It gives
 * each file extension an equal share of the overall timeout and builds a BackupRestoreManager over
 * that extension's backup path, which comes from the file handler. A timeout ends the whole
 * restore with false, while any other error is logged and the loop moves on to the next extension.
 */
using System.Linq;
using Common;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Gardalor;

internal class DatabaseRestorer
{
    private readonly DbDatabaseManager _dbDatabaseManager;
    private readonly FileHandlerBase _dbFileManager;
    private readonly IMcLogger _logger;
    public DatabaseRestorer(FileHandlerBase fileHandler, DbDatabaseManager databaseManager)
    {
        _dbDatabaseManager = databaseManager;
        _dbFileManager = fileHandler;
        // Uses the same "DatabaseBackup" logger name as FileHandlerBase.
        _logger = Logger.GetLogger("DatabaseBackup");
    }
    public bool RestoreDatabases(int timeoutMs)
    {
        _logger.LogInfo("Начинаем восстановление файлов БД");
        // If the service cannot be restarted, nothing is restored and the caller gets false;
        // RestartFirebird has already logged the reason.
        if (!RestartFirebird())
            return false;
        List<string> extentions =
            _dbDatabaseManager.GetDatafileMetadata()
                             .Select(x => x.Extension)
                             .ToList();
        // With no data files there is nothing to divide the timeout by, so returning here also
        // avoids a division by zero on the next line.
        if (extentions.Count == 0) return true;
        // Integer division splits the budget evenly and drops the remainder: 10000 ms over 3
        // extensions gives 3333 ms each.
        int extensionTimeoutMs = timeoutMs/extentions.Count;
        foreach (string extension in extentions)
        {
            try
            {
                var manager = new BackupRestoreManager(
                        new BackupType(_dbFileManager.GetBackupPath(extension)),
                        _dbFileManager);
                manager.TryRestoreFiles(extensionTimeoutMs);
            }
            catch (System.TimeoutException)
            {
                // A timeout on one extension abandons the remaining extensions, unlike other
                // errors, which only skip the current one.
                _logger.LogError("Нe успели восстановить файлы БД за время таймаута.");
                return false;
            }
            catch (Exception e)
            {
                _logger.LogException(e, $"Произошла ошибка при восстановление файлов с расширением {extension}");
            }
        }
        _logger.LogInfo("Восстановление файлов БД завершено");
        return true;
    }
    private bool RestartFirebird()
    {
        try
        {
            // The service is restarted even when it is already stopped: a running service is
            // stopped first and then started, and each wait is limited to 10 seconds.
            using (var controller = new ServiceController("FirebirdServerDefaultInstance"))
            {
                if (controller.Status == ServiceControllerStatus.Running)
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                }
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                return true;
            }
        }
        catch (ArgumentException e)
        {
            _logger.LogException(e, "Не удалось найти службу firebird");
        }
        catch (System.ServiceProcess.TimeoutException e)
        {
            _logger.LogException(e,
                    "Служба firebird не перезапустилась за отведеное время.");
        }
        catch (Exception e)
        {
            _logger.LogException(e, "Не удалось перезапустить firebird");
        }
        // Every failure path ends here, so true is returned only after the service has reached
        // Running.
        return false;
    }
}
