/*
 * Manages Firebird database files for the archive. It finds a database's path on an archive drive,
 * checks a file by opening a connection and running a one-row query, decides from the file's
 * existence flags whether a restore is possible, and deletes stray sidecar files next to a
 * database. IsBackupNeeded and IsRestoredFileComplete run the same check against two different
 * paths. IsFileRestorable uses that check as its fallback. The archive service, config and logger
 * are set once in the constructor and shared with the derived classes, which implement backup,
 * restore, unlock and fixate.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

abstract class FirebirdBackupBase : IDbFileManager
{
    /// <summary>
    /// CheckFile compares FbException.ErrorCode with these values: the first turns a failed check
    /// into a pass, the second turns it into a BackupException.
    /// </summary>
    private const int NetworkErrorCode = 335544721;
    private const int IoErrorCode = 335544344;

    /// <summary>
    /// Set once by the constructor and read by the derived classes when they build tool arguments
    /// and connection strings.
    /// </summary>
    protected readonly IArchiveService archiveProvider;
    protected readonly ArchiveConfig archiveConfig;

    protected readonly IMcLogger logger;

    public abstract void BackupFile(DatabaseFile dbFile, int timeoutMs = 0);

    public abstract void RestoreFile(DatabaseFile dbFile, int timeoutMs = 0);

    public abstract bool FinalizeFileRestore(DatabaseFile dbFile);

    public abstract void UnlockFile(DatabaseFile dbFile, int timeoutMs = 0);

    public abstract void FixateFile(DatabaseFile dbFile, int timeoutMs = 0);

    protected FirebirdBackupBase(IArchiveService archiveLogic, ArchiveConfig archiveConfig)
    {
        archiveProvider = archiveLogic;
        this.archiveConfig = archiveConfig;

        logger = LoggerFactory.GetLogger("DatabaseBackup");
    }

    public bool TryResolvePath(string databaseName, out string baseDirectory)
    {
        baseDirectory = string.Empty;

        // A new database archive drive is created for the current UTC time on every call, and its
        // id becomes part of the resolved path.
        var archivingGuid = archiveProvider.CreateArchiveDrive(DateTime.UtcNow, false, ArchiveTypes.Database);
        var logicDriveConfig = archiveProvider.GetDriveConfig(archivingGuid);

        // When the drive has no config, the out value stays string.Empty and the caller gets
        // false.
        if (logicDriveConfig == null)
        {
            return false;
        }

        baseDirectory = FirebirdTable.GetDatabaseFilePath(logicDriveConfig.ArchiveBaseDirectory, archivingGuid, databaseName);

        return true;
    }

    public bool IsBackupNeeded(DatabaseFile dbFile)
    {
        return CheckFile(dbFile.FilePath);
    }

    public bool IsRestoredFileComplete(DatabaseFile dbFile)
    {
        return CheckFile(dbFile.RestoredFilePath);
    }

    /// <summary>
    /// Returns true only when the connection opens and the query returns a first row whose value is
    /// "success"; every other outcome is handled in the catch blocks below.
    /// </summary>
    private bool CheckFile(string filePath)
    {
        try
        {
            logger.LogDebug($"Проверяем файл {filePath}");

            using (var fc = new FbConnection(GetFirebirdConnectionString(filePath)))
            using (var cmd = new FbCommand("select 'success' from RDB$DATABASE", fc))
            {
                fc.Open();
                using (var dr = cmd.ExecuteReader())
                {
                    if (!dr.Read())
                    {
                        return false;
                    }

                    if (dr[0].ToString() != "success")
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        catch (FbException ex)
        {
            logger.LogDebug($"Проверка файла провалилась из-за firebird: {ex.Message}");

            // This error code is reported as a passing check, so callers cannot tell it apart from
            // a successful query.
            if (ex.ErrorCode == NetworkErrorCode)
            {
                return true;
            }

            // A message that mentions ".delta", or the I/O error code, stops the check with a
            // BackupException that carries the server message; other Firebird errors fall through
            // and return false.
            if (ex.Message.Contains(".delta") || ex.ErrorCode == IoErrorCode)
            {
                throw new BackupException(
                    "File check failed due to firebird server",
                    ex,
                    string.Empty,
                    ex.Message);
            }
        }
        catch (Exception ex)
        {
            // Any non-Firebird failure, such as a bad path or config value, is logged and reported
            // as false.
            logger.LogDebug($"Проверка файла провалилась из-за ошибки: {ex.Message}");
        }

        return false;
    }

    public bool HasValidBackup(DatabaseFile dbFile)
    {
        return dbFile.OriginalExists && dbFile.DeltaExists;
    }

    public bool IsFileRestorable(DatabaseFile dbFile)
    {
        // The local names do not match the flags they read: needBackup is OriginalExists,
        // backupNeeded is CorruptedExists, and copyNeeded is LatestBackupExists.
        var needBackup = dbFile.OriginalExists;
        var backupNeeded = dbFile.CorruptedExists;
        var copyNeeded = dbFile.LatestBackupExists;

        var isAnyCondition = needBackup && backupNeeded && copyNeeded;
        if (!needBackup && !backupNeeded && !copyNeeded)
        {
            return false;
        }

        // When all three files exist and used bytes are below total bytes, the file counts as
        // restorable without a connection check; for example, 4096 used of 8192 total returns
        // true.
        if (isAnyCondition)
        {
            var backupLength = dbFile.GetUsedBytes();
            var restoreLength = dbFile.GetTotalBytes();

            if (backupLength < restoreLength)
            {
                return true;
            }
        }

        // The connection check runs on every path that reaches here, including when the original
        // file is missing.
        var isDatabaseAttachWorking = IsBackupNeeded(dbFile);

        if (needBackup && isDatabaseAttachWorking)
        {
            return false;
        }

        if (needBackup && !isDatabaseAttachWorking)
        {
            return true;
        }

        // With no original file, these two checks together return true exactly when
        // LatestBackupExists, whatever CorruptedExists is.
        if (backupNeeded && copyNeeded)
        {
            return true;
        }

        if (!backupNeeded && copyNeeded)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing unless both the directory and the database file exist. It attempts every
    /// deletion, then rethrows the first IOException. Exceptions of other types stop the loop at
    /// once.
    /// </summary>
    public void ResetFile(DatabaseFile dbFile)
    {
        var fileName = dbFile.FilePath;

        var databasePart = new FileInfo(fileName);

        if (databasePart.Directory == null || !databasePart.Directory.Exists)
        {
            return;
        }

        if (!databasePart.Exists)
        {
            return;
        }

        var modifiableFiles = databasePart.Directory.GetFiles().Select(x => x.FullName).ToList();

        var duplicateFilesToDelete = FindBackupFiles(fileName, modifiableFiles);

        if (duplicateFilesToDelete.Count == 0)
        {
            return;
        }

        var deleteLogger = LoggerFactory.GetLogger("DatabaseBackup_Delete");

        IOException ioException = null;

        foreach (var path in duplicateFilesToDelete)
        {
            try
            {
                deleteLogger.LogInfo($"Deleting backup file: {path}");
                File.Delete(path);
            }
            catch (IOException ex)
            {
                deleteLogger.LogException(ex, $"Failed to delete backup file: {path}");

                if (ioException == null)
                {
                    ioException = ex;
                }
            }
        }

        if (ioException != null)
        {
            throw ioException;
        }
    }

    /// <summary>
    /// Skips every path that starts with databasePath. It keeps paths containing "&lt;ext&gt;.BKP"
    /// and then those containing "&lt;ext&gt;.CRPT". For main.fdb, old.fdb.BKP1 is kept but
    /// main.fdb.BKP is skipped. Matching is case-sensitive.
    /// </summary>
    public static List<string> FindBackupFiles(string databasePath, List<string> modifiableFiles)
    {
        var duplicateFilesToDelete = new List<string>();

        var extension = Path.GetExtension(databasePath).Trim('.');

        var otherFiles = modifiableFiles.Where(x => !x.StartsWith(databasePath));

        var deltaFiles = otherFiles.Where(x => x.Contains($"{extension}.{"BKP"}"));
        var continueFiles = otherFiles.Where(x => x.Contains($"{extension}.{"CRPT"}"));

        duplicateFilesToDelete.AddRange(deltaFiles);
        duplicateFilesToDelete.AddRange(continueFiles);

        return duplicateFilesToDelete;
    }

    /// <summary>
    /// For embedded or local storage the given path is used as-is; otherwise only its file name is
    /// joined to DatabaseStoragePath on the server. When pooling is false, pooling is forced off
    /// and the configured pool sizes are ignored.
    /// </summary>
    private string GetFirebirdConnectionString(string dbFileName, bool pooling = true)
    {
        var fcsb = new FbConnectionStringBuilder
        {
            ServerType = FbServerType.Default,
            Port = archiveConfig.FirebirdConfig.Port,
            DataSource = archiveConfig.FirebirdConfig.Ip,
            UserID = archiveConfig.FirebirdConfig.User,
            Password = archiveConfig.FirebirdConfig.Password
        };

        if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
        {
            fcsb.Database = dbFileName;
        }
        else
        {
            fcsb.Database = Path.Combine(
                archiveConfig.FirebirdConfig.DatabaseStoragePath,
                Path.GetFileName(dbFileName));
        }

        fcsb.Charset = "UTF8";
        fcsb.ConnectionTimeout = archiveConfig.FirebirdConfig.ConnectionTimeoutSeconds;
        fcsb.ConnectionLifeTime = archiveConfig.FirebirdConfig.ConnectionLifeTimeSeconds;
        fcsb.Dialect = 3;

        if (pooling)
        {
            fcsb.Pooling = archiveConfig.FirebirdConfig.Pooling;
            fcsb.MinPoolSize = archiveConfig.FirebirdConfig.MinPoolSize;
            fcsb.MaxPoolSize = archiveConfig.FirebirdConfig.MaxPoolSize;
        }
        else
        {
            fcsb.Pooling = false;
        }

        // Задаем размер пакета в два раза больше по сравнению со стандартным
        fcsb.PacketSize = 16384; // 16 Kb

        return fcsb.ToString();
    }
}
