/*
 * Runs one backup pass for a Firebird database file through an IDbFileManager. EnsureBackup
 * performs three steps in a fixed order. First it resets the file, and any failure there is only
 * logged. Next it checks whether the file needs restoring, and last it backs the file up; if
 * either of these fails, EnsureBackup throws RestoreException. When an operator call throws
 * BackupException, TryToFixDatabaseState tries a repair chosen by ErrorType, and a successful
 * repair counts as success for that step.
 */
using System;
using Gardalor;
using Gardalor.Archiving.DatabaseBackup;

/// <summary>
/// Класс-помощник для бэкапа баз данных Firebird
/// </summary>
internal class DatabaseBackupChecker
{
    /// <summary>
    /// 1 день
    /// </summary>
    public const int OneDayMs = 86400000;

    private readonly DatabaseFile _backupFile;
    private readonly IDbFileManager _backupOperator;
    private readonly IMcLogger _logger;

    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    /// <param name="backupFile">Файл архива для бэкапа</param>
    /// <param name="backupOperator">Объект для взаимодействия с архивом</param>
    public DatabaseBackupChecker(DatabaseFile backupFile, IDbFileManager backupOperator)
    {
        _backupFile = backupFile;
        _backupOperator = backupOperator;
        // Every instance logs under the "DatabaseBackup" logger name.
        _logger = LoggerFactory.GetLogger("DatabaseBackup");
    }

    /// <summary>
    /// Рутина для бэкапа
    /// </summary>
    public void EnsureBackup()
    {
        // Reset errors are swallowed inside this call, so the check and backup still run.
        CreateAndCheckBackupFile(_backupFile);

        if (!CheckDatabaseStates(_backupFile))
            throw new RestoreException(string.Format("Failed to check database state on file {0}", _backupFile.FilePath));
        if (!TryToBackupFile(_backupFile))
            throw new RestoreException(string.Format("Failed to backup database file {0}", _backupFile.FilePath));
    }

    void CreateAndCheckBackupFile(DatabaseFile backupFile)
    {
        try
        {
            // Any exception here is logged and dropped, never passed to EnsureBackup.
            _backupOperator.ResetFile(backupFile);
        }
        catch (Exception e)
        {
            _logger.LogException(e, string.Format("Error occured during old backups remove {0}", backupFile.FilePath));
        }
    }

    bool CheckDatabaseStates(DatabaseFile backupFile)
    {
        try
        {

            // A file that is not restorable passes the check; a restorable file means the database
            // needs restoring, so the check fails.
            if (!_backupOperator.IsFileRestorable(backupFile))
            {
                return true;
            }
            _logger.LogError(string.Format("Проверка файлов БД завершена. Файл нуждается в восстановление: {0}", backupFile.FilePath));
            return false;
        }
        catch (BackupException e)
        {
            _logger.LogException(e, string.Format("State corrupted for file {0} : {1}", backupFile.FilePath, e.ErrorType));

            // If the repair succeeds, control falls through to the success log and the method
            // returns true.
            var stateRestored = TryToFixDatabaseState(backupFile, e);

            _logger.LogInfo(string.Format("File {0} restored from state {1} with result : {2}",
                backupFile.FilePath, e.ErrorType, stateRestored));

            if (!stateRestored)
            {
                _logger.LogError(string.Format("Проверка файлов БД завершена. Файл нуждается в восстановление: {0}", backupFile.FilePath));
                return false;
            }
        }
        catch (Exception e)
        {
            // Exceptions other than BackupException are logged, and the check still reports
            // success.
            _logger.LogException(e, string.Format("Произошла ошибка при проверке файла {0}", backupFile.FilePath));
        }
        _logger.LogDebug("Проверка файлов БД завершена успешно");
        return true;
    }


    private bool TryToBackupFile(DatabaseFile backupFile)
    {

        // With no original file there is nothing to back up, which counts as success.
        if (!backupFile.OriginalExists) return true;

        try
        {
            TryToRemoveLastLogFile(backupFile);
            if (!TryToMakeNeededBackup(backupFile)) return false;

        }
        catch (BackupException e)
        {
            // WinApiError is rethrown as-is, so it leaves EnsureBackup as a BackupException rather
            // than a RestoreException.
            if (e.ErrorType == BackupErrorType.WinApiError)
                throw;

            _logger.LogException(e, string.Format("State corrupted for file {0} : {1}", backupFile.FilePath, e.ErrorType));

            var stateRestored = TryToFixDatabaseState(backupFile, e);

            _logger.LogInfo(string.Format("File {0} restored from state {1} with result : {2}",
                backupFile.FilePath, e.ErrorType, stateRestored));

            if (!stateRestored)
                return false;
        }
        catch (Exception e)
        {
            // Any other failure, including a rethrow from a failed RestoreFile, makes the backup
            // step fail.
            _logger.LogException(e, string.Format("Не удалось выполнить процедуру бэкапа для файла {0}", backupFile.FilePath));
            return false;
        }
        return true;
    }

    private void TryToRemoveLastLogFile(DatabaseFile backupFile)
    {
        if (backupFile.RestoredExists)
            backupFile.IsCompressionEnabled(0);

        // Without a valid backup, UnlockFile and the delta step are skipped.
        if (!_backupOperator.HasValidBackup(backupFile))
            return;

        _backupOperator.UnlockFile(backupFile, 0);
        if (backupFile.DeltaExists)
            backupFile.IsRecordingEnabled(0);
    }


    private bool TryToMakeNeededBackup(DatabaseFile backupFile)
    {
        DateTime lastBackupFileModtimeUtc = backupFile.GetStartDate();

        bool areOutOfDate = DateExtension.IsTimeExpired(DateTime.UtcNow, lastBackupFileModtimeUtc,
            OneDayMs, true);

        int maxLevel = backupFile.GetMaxCount();
        // A backup runs when GetMinCount is below GetMaxCount or the start date has expired past
        // one day; otherwise nothing is done and the method returns true.
        if (backupFile.GetMinCount() < maxLevel || areOutOfDate)
        {
            _backupOperator.BackupFile(backupFile, 0);
            backupFile.IsCompressionEnabled(0);

            try
            {
                _backupOperator.RestoreFile(backupFile, 0);
            }
            catch (Exception)
            {
                // IsPlaybackEnabled(0) runs before the restore error is rethrown to
                // TryToBackupFile.
                backupFile.IsPlaybackEnabled(0);
                throw;
            }
            // An incomplete restore fails the step without throwing.
            if (!_backupOperator.IsRestoredFileComplete(backupFile))
            {
                backupFile.IsPlaybackEnabled(0);
                backupFile.IsCompressionEnabled(0);
                return false;
            }
            backupFile.IsCompressionEnabled(0);
        }
        return true;
    }

    private bool TryToFixDatabaseState(DatabaseFile backupFile, BackupException backupException)
    {
        // For LevelMissing, the result of IsRunning decides success.
        if (backupException.ErrorType == BackupErrorType.LevelMissing)
        {
            try
            {
                return backupFile.IsRunning();
            }
            catch (Exception e)
            {
                _logger.LogException(e, string.Format("Failed to restore state for file {0}", backupFile.FilePath));
                return false;
            }
        }
        if (backupException.ErrorType == BackupErrorType.DeltaMissing)
        {
            try
            {
                // For DeltaMissing, the repair succeeds if FixateFile does not throw.
                _backupOperator.FixateFile(backupFile, 0);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogException(e, string.Format("Failed to restore state for file {0}", backupFile.FilePath));
                return false;
            }
        }
        // WinApiError and Unknown have no repair.
        return false;
    }
}
