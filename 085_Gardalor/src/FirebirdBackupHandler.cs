/*
 * Runs an external Firebird command-line tool to back up, restore, unlock and fixate database
 * files. Each public operation builds an argument string, gets the tool path, and hands both to
 * RunProcess. RunProcess starts the tool with redirected output, waits with an optional timeout,
 * kills it on timeout and throws when the exit code is not zero. All four operations use the same
 * tool path, which is resolved once and cached in _gFixPath. FinalizeFileRestore chains a backup,
 * a restore and the base class's connection check on the restored file.
 */
using Gardalor.Archiving;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

class FirebirdBackupHandler : FirebirdBackupBase
{
    /// <summary>
    /// When GetMinCount exceeds this value, BackupFile writes through a temporary file with backup
    /// number 0 instead of a numbered backup.
    /// </summary>
    private const int TerminationThreshold = 100;

    private readonly ArchiveDrivesService _fileManagerConfigurator;
    /// <summary>
    /// Empty means not resolved yet; once it holds a non-empty path it is never looked up again.
    /// </summary>
    private string _gFixPath = string.Empty;

    public FirebirdBackupHandler(
        IArchiveService archiveLogic,
        ArchiveConfig archiveConfig,
        ArchiveDrivesService fileManagerConfigurator)
        : base(archiveLogic, archiveConfig)
    {
        _fileManagerConfigurator = fileManagerConfigurator;
    }

    #region IDbFileManager Members

    public override void BackupFile(DatabaseFile dbFile, int timeoutMs = 0)
    {
        // A missing original makes backup a silent no-op; failures below are logged and rethrown
        // unchanged.
        if (!dbFile.OriginalExists)
        {
            return;
        }

        try
        {
            if (dbFile.GetMinCount() > TerminationThreshold)
            {
                TerminateClients(dbFile, timeoutMs);
                return;
            }

            PerformBackup(dbFile, timeoutMs);
        }
        catch (Exception ex)
        {
            logger.LogException(ex, $"Не удалось создать бэкап файла {dbFile.FilePath}");
            throw;
        }
    }

    private void PerformBackup(DatabaseFile dbFile, int timeoutMs)
    {
        var backupFilePath = dbFile.GetLocalPath();
        logger.LogDebug($"Делаем бэкап файла {dbFile.FilePath} ==> {backupFilePath}");

        // GetAvailableBackupFileNum subtracts one from GetMinCount and one is added back here, so
        // the -B number equals GetMinCount; a count of 5 yields "-B 5".
        var backupNum = GetAvailableBackupFileNum(dbFile) + 1;

        var availableBackupFile = dbFile.GetLocalPath();
        var setBackupParameters = GetBackupParameters(dbFile, availableBackupFile, backupNum);

        var gbakExePath = GetGFixPath();

        RunProcess(gbakExePath, setBackupParameters, timeoutMs);
    }

    private void TerminateClients(
        DatabaseFile dbFile,
        int timeoutMs)
    {
        // The backup is first written to "<FilePath>.temp" and moved to GetLocalPath only after
        // the tool exits successfully; File.Move throws if the destination already exists.
        var backupTempFileName = $"{dbFile.FilePath}.temp";
        logger.LogDebug($"Делаем бэкап файла {dbFile.FilePath} ==> {backupTempFileName}");

        var fixedBackupNum = 0;

        var setBackupParameters = GetBackupParameters(dbFile, backupTempFileName, fixedBackupNum);

        var gbakExePath = GetGFixPath();

        RunProcess(gbakExePath, setBackupParameters, timeoutMs);

        dbFile.IsRunning();

        var availableBackupFile = dbFile.GetLocalPath();

        File.Move(backupTempFileName, availableBackupFile);
    }

    public override void RestoreFile(DatabaseFile dbFile, int timeoutMs = 0)
    {
        try
        {
            var backupFilePath = dbFile.GetServerName();
            logger.LogDebug($"Восстанавливаем файл {dbFile.RestoredFilePath} <== {backupFilePath}");

            var restoreParameters = GetRestoreParameters(dbFile);
            var fbServicesPath = GetGFixPath();

            RunProcess(fbServicesPath, restoreParameters, timeoutMs);

            // The two-second pause runs only after a successful tool run; a failure skips it and
            // is logged and rethrown.
            Thread.Sleep(2000);
        }
        catch (Exception ex)
        {
            logger.LogException(ex, $"Не удалось восстановить файл {dbFile.RestoredFilePath}");
            throw;
        }
    }

    /// <summary>
    /// Order matters: backup the current file, then restore, then check that the restored file
    /// attaches. Both tool runs use timeout 0, so they wait without limit. A restore failure calls
    /// IsPlaybackEnabled(0) and rethrows, skipping the final IsCompressionEnabled(0).
    /// </summary>
    public override bool FinalizeFileRestore(DatabaseFile dbFile)
    {
        dbFile.IsPlaybackEnabled(0);
        BackupFile(dbFile);
        if (dbFile.RestoredExists)
        {
            dbFile.IsCompressionEnabled(0);
        }

        try
        {
            RestoreFile(dbFile);
        }
        catch (Exception)
        {
            dbFile.IsPlaybackEnabled(0);
            throw;
        }

        // This uses the base class check on RestoredFilePath, so the network error code also
        // counts as a successful attach here.
        var attachSuccessful = IsRestoredFileComplete(dbFile);

        if (!attachSuccessful)
        {
            dbFile.IsPlaybackEnabled(0);
        }

        dbFile.IsCompressionEnabled(0);

        return attachSuccessful;
    }

    public override void UnlockFile(DatabaseFile dbFile, int timeoutMs = 0)
    {
        try
        {
            logger.LogDebug($"Unlocking file {dbFile.FilePath}");

            var setUnlockParameters = GetUnlockParameters(dbFile);
            var gfixPath = GetGFixPath();

            RunProcess(gfixPath, setUnlockParameters, timeoutMs);
        }
        catch (Exception ex)
        {
            logger.LogException(ex, $"File unlock failed: {dbFile.RestoredFilePath}");
            throw;
        }
    }

    public override void FixateFile(DatabaseFile dbFile, int timeoutMs = 0)
    {
        try
        {
            logger.LogDebug($"Fixating file {dbFile.FilePath}");

            var setUnlockParameters = GetFixateParameters(dbFile);
            var gfixPath = GetGFixPath();

            RunProcess(gfixPath, setUnlockParameters, timeoutMs);
        }
        catch (Exception ex)
        {
            logger.LogException(ex, $"File fixate failed {dbFile.RestoredFilePath}");
            throw;
        }
    }
    #endregion

    #region Private methods
    private string GetBackupParameters(DatabaseFile dbFile, string targetFileName, int backupGdbNum)
    {
        var user = archiveConfig.FirebirdConfig.User;
        var pass = archiveConfig.FirebirdConfig.Password;

        var parameterBuilder = new StringBuilder();
        // The real password goes on the command line; only the logged copy is masked by
        // HidePassword. The result reads like: -U user -P pass -B 3 "source" "target".
        parameterBuilder.Append($"-U {user} -P {pass} ");
        parameterBuilder.Append($"-B {backupGdbNum} \"{dbFile.FilePath}\" \"{targetFileName}\"");

        logger.LogDebug($"Сформированы параметры бэкапа: {HidePassword(parameterBuilder.ToString(), pass)}");

        return parameterBuilder.ToString();
    }

    private string GetRestoreParameters(DatabaseFile dbFile)
    {
        var user = archiveConfig.FirebirdConfig.User;
        var pass = archiveConfig.FirebirdConfig.Password;

        var parameterBuilder = new StringBuilder();
        parameterBuilder.Append($"-U {user} -P {pass} ");
        parameterBuilder.Append($"-R \"{dbFile.RestoredFilePath}\" ");

        var backupFilesPath = dbFile.GetNames();
        // The backup files are passed to the tool in the order set by CompareBackupFilePath.
        backupFilesPath.Sort(CompareBackupFilePath);

        foreach (var backupFiePath in backupFilesPath)
        {
            parameterBuilder.Append($"\"{backupFiePath}\" ");
        }

        logger.LogDebug($"Сформированы параметры восстановления: {HidePassword(parameterBuilder.ToString(), pass)}");

        return parameterBuilder.ToString();
    }

    private string GetUnlockParameters(DatabaseFile dbFile)
    {
        var user = archiveConfig.FirebirdConfig.User;
        var pass = archiveConfig.FirebirdConfig.Password;

        var parameterBuilder = new StringBuilder();
        parameterBuilder.Append($"-U {user} -P {pass} ");
        parameterBuilder.Append($"-N \"{dbFile.FilePath}\" ");

        logger.LogDebug($"Сформированы параметры разблокировки: {HidePassword(parameterBuilder.ToString(), pass)}");

        return parameterBuilder.ToString();
    }

    private string GetFixateParameters(DatabaseFile dbFile)
    {
        var parameterBuilder = new StringBuilder();
        // Fixate arguments carry no credentials, so they are logged without masking.
        parameterBuilder.Append($"-F \"{dbFile.FilePath}\" ");

        logger.LogDebug($"Сформированы параметры разблокировки: {parameterBuilder}");

        return parameterBuilder.ToString();
    }

    /// <summary>
    /// Replaces each exact "-P &lt;password&gt; " with "-P *** ". A null or empty password returns
    /// the text unchanged.
    /// </summary>
    private static string HidePassword(string parameters, string password)
    {
        return string.IsNullOrEmpty(password)
            ? parameters
            : parameters.Replace($"-P {password} ", "-P *** ");
    }

    /// <summary>
    /// Shorter paths sort first, and equal lengths are compared ignoring case. So "db.2" comes
    /// before "db.10", which a plain string compare would reverse.
    /// </summary>
    private int CompareBackupFilePath(string a, string b)
    {
        if (a.Length > b.Length)
        {
            return 1;
        }

        if (a.Length < b.Length)
        {
            return -1;
        }

        return string.Compare(a, b, true);
    }

    private int GetAvailableBackupFileNum(DatabaseFile dbFile)
    {
        return dbFile.GetMinCount() - 1;
    }

    /// <summary>
    /// A negative timeout is rejected before anything starts; 0 means wait without limit. A
    /// non-zero exit throws a BackupException carrying the tool's standard output and error text.
    /// </summary>
    private void RunProcess(string processPath, string fileProcessParameters, int timeoutMs = 0)
    {
        if (timeoutMs < 0)
        {
            throw new ArgumentException("timeout не может быть отрицательным");
        }

        using (var backupProcess = new Process())
        {
            backupProcess.StartInfo = new ProcessStartInfo(processPath, fileProcessParameters)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            backupProcess.Start();

            // Both reads start right after Start and before the wait.
            var outputTask = backupProcess.StandardOutput.ReadToEndAsync();
            var errorTask = backupProcess.StandardError.ReadToEndAsync();

            WaitForProcessToFinish(backupProcess, timeoutMs);

            // The exit code is read only after the wait returns; on a timeout the process is
            // killed and the exception is thrown.
            if (backupProcess.ExitCode != 0)
            {
                // Output is drained while the tool runs, so a full pipe cannot block it.
                throw new BackupException($"Process exited with error. ExitCode:{backupProcess.ExitCode}", outputTask.Result, errorTask.Result);
            }
        }
    }

    private void WaitForProcessToFinish(Process backupProcess, int timeoutMs)
    {
        if (timeoutMs == 0)
        {
            backupProcess.WaitForExit();
        }
        else
        {
            // On timeout the process is killed and awaited. An InvalidOperationException from
            // Kill, raised when the process has already exited, is ignored. A TimeoutException is
            // thrown in both cases.
            var finished = backupProcess.WaitForExit(timeoutMs);
            if (!finished)
            {
                try
                {
                    backupProcess.Kill();
                    backupProcess.WaitForExit();
                }
                catch (InvalidOperationException)
                {
                }

                throw new TimeoutException($"Не удалось выполнить процесс за указанное время {timeoutMs} мс.");
            }
        }
    }

    private string GetGFixPath()
    {
        if (string.IsNullOrEmpty(_gFixPath))
        {
            // The install directory is passed to ArchiveDrivesService. A null or empty result is
            // not cached, so the next call asks again.
            _gFixPath = _fileManagerConfigurator.GetIbManagerProcessPath("C:\\Program Files\\Firebird\\Firebird_2_5\\");
        }

        return _gFixPath;
    }
    #endregion
}
