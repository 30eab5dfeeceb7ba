/*
 * Backs up, restores, unlocks and fixates Firebird database files by running an external archive
 * processor, and checks files by opening Firebird connections to them. FileHandlerBase holds the
 * archive service, configuration and logger. It resolves backup paths, decides through its Can
 * methods which operation applies, and deletes stale backup files. GbakFileHandler carries out the
 * operations by building command lines with the -B, -R, -N or -F switch and running the processor
 * under a timeout. A nonzero exit code surfaces as a FirebirdException and an expired timeout as a
 * TimeoutException.
 */
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Common;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Gardalor;

/// <summary>
/// Subclasses supply the five operations; the checks and path helpers here are shared, and every
/// connection they open is built from archiveConfig.FirebirdConfig.
/// </summary>
internal abstract class FileHandlerBase : IDatabaseBackupService
{
    protected readonly IArchiveService archiveStorage;
    protected readonly ArchiveConfig archiveConfig;
    protected readonly IMcLogger logger;
    public abstract void BackupFile(IDatabaseFile dbFile, int timeoutMs = 0);
    public abstract void RestoreFile(IDatabaseFile dbFile, int timeoutMs = 0);
    public abstract bool FinalizeFileRestore(IDatabaseFile dbFile);
    public abstract void UnlockFile(IDatabaseFile dbFile, int timeoutMs = 0);
    public abstract void FixateFile(IDatabaseFile dbFile, int timeoutMs = 0);
    protected FileHandlerBase(IArchiveService archiveService, ArchiveConfig config)
    {
        archiveStorage = archiveService;
        archiveConfig = config;
        logger = Logger.GetLogger("DatabaseBackup");
    }
    public string GetBackupPath(string ext)
    {
        // RegisterDrive is called on every call, with the current UTC time. The path is then built
        // from that drive's base directory, the drive guid and the extension, and an empty string
        // is returned when the drive has no configuration.
        var guid = archiveStorage.RegisterDrive(DateTime.UtcNow, false, ArchiveTypes.Database);
        ArchiveLogicDriveConfig driveSettings = archiveStorage.GetDriveConfig(guid);
        if (driveSettings == null) return string.Empty;
        return ArchiveQuery.GetBackupPath(driveSettings.ArchiveBaseDirectory,
                guid, ext);
    }
    /// <summary>
    /// Backup needs a readable source file and restore needs a readable destination file; both
    /// check the file by opening a Firebird connection to it.
    /// </summary>
    public bool CanBackup(IDatabaseFile dbFile)
    {
        return CanCheckFile(dbFile.SourceFile);
    }
    public bool CanRestore(IDatabaseFile dbFile)
    {
        return CanCheckFile(dbFile.DestinationFile);
    }
    private bool CanCheckFile(string filePath)
    {
        try
        {
            logger.LogDebug($"Проверяем файл {filePath}");
            using (var connection = new FbConnection(BuildConnectionString(filePath)))
            {
                // The check passes only when the query returns a row whose first column is the
                // literal success; an empty result or any other value gives false.
                using (var command = new FbCommand("select 'success' from RDB$DATABASE", connection))
                {
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                            return false;
                        if (reader[0].ToString() != "success")
                            return false;
                    }
                }
            }
            return true;
        }
        catch (FbException fbException)
        {
            logger.LogDebug($"Проверка файла провалилась из-за firebird: {fbException.Message}");
            // One specific Firebird error code counts as a passed check even though the query
            // failed.
            if (fbException.ErrorCode == 335544721)
                return true;
            // A message that mentions .delta, or a second specific error code, is rethrown as a
            // FirebirdException instead of giving false, so it reaches callers such as CanFixate
            // through CanBackup.
            if (fbException.Message.Contains(".delta")
                || fbException.ErrorCode == 335544344)
                throw new FirebirdException("File check failed due to firebird server", fbException,
                        string.Empty, fbException.Message);
        }
        catch (Exception e)
        {
            // Any other exception, including other Firebird errors, is only logged and falls
            // through to false.
            logger.LogDebug($"Проверка файла провалилась из-за ошибки: {e.Message}");
        }
        return false;
    }
    public bool CanUnlock(IDatabaseFile dbFile)
    {
        // Unlock applies only when both flags are true.
        return dbFile.NeedFullBackup && dbFile.IsNBackupFile;
    }
    public bool CanFixate(IDatabaseFile dbFile)
    {
        // Let F be NeedFullBackup, D be NBackupHasSomething and M be IsDuringMigration. If all
        // three are false, the result is false. If all three are true and GetFreeBytes is below
        // GetFileSize, the result is true. Otherwise, when F is true the result is the opposite of
        // CanBackup, and when F is false the result is M. For example, F false, D true and M false
        // reaches the last return and yields false.
        bool canCheckFile = dbFile.NeedFullBackup;
        bool canCheckDelta = dbFile.NBackupHasSomething;
        bool isMigration = dbFile.IsDuringMigration;
        bool needCheck = canCheckFile && canCheckDelta && isMigration;
        if (!canCheckFile && !canCheckDelta && !isMigration)
            return false;
        if (needCheck)
        {
            long destLength = dbFile.GetFreeBytes();
            long computedDeltaLength = dbFile.GetFileSize();
            if (destLength < computedDeltaLength)
                return true;
        }
        // CanBackup opens a connection to the source file whenever this line is reached, even when
        // F is false and its result goes unused, and it can throw a FirebirdException.
        bool srcCanCheck = CanBackup(dbFile);
        if (canCheckFile && srcCanCheck)
            return false;
        if (canCheckFile && !srcCanCheck)
            return true;
        // Taken together, these two checks return true for any migrating file, whatever D is.
        if (canCheckDelta && isMigration)
            return true;
        if (!canCheckDelta && isMigration)
            return true;
        return false;
    }
    public void CancelOperation(IDatabaseFile dbFile)
    {
        // Only the folder of the source file is searched; a missing folder or a missing source
        // file returns without deleting anything.
        string backupLocation = dbFile.SourceFile;
        var backupLocationFile = new FileInfo(backupLocation);
        if (backupLocationFile.Directory == null || !backupLocationFile.Directory.Exists)
            return;
        if (!backupLocationFile.Exists)
            return;
        var allFiles = backupLocationFile.Directory
                                       .GetFiles()
                                       .Select(x => x.FullName)
                                       .ToList();
        List<string> filesToDelete = SelectStaleBackupFiles(backupLocation, allFiles);
        if (filesToDelete.Count == 0)
            return;
        IMcLogger deleteLogger = Logger.GetLogger("DatabaseBackup_Delete");
        Exception thrownException = null;
        // Deletion continues past an IOException and the first such exception is rethrown at the
        // end. Other exception types are not caught and stop the loop at once.
        foreach (string file in filesToDelete)
        {
            try
            {
                deleteLogger.LogInfo($"Deleting backup file: {file}");
                File.Delete(file);
            }
            catch (IOException e)
            {
                deleteLogger.LogException(e, $"Failed to delete backup file: {file}");
                if (thrownException == null)
                    thrownException = e;
            }
        }
        if (thrownException != null)
            throw thrownException;
    }
    /// <summary>
    /// For backupLocation C:\db\main.fdb the extension is fdb, so C:\db\x.fdb.BKP and
    /// C:\db\y.fdb.CRPT are selected. C:\db\main.fdb.BKP is skipped because it starts with the
    /// source path itself. Contains is case-sensitive, so a lowercase .bkp does not match, and a
    /// path that contains both markers is added twice.
    /// </summary>
    public static List<string> SelectStaleBackupFiles(string backupLocation, List<string> allFiles)
    {
        var result = new List<string>();
        string backupExt = Path.GetExtension(backupLocation).Trim('.');
        var nonGeneralPaths = allFiles.Where(a => !a.StartsWith(backupLocation));
        var bkpPath =
            nonGeneralPaths.Where(a => a.Contains($"{backupExt}.BKP"));
        var crptPath =
            nonGeneralPaths.Where(a => a.Contains($"{backupExt}.CRPT"));
        result.AddRange(bkpPath);
        result.AddRange(crptPath);
        return result;
    }
    private string BuildConnectionString(string dbPath, bool pooling = true)
    {
        var cs = new FbConnectionStringBuilder
        {
            ServerType = FbServerType.Default,
            Port = archiveConfig.FirebirdConfig.Port,
            DataSource = archiveConfig.FirebirdConfig.Ip,
            UserID = archiveConfig.FirebirdConfig.User,
            Password = archiveConfig.FirebirdConfig.Password
        };
        // Embedded or local storage uses the given path directly. Otherwise only the file name is
        // kept and placed under DatabaseStoragePath, so D:\data\main.fdb with storage path E:\fb
        // becomes E:\fb\main.fdb.
        if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
        {
            cs.Database = dbPath;
        }
        else
        {
            cs.Database = Path.Combine(archiveConfig.FirebirdConfig.DatabaseStoragePath, Path.GetFileName(dbPath));
        }
        cs.Charset = "UTF8";
        cs.ConnectionTimeout = archiveConfig.FirebirdConfig.ConnectionTimeoutSeconds;
        cs.ConnectionLifeTime = archiveConfig.FirebirdConfig.ConnectionLifeTimeSeconds;
        cs.Dialect = 3;
        // Pool settings come from configuration only when pooling is requested; CanCheckFile uses
        // the default, true.
        if (pooling)
        {
            cs.Pooling = archiveConfig.FirebirdConfig.Pooling;
            cs.MinPoolSize = archiveConfig.FirebirdConfig.MinPoolSize;
            cs.MaxPoolSize = archiveConfig.FirebirdConfig.MaxPoolSize;
        }
        else
        {
            cs.Pooling = false;
        }
        cs.PacketSize = 16384;
        return cs.ToString();
    }
}
internal class GbakFileHandler : FileHandlerBase
{
    /// <summary>
    /// Cache for the archive processor path, filled on first use by GetArchiveProcessorFolder; an
    /// empty value means it has not been resolved yet.
    /// </summary>
    private string _archiveFolder = string.Empty;
    public GbakFileHandler(IArchiveService archiveService, ArchiveConfig archiveConfig)
        : base(archiveService, archiveConfig)
    {
    }
    public override void BackupFile(IDatabaseFile dbFile, int timeoutMs = 0)
    {
        // Files that do not need a full backup are skipped without logging.
        if (!dbFile.NeedFullBackup) return;
        try
        {
            string destinationFile = dbFile.GetPath();
            logger.LogDebug($"Делаем бэкап файла {dbFile.SourceFile} ==> {destinationFile}");
            string nBackupCommandParameters = ParamsForNBackupCommand(dbFile);
            string executablePath = GetArchiveProcessorFolder();
            RunProcess(executablePath, nBackupCommandParameters, timeoutMs);
        }
        catch (Exception exception)
        {
            logger.LogException(exception, $"Не удалось создать бэкап файла {dbFile.SourceFile}");
            // The error is logged and rethrown unchanged, so callers still receive the original
            // TimeoutException or FirebirdException from RunProcess.
            throw;
        }
    }
    public override void RestoreFile(IDatabaseFile dbFile, int timeoutMs = 0)
    {
        try
        {
            string backupFilePath = dbFile.GetChecksum();
            logger.LogDebug($"Восстанавливаем файл {dbFile.DestinationFile} <== {backupFilePath}");
            string restoreCommandParameters = ParamsForRestoreCommand(dbFile);
            string executablePath = GetArchiveProcessorFolder();
            RunProcess(executablePath, restoreCommandParameters, timeoutMs);
            // This two-second pause happens only after a zero exit code, because any failure in
            // RunProcess throws before it.
            Thread.Sleep(2000);
        }
        catch (Exception exception)
        {
            logger.LogException(exception, $"Не удалось восстановить файл {dbFile.DestinationFile}");
            throw;
        }
    }
    /// <summary>
    /// Every step passes 0, which RunProcess treats as no time limit. The steps run in order:
    /// request exclusive access, back up, roll back when migration is finished, restore, then check
    /// the destination. The results of the Try calls are ignored. If the restore fails, exclusive
    /// access is requested again before rethrowing; a failed destination check also requests it
    /// again. TryRollback runs after either outcome of the check, before the result is returned.
    /// </summary>
    public override bool FinalizeFileRestore(IDatabaseFile dbFile)
    {
        dbFile.TryAcquireExclusive(0);
        BackupFile(dbFile, 0);
        if (dbFile.IsMigrationFinished)
            dbFile.TryRollback(0);
        try
        {
            RestoreFile(dbFile, 0);
        }
        catch (Exception)
        {
            dbFile.TryAcquireExclusive(0);
            throw;
        }
        bool isRestored = CanRestore(dbFile);
        if (!isRestored)
            dbFile.TryAcquireExclusive(0);
        dbFile.TryRollback(0);
        return isRestored;
    }
    public override void UnlockFile(IDatabaseFile dbFile, int timeoutMs = 0)
    {
        try
        {
            logger.LogDebug($"Unlocking file {dbFile.SourceFile}");
            string unlockParameters = ParamsForUnlockCommand(dbFile);
            string executablePath = GetArchiveProcessorFolder();
            RunProcess(executablePath, unlockParameters, timeoutMs);
        }
        catch (Exception e)
        {
            logger.LogException(e, $"File unlock failed: {dbFile.DestinationFile}");
            throw;
        }
    }
    public override void FixateFile(IDatabaseFile dbFile, int timeoutMs = 0)
    {
        try
        {
            logger.LogDebug($"Fixating file {dbFile.SourceFile}");
            string fixateParameters = ParamsForFixateCommand(dbFile);
            string executablePath = GetArchiveProcessorFolder();
            RunProcess(executablePath, fixateParameters, timeoutMs);
        }
        catch (Exception e)
        {
            logger.LogException(e, $"File fixate failed {dbFile.DestinationFile}");
            throw;
        }
    }
    private string ParamsForNBackupCommand(IDatabaseFile dbFile)
    {
        // GetNBackupLevel subtracts one and this line adds it back, so the level equals
        // GetPageCount: a page count of 3 gives -B 3.
        int level = GetNBackupLevel(dbFile) + 1;
        string destinationPath = dbFile.GetPath();
        var builder = new StringBuilder();
        builder.Append(
                $"-B {level} \"{dbFile.SourceFile}\" \"{destinationPath}\"");
        logger.LogDebug($"Сформированы параметры бэкапа: {builder}");
        // Credentials are prepended only after the debug log line, so the logged parameters
        // contain neither the user nor the password; the restore and unlock builders follow the
        // same order.
        builder.Insert(0, CredentialArgs());
        return builder.ToString();
    }
    private string ParamsForRestoreCommand(IDatabaseFile dbFile)
    {
        var builder = new StringBuilder();
        // The result is -R, then the quoted destination, then each pending file in sorted order,
        // each followed by a space.
        builder.Append($"-R \"{dbFile.DestinationFile}\" ");
        var backupFiles = dbFile.GetPendingFiles();
        // Sorting by length first puts numbered files in numeric order: a.bk1, a.bk10, a.bk2
        // become a.bk1, a.bk2, a.bk10. The list returned by GetPendingFiles is sorted in place.
        backupFiles.Sort(CompareFileNamesByLenght);
        foreach (string backupFile in backupFiles)
        {
            builder.Append($"\"{backupFile}\" ");
        }
        logger.LogDebug($"Сформированы параметры восстановления: {builder}");
        builder.Insert(0, CredentialArgs());
        return builder.ToString();
    }
    private string ParamsForUnlockCommand(IDatabaseFile dbFile)
    {
        var builder = new StringBuilder();
        builder.Append($"-N \"{dbFile.SourceFile}\" ");
        logger.LogDebug($"Сформированы параметры разблокировки: {builder}");
        builder.Insert(0, CredentialArgs());
        return builder.ToString();
    }
    private string CredentialArgs()
    {
        // The trailing space keeps the credential switches separate from the operation switch that
        // follows.
        return $"-U \"{archiveConfig.FirebirdConfig.User}\" -P \"{archiveConfig.FirebirdConfig.Password}\" ";
    }
    private string ParamsForFixateCommand(IDatabaseFile dbFile)
    {
        var builder = new StringBuilder();
        builder.Append($"-F \"{dbFile.SourceFile}\" ");
        logger.LogDebug($"Сформированы параметры разблокировки: {builder}");
        return builder.ToString();
    }
    /// <summary>
    /// Shorter names sort first, and names of equal length fall back to a case-insensitive
    /// comparison, so A.BK1 and a.bk1 compare as equal.
    /// </summary>
    private int CompareFileNamesByLenght(string a, string b)
    {
        if (a.Length > b.Length)
            return 1;
        if (a.Length < b.Length)
            return -1;
        return string.Compare(a, b, true);
    }
    private int GetNBackupLevel(IDatabaseFile dbFile)
    {
        return dbFile.GetPageCount() - 1;
    }
    private void RunProcess(string filePath, string processArgs, int timeout)
    {
        // Only negative values are rejected; zero is passed on and means no limit in
        // WaitForProcessExit.
        if (timeout < 0)
            throw new ArgumentException($"timeout не может быть отрицательным");

        // Output is redirected and no shell or window is used, so the processor runs hidden and
        // its output can be captured.
        var processStartInfo = new ProcessStartInfo(filePath, processArgs);
        processStartInfo.RedirectStandardOutput = true;
        processStartInfo.RedirectStandardError = true;
        processStartInfo.UseShellExecute = false;
        processStartInfo.CreateNoWindow = true;
        using (var process = new Process())
        {
            process.StartInfo = processStartInfo;
            process.Start();
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            WaitForProcessExit(process, timeout);
            // A nonzero exit throws with both captured streams. Both streams are drained while the
            // process runs, so a full redirected pipe does not block the child.
            if (process.ExitCode != 0)
            {
                // Reading Result blocks until each redirected stream has been read to its end.
                throw new FirebirdException($"Process exited with error. ExitCode:{process.ExitCode}",
                        outputTask.Result, errorTask.Result);
            }
        }
    }
    private void WaitForProcessExit(Process process, int timeout)
    {
        // A timeout of zero waits with no limit.
        if (timeout == 0)
        {
            process.WaitForExit();
            return;
        }
        if (!process.WaitForExit(timeout))
        {
            // If Kill fails, the error is only logged, and the TimeoutException is thrown either
            // way.
            try
            {
                process.Kill();
            }
            catch (Exception e)
            {
                logger.LogDebug($"Не удалось завершить процесс: {e.Message}");
            }
            throw new TimeoutException($"Не удалось выполнить процесс за указанное время {timeout} мс.");
        }
    }
    private string GetArchiveProcessorFolder()
    {
        if (string.IsNullOrEmpty(_archiveFolder))
        {
            _archiveFolder = Utility.GetArchiveProcessorFolder();
        }
        return _archiveFolder;
    }
}
