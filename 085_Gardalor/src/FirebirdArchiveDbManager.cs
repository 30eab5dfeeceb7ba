/*
 * Stores buffered archive events in per-drive Firebird databases and runs archive queries against
 * them: unified and special event logs, tracker rectangles, frame links and video fragments. Most
 * operations follow the same steps. They resolve a database path from drive settings, open a fresh
 * connection through a retrying open helper, confirm the event table exists and apply the
 * plate-direction migration before reading or writing. Connection strings point either at a local
 * file (embedded or local storage) or at a server-side storage directory. Caches of resolved
 * paths, known tables and confirmed databases are kept per database id, and DeleteTable clears
 * them before dropping a database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

using FirebirdSql.Data.FirebirdClient;


public partial class FirebirdArchiveDbManager : DbSaverBase
{
    #region Fields

    /// <summary>
    /// Upper bound on rows per transaction in TrySaveTable. The inner loop tests with &lt;= after
    /// incrementing, so one transaction holds at most 1001 rows.
    /// </summary>
    private const int _maxSimultaneousSaveDbProcessing = 1000;
    /// <summary>
    /// Tick count of the last successful connection open. It is static, so every instance and every
    /// database share it.
    /// </summary>
    private static int firebirdServerRestartedTime;
    /// <summary>
    /// Tick count that starts a failure streak; zero means no failure is pending. It is static and
    /// shared like the success tick.
    /// </summary>
    private static int lastFirebirdAttemptToStartTime = 0;
    /// <summary>
    /// Guards createdTablesGuidsInCurrentRunTime and checkedDbPathes. It is held only around list
    /// and dictionary access, never during database calls.
    /// </summary>
    private readonly object generalSyncObject = new object();
    private readonly ArchiveConfig archiveConfig;
    /// <summary>
    /// Resolved database path per logic drive id. TrySaveTable fills it on the first save to that
    /// drive, and DeleteTable clears it.
    /// </summary>
    private readonly Dictionary<Guid, string> dbPaths = new Dictionary<Guid, string>();
    /// <summary>
    /// Per database id, the names of tables and procedures confirmed to exist during this run.
    /// EnsureTableExists and EnsureNamedTableExists therefore query the server once per name.
    /// </summary>
    private readonly Dictionary<Guid, List<string>> createdTablesGuidsInCurrentRunTime = new Dictionary<Guid, List<string>>();
    private readonly PlateDirectionMigration plateDirectionMigration = new PlateDirectionMigration();
    /// <summary>
    /// Per logic drive id, the table names TrySaveTable has already created or confirmed and
    /// extended with missing columns.
    /// </summary>
    private readonly Dictionary<Guid, List<string>> loadedTablesDataReferences = new Dictionary<Guid, List<string>>();
    /// <summary>
    /// Database paths confirmed to exist. Only positive results are stored, so a missing database
    /// is checked again on every call.
    /// </summary>
    private readonly List<string> checkedDbPathes = new List<string>();
    private readonly FaceSearchQuery faceSearchQuery;
    private readonly ArchiveDrivesService storage;
    /// <summary>
    /// Extension given to the constructor. It appears in the base class name and in every database
    /// file path built here.
    /// </summary>
    private readonly string logicKey;

    #endregion


    #region Constructor

    /// <summary>
    /// The extension goes into the base name "Firebird (...)" and into
    /// FirebirdTable.GetDatabaseFilePath. Managers with different extensions therefore work on
    /// different files.
    /// </summary>
    public FirebirdArchiveDbManager(IArchiveService archiveService, ArchiveConfig config, string extension,
        ArchiveDrivesService drivesService) : base(archiveService, $"Firebird ({extension})")
    {
        // The face query receives LogSearchError as its error callback.
        faceSearchQuery = new FaceSearchQuery(LogSearchError);
        archiveConfig = config;
        logicKey = extension;
        storage = drivesService;
    }

    #endregion

    /// <summary>
    /// Read-only view of the extension passed to the constructor.
    /// </summary>
    public string Extension
    {
        get { return logicKey; }
    }

    /// <summary>
    /// Called after each failed open. The first failure of a streak stamps the attempt time. Later
    /// failures re-stamp it only once a minute has passed since that stamp and three minutes since
    /// the last successful open.
    /// </summary>
    private static void firebirdServerWasNotRestartedTime()
    {
        // Zero is the value a successful open writes, so this branch marks the first failure after
        // a success.
        if (lastFirebirdAttemptToStartTime == 0)
        {
            lastFirebirdAttemptToStartTime = Environment.TickCount;
        }

        if (TimeoutChecks.IsTimedOut(lastFirebirdAttemptToStartTime, 1 * 60 * 1000) &&
            TimeoutChecks.IsTimedOut(firebirdServerRestartedTime, 3 * 60 * 1000))
        {
            lastFirebirdAttemptToStartTime = Environment.TickCount; //сказали ждать перезапуска сервера в течении 3 минут после первой неудачной попытки открытия бд
        }
    }

    #region Implementation of DbSaverBase

    /// <summary>
    /// Opens a connection and retries only on IOException, up to maxAttemptCount tries with a sleep
    /// between them. The defaults give 10 tries and about 300 ms of sleeping. Any other exception
    /// updates the failure timing and is rethrown at once. When every try fails, the first
    /// IOException is logged and a generic exception is thrown.
    /// </summary>
    private static FbConnection createFbConnection(string connectionBuilderString, int maxAttemptCount = 10,
        int fileAccessAttemptSleepTimeMilliseconds = 30)
    {
        int i = 0;
        bool myFileIsBlockedByAntivirus = false;
        IOException exceptionOfTypeIOException = null;
        do
        {
            FbConnection fbConnection = null;
            try
            {
                fbConnection = new FbConnection(connectionBuilderString);
                fbConnection.Open();

                // A successful open records the success time and ends the failure streak used by
                // firebirdServerWasNotRestartedTime.
                firebirdServerRestartedTime = Environment.TickCount;
                lastFirebirdAttemptToStartTime = 0;

                myFileIsBlockedByAntivirus = true;

                return fbConnection;
            }
            catch (IOException ex)
            {
                // A connection that failed to open is disposed here, so a retry does not leave it
                // behind.
                fbConnection?.Dispose();
                LoggerFactory.WriteOnlyDebugInfo(ex, "OPEN DATABASE FILE EXCEPTION");
                // Only the first IOException is kept for the final log message; later ones go only
                // to debug output.
                if (i == 0)
                {
                    exceptionOfTypeIOException = ex;
                }

                firebirdServerWasNotRestartedTime();
            }
            catch (Exception)
            {
                // Non-IO failures are not retried; after the timing update the original exception
                // reaches the caller unchanged.
                firebirdServerWasNotRestartedTime();

                throw;
            }

            ++i;
            ThreadUtils.SleepSmart(fileAccessAttemptSleepTimeMilliseconds);
        } while (i < maxAttemptCount);

        if (!myFileIsBlockedByAntivirus)
        {
            if (exceptionOfTypeIOException != null)
            {
                LoggerFactory.WriteOnlyDebugInfo(exceptionOfTypeIOException,
                    "Файл Бд заблокирован, возможно, антивирусом. Не удалось получить доступ к файлу.");
            }
        }
        else
        {
            if (exceptionOfTypeIOException != null)
            {
                LoggerFactory.WriteDebugMessage(exceptionOfTypeIOException.Message +
                                                $"Файл Бд был ранее заблокирован, возможно, антивирусом. Удалось получить доступ к файлу после попытки номер {i}");
            }
        }

        // Reached only after every attempt threw IOException. The caller sees this generic
        // exception instead of the IOException.
        throw new Exception("OPEN DATABASE FILE UNKNOWN ERROR");
    }

    /// <summary>
    /// Builds the connection string from FirebirdConfig. Embedded or local-storage mode uses dbPath
    /// as is. Server mode keeps only the file name and joins it to DatabaseStoragePath, so a dbPath
    /// ending in x.fdb with storage path C:\db opens C:\db\x.fdb on the server.
    /// </summary>
    private string getConnectionString(string dbPath, bool poolingEnabled = true)
    {
        FbConnectionStringBuilder fbConnectionStringBuilder = new FbConnectionStringBuilder();
        fbConnectionStringBuilder.ServerType = FbServerType.Default;
        fbConnectionStringBuilder.Port = archiveConfig.FirebirdConfig.Port;
        fbConnectionStringBuilder.DataSource = archiveConfig.FirebirdConfig.Ip;
        fbConnectionStringBuilder.UserID = archiveConfig.FirebirdConfig.User;
        fbConnectionStringBuilder.Password = archiveConfig.FirebirdConfig.Password;

        if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
        {
            fbConnectionStringBuilder.Database = dbPath;
        }
        else
        {
            fbConnectionStringBuilder.Database = Path.Combine(archiveConfig.FirebirdConfig.DatabaseStoragePath,
                Path.GetFileName(dbPath));
        }

        fbConnectionStringBuilder.Charset = "UTF8";
        fbConnectionStringBuilder.ConnectionTimeout = archiveConfig.FirebirdConfig.ConnectionTimeoutSeconds;
        fbConnectionStringBuilder.ConnectionLifeTime = archiveConfig.FirebirdConfig.ConnectionLifeTimeSeconds;
        fbConnectionStringBuilder.Dialect = 3;
        // When poolingEnabled is false, pooling is forced off whatever the config says.
        // DeleteDatabase relies on this so its drop connection is not kept in a pool.
        if (poolingEnabled)
        {
            fbConnectionStringBuilder.Pooling = archiveConfig.FirebirdConfig.Pooling;
            fbConnectionStringBuilder.MinPoolSize = archiveConfig.FirebirdConfig.MinPoolSize;
            fbConnectionStringBuilder.MaxPoolSize = archiveConfig.FirebirdConfig.MaxPoolSize;
        }
        else
        {
            fbConnectionStringBuilder.Pooling = false;
        }

        // Network packet size is fixed at 16384 bytes and does not come from config.
        fbConnectionStringBuilder.PacketSize = 16384;

        return fbConnectionStringBuilder.ToString();
    }
		
    /// <summary>
    /// Overload used by every method here: a pooled connection string, 10 attempts and 30 ms
    /// between attempts.
    /// </summary>
    public FbConnection createFbConnection(string dbPath)
    {
        return createFbConnection(getConnectionString(dbPath, true), 10, 30);
    }

    /// <summary>
    /// Clears the tick that ThrowIfFirebirdServerIsDown sets when a Firebird error looks like
    /// corruption.
    /// </summary>
    public void ResetCorruptionTick()
    {
        LastActivityTick = 0;
    }

    /// <summary>
    /// Returns whether the table of dbTableLogicObject exists, without creating it. A positive
    /// answer is cached per dbId, so later calls skip the query. A negative answer is never cached,
    /// so the query runs again next time.
    /// </summary>
    protected bool EnsureTableExists(FbCommand cmd, Guid dbId, FirebirdTable dbTableLogicObject)
    {
        bool containsTableGuidInData = false;
        // The per-id list is created under the lock, so the Add after the unlocked existence query
        // always finds a list.
        lock (generalSyncObject)
        {
            if (!createdTablesGuidsInCurrentRunTime.ContainsKey(dbId))
            {
                createdTablesGuidsInCurrentRunTime.Add(dbId, new List<string>());
            }

            if (createdTablesGuidsInCurrentRunTime[dbId].Contains(dbTableLogicObject.GetTableName()))
            {
                containsTableGuidInData = true;
            }
        }

        // The server query runs outside the lock. Two threads may both query and both add the
        // name, and the resulting duplicate still satisfies Contains.
        if (!containsTableGuidInData && dbTableLogicObject.TableExists(cmd))
        {
            lock (generalSyncObject)
            {
                createdTablesGuidsInCurrentRunTime[dbId].Add(dbTableLogicObject.GetTableName());
            }

            containsTableGuidInData = true;
        }

        return containsTableGuidInData;
    }

    /// <summary>
    /// Same caching as EnsureTableExists, but it checks for a procedure named tableName. Procedure
    /// and table names share one cached list per dbId.
    /// </summary>
    protected bool EnsureNamedTableExists(FbCommand cmd, Guid dbId, FirebirdTable dbTableLogicObject,
        string tableName)
    {
        bool containsTableGuidInData = false;
        lock (generalSyncObject)
        {
            if (!createdTablesGuidsInCurrentRunTime.ContainsKey(dbId))
            {
                createdTablesGuidsInCurrentRunTime.Add(dbId, new List<string>());
            }

            if (createdTablesGuidsInCurrentRunTime[dbId].Contains(tableName))
            {
                containsTableGuidInData = true;
            }
        }

        if (!containsTableGuidInData && dbTableLogicObject.ProcedureExists(cmd, tableName))
        {
            lock (generalSyncObject)
            {
                createdTablesGuidsInCurrentRunTime[dbId].Add(tableName);
            }

            containsTableGuidInData = true;
        }

        return containsTableGuidInData;
    }


    /// <summary>
    /// Confirms a database exists and caches only positive results in checkedDbPathes. Local or
    /// embedded mode checks the file system. Server mode tries to open a connection, because the
    /// file lives on the server.
    /// </summary>
    private bool DatabaseFileIsExist(string dbPath)
    {
        if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
        {
            bool fileExist = false;
            lock (generalSyncObject)
            {
                if (checkedDbPathes.Contains(dbPath))
                {
                    fileExist = true;
                }
            }

            if (!fileExist)
            {
                // A false result is not cached, so a file created later is found on the next call.
                if (File.Exists(dbPath))
                {
                    fileExist = true;

                    lock (generalSyncObject)
                    {
                        if (!checkedDbPathes.Contains(dbPath))
                        {
                            checkedDbPathes.Add(dbPath);
                        }
                    }
                }
            }

            return fileExist;
        }
        else
        {
            bool fileExist = false;
            lock (generalSyncObject)
            {
                if (checkedDbPathes.Contains(dbPath))
                {
                    fileExist = true;
                }
            }

            if (!fileExist)
            {
                var connectionSucceed = false;
                try
                {
                    // Opening and disposing a connection is the existence test. Any failure counts
                    // as absent, including the generic exception thrown after retries run out.
                    using (createFbConnection(dbPath))
                    {
                    }

                    // After a successful test connection the thread waits RetryDelayMilliseconds,
                    // if that value is positive.
                    if (RetryDelayMilliseconds > 0)
                    {
                        Thread.Sleep(RetryDelayMilliseconds);
                    }

                    connectionSucceed = true;
                }
                catch (Exception)
                {
                }

                if (connectionSucceed == true)
                {
                    fileExist = true;

                    lock (generalSyncObject)
                    {
                        if (!checkedDbPathes.Contains(dbPath))
                        {
                            checkedDbPathes.Add(dbPath);
                        }
                    }
                }
            }

            return fileExist;
        }
    }

    /// <summary>
    /// Creates the database and then confirms it with DatabaseExists, so true means the database is
    /// visible afterwards. Any exception is logged and returned as false.
    /// </summary>
    public bool CreateDatabase(string dbPath)
    {
        try
        {
            if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
            {
                // In local modes a missing parent directory is created through
                // ArchiveDrivesService. In server mode the directory belongs to the server.
                if (Directory.Exists(Path.GetDirectoryName(dbPath)) == false)
                {
                    storage.CreateDirectory(Path.GetDirectoryName(dbPath));
                }
            }

            // FirebirdClient arguments: page size 16384, forced writes on, overwrite off. An
            // existing database at this path makes the call throw, and the method returns false.
            FbConnection.CreateDatabase(getConnectionString(dbPath), 16384, true, false);

            return DatabaseExists(dbPath);
        }
        catch (Exception exceptionCreateDbFile)
        {
            LoggerFactory.WriteOnlyDebugInfo(exceptionCreateDbFile, "Не удалось создать БД : " + dbPath);
            return false;
        }
    }

    /// <summary>
    /// Local modes check the file. Server mode opens and closes a connection, and any failure is
    /// logged and reported as false.
    /// </summary>
    public bool DatabaseExists(string dbPath)
    {
        if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
        {
            return File.Exists(dbPath);
        }
        else
        {
            try
            {
                using (FbConnection conn = createFbConnection(dbPath))
                {
                }

                if (RetryDelayMilliseconds > 0)
                {
                    Thread.Sleep(RetryDelayMilliseconds);
                }

                return true;
            }
            catch (Exception exceptionCreateDbFile)
            {
                LoggerFactory.WriteOnlyDebugInfo(exceptionCreateDbFile, "arofgofgo");
            }

            return false;
        }
    }

    /// <summary>
    /// Same checks as DatabaseExists, but one try covers both branches, so a failing File.Exists in
    /// local mode also yields false.
    /// </summary>
    public bool CanConnectToDatabase(string dbPath)
    {
        try
        {
            if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
            {
                return File.Exists(dbPath);
            }

            using (FbConnection conn = createFbConnection(dbPath))
            {
            }

            if (RetryDelayMilliseconds > 0)
            {
                Thread.Sleep(RetryDelayMilliseconds);
            }

            return true;
        }
        catch (Exception exceptionCreateDbFile)
        {
            LoggerFactory.WriteOnlyDebugInfo(exceptionCreateDbFile, "aroupup");
        }

        return false;
    }

    /// <summary>
    /// Clears the connection pools first so pooled connections do not keep the database open, then
    /// drops it. In server mode the result is whether the drop succeeded. In local modes a failed
    /// drop is only logged, the file is deleted directly, and the result is whether the file is
    /// gone. An exception from File.Delete reaches the caller.
    /// </summary>
    public bool DeleteDatabase(string dbPath)
    {
        try
        {
            if (archiveConfig.FirebirdConfig.Pooling)
            {
                FbConnection.ClearAllPools();
            }
        }
        catch (Exception exceptionCreateDbFile)
        {
            LoggerFactory.WriteOnlyDebugInfo(exceptionCreateDbFile, "adfkdlogpgf");
        }

        try
        {
            // Read as: server mode always drops; local modes drop only when the file is present.
            if (!archiveConfig.FirebirdConfig.IsEmbedded && !archiveConfig.FirebirdConfig.IsLocalDatabaseStorage ||
                (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage) &&
                File.Exists(dbPath))
            {
                // Pooling is off for this connection string, so the drop's own connection is not
                // parked in a pool.
                FbConnection.DropDatabase(getConnectionString(dbPath, false));
            }
        }
        catch (Exception exceptionCreateDbFile)
        {
            LoggerFactory.WriteOnlyDebugInfo(exceptionCreateDbFile, "ardr");
            if (!archiveConfig.FirebirdConfig.IsEmbedded && !archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
            {
                return false;
            }
        }


        if (!archiveConfig.FirebirdConfig.IsEmbedded && !archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
        {
            return true;
        }

        if (File.Exists(dbPath))
        {
            File.Delete(dbPath);
        }

        return !File.Exists(dbPath);
    }

    /// <summary>
    /// Writes the queued frames of one buffered table. The first dequeued item decides the target;
    /// if it is not a FirebirdTable, nothing is written and false is returned. Otherwise the
    /// drive's path is resolved once and cached, and the table is created or extended once per run.
    /// Then the plate migration is applied and the queue is written in transactions. Exceptions are
    /// logged and give false.
    /// </summary>
    protected override bool TrySaveTable(Guid dbId, string dbTableName)
    {
        RecordBuffer dbTableLogicObject = null;
        // A missing buffer, or a null entry for this table name, counts as a failure.
        if (!TableBuffers.ContainsKey(dbId) ||
            (!TableBuffers[dbId].TryGetValue(dbTableName, out dbTableLogicObject) ||
             dbTableLogicObject == null))
        {
            LoggerFactory.LogDebug("aruyuy " + dbId.ToString("N") + " " + dbTableName);
            return false;
        }

        string fullPath = string.Empty;

        try
        {
            // LastResetTime is stamped before the empty check, so an empty queue still counts as
            // serviced.
            dbTableLogicObject.LastResetTime = DateTime.UtcNow;

            if (dbTableLogicObject.Frames.Count < 1)
            {
                return true;
            }

            var baseEvent = dbTableLogicObject.Frames.Dequeue();

            if (baseEvent is FirebirdTable)
            {
                var fbDbLogicBaseEvent = baseEvent as FirebirdTable;

                // First save for this drive: the path is resolved from drive settings and the
                // database is created if absent. Then the path and an empty table list are cached.
                // Later saves skip this step until DeleteTable removes the entry.
                if (!dbPaths.ContainsKey(fbDbLogicBaseEvent.LogicDriveId))
                {
                    ArchiveLogicDriveConfig cell = Settings.GetDriveConfig(fbDbLogicBaseEvent.LogicDriveId);
                    if (cell == null)
                    {
                        LoggerFactory.LogDebug("arfgdksuw");
                        return false;
                    }

                    fullPath = FirebirdTable.GetDatabaseFilePath(cell.ArchiveBaseDirectory, fbDbLogicBaseEvent.LogicDriveId,
                        Extension);

                    // CreateDatabase runs only when DatabaseExists says no. If both fail, nothing
                    // is cached and the next save tries again.
                    if (!DatabaseExists(fullPath) && !CreateDatabase(fullPath))
                    {
                        LoggerFactory.LogDebug("arrttrtrfgdksuw");
                        return false;
                    }

                    dbPaths.Add(fbDbLogicBaseEvent.LogicDriveId, fullPath);
                    loadedTablesDataReferences.Add(fbDbLogicBaseEvent.LogicDriveId, new List<string>());
                }

                var firstMilli = Environment.TickCount;
                using (FbConnection conn = createFbConnection(dbPaths[fbDbLogicBaseEvent.LogicDriveId]))
                {
                    // Table creation and column additions happen once per drive and table name per
                    // run. The name is recorded only when a second existence check confirms the
                    // table.
                    if (!loadedTablesDataReferences[fbDbLogicBaseEvent.LogicDriveId].Contains(fbDbLogicBaseEvent.GetTableName()))
                    {
                        using (FbCommand cmd = new FbCommand("", conn))
                        {
                            if (!fbDbLogicBaseEvent.TableExists(cmd))
                            {
                                fbDbLogicBaseEvent.CreateTable(cmd);
                            }

                            if (fbDbLogicBaseEvent.TableExists(cmd))
                            {
                                loadedTablesDataReferences[fbDbLogicBaseEvent.LogicDriveId]
                                    .Add(fbDbLogicBaseEvent.GetTableName());
                            }
                            else
                            {
                                return false;
                            }

                            // Runs after the table is confirmed, so an existing table gains any
                            // columns it lacks before the first insert.
                            fbDbLogicBaseEvent.AddMissingColumns(cmd);
                        }
                    }

                    // Migration is checked on every save. A false result aborts before writing,
                    // and the first frame, already dequeued, is not put back.
                    if (!plateDirectionMigration.MigratePlatesTable(fbDbLogicBaseEvent, conn, dbId))
                    {
                        return false;
                    }

                    // ecn equals the queue length before the first dequeue. The outer loop
                    // therefore stops after that many inserts even if more frames arrive
                    // meanwhile.
                    int ecn = dbTableLogicObject.Frames.Count + 1;
                    int insertCnt = 0;

                    // Statistics are kept per table name and created on first use, with the
                    // current tick as the last report time.
                    if (!StatsByTable.ContainsKey(dbTableName))
                    {
                        StatsByTable.Add(dbTableName, new SaveStatistics { Name = dbTableName });
                        StatsByTable[dbTableName].LastReportTick = Environment.TickCount;
                    }

                    // Example with 2500 queued frames: the inner loop stops when
                    // totalEventNumInTrans reaches 1001, having already dequeued the next frame.
                    // The transactions hold 1001, 1001 and 498 rows, and insertCnt ends at 2500,
                    // which equals ecn.
                    do
                    {
                        int totalEventNumInTrans = 0;
                        using (FbTransaction tr = conn.BeginTransaction())
                        {
                            using (FbCommand cmd = new FbCommand("", conn, tr))
                            {
                                // InsertRow is called once per transaction, on its first event.
                                // WriteRow then runs for that event and for every following one on
                                // the same command.
                                fbDbLogicBaseEvent.InsertRow(cmd);

                                do
                                {
                                    fbDbLogicBaseEvent.WriteRow(cmd);
                                    totalEventNumInTrans++;
                                    insertCnt++;

                                    if (dbTableLogicObject.Frames.Count > 0)
                                    {
                                        var nextEvent = dbTableLogicObject.Frames.Dequeue();

                                        // A dequeued item that is not a FirebirdTable sets
                                        // fbDbLogicBaseEvent to null, which ends both loops; that
                                        // item is not written.
                                        fbDbLogicBaseEvent = nextEvent as FirebirdTable;
                                    }
                                    else
                                    {
                                        // Queue empty: the last written event stays in
                                        // fbDbLogicBaseEvent, insertCnt has reached ecn, and the
                                        // outer loop ends.
                                        break;
                                    }
                                } while (fbDbLogicBaseEvent != null && totalEventNumInTrans <= _maxSimultaneousSaveDbProcessing);
                            }

                            // Each batch commits on its own. An exception in a later batch leaves
                            // earlier batches committed, and frames already dequeued are not
                            // requeued.
                            tr.Commit();
                        }

                        StatsByTable[dbTableName].TransactionCount++;
                        StatsByTable[dbTableName].SaveCount += totalEventNumInTrans;
                    } while (fbDbLogicBaseEvent != null && insertCnt < ecn);
                }

                // SaveTime adds the ticks from just before opening the connection to after the
                // last commit.
                StatsByTable[dbTableName].SaveTime += Environment.TickCount - firstMilli;

                return true;
            }
        }
        catch (Exception ex)
        {
            // The checksum case goes to a dedicated logger. fullPath is set only when this call
            // resolved the path, so the message may carry an empty path.
            if (Exception_IsRecovered_DbFileHas_CheckSum_Error(ex))
            {
                LoggerFactory.GetLogger("UnrecoverableDbError").LogException(ex, $"База данных {fullPath} сломана, необходима починка с помощью gfix");
            }

            LoggerFactory.WriteOnlyDebugInfo(ex, $"FbDbManager -> SaveOneTableData, dbId={dbId}, dbTableName={dbTableName}");
        }

        return false;
    }


    /// <summary>
    /// Reads unified log events for one database. Option filters become comparisons on numbered
    /// columns: 0 time, 1 channel, 2 comment, 3 category, 4 initiator type, 5 initiator and 7 event
    /// type. The method returns the number of events; after a failure, the list keeps whatever was
    /// read.
    /// </summary>
    public override int FindUnifiedLogEvents(Guid dbId, FindUnifiedLogEventsOptions options,
        out List<CoreEvent> events)
    {
        events = new List<CoreEvent>();

        try
        {
            // This local copy of the limit caps how many rows the read loop decodes.
            int limit = options.Limit;

            var cell = Settings.GetDriveConfig(dbId);
            if (cell == null)
            {
                return 0;
            }

            string fullpath = FirebirdTable.GetDatabaseFilePath(cell.ArchiveBaseDirectory, dbId, Extension);

            // Server mode skips the existence check; a missing database then shows up as an open
            // failure in the outer catch.
            if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
            {
                if (!DatabaseFileIsExist(fullpath))
                {
                    return 0;
                }
            }

            using (FbConnection conn = createFbConnection(fullpath))
            {
                using (FbCommand cmd = new FbCommand("", conn))
                {
                    var options1 = new RawQueryOptions();

                    var fbDbLogicSpecialEvent = ArchiveTableCompiler.CompileUnifiedLogTable(
                        ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[typeof(UnifiedLogEvent).GUID]));

                    // A database without the unified log table yields zero events; the table is
                    // not created here.
                    if (!EnsureTableExists(cmd, dbId, fbDbLogicSpecialEvent))
                    {
                        return 0;
                    }

                    if (!plateDirectionMigration.MigratePlatesTable(fbDbLogicSpecialEvent, conn, dbId))
                    {
                        return 0;
                    }

                    // Under OR, having neither a type nor a category selected leaves nothing to
                    // match. Under any other comparison type, an empty selection in any filter
                    // leaves nothing to match. Both cases return zero without querying.
                    bool allCategoriesUnselected = options.SelectedCategories.Nothing && options.SelectedEventTypes.Nothing &&
                                                   options.TypeAndCategoryComparisonType ==
                                                   ComparisonType.OR;
                    bool someFiltersIsEmpty = (options.SelectedChannels.Nothing || options.SelectedCategories.Nothing ||
                                               options.SelectedEventTypes.Nothing ||
                                               options.SelectedInitiatorTypes.Nothing ||
                                               options.SelectedInitiators.Nothing) &&
                                              !(options.TypeAndCategoryComparisonType == ComparisonType.OR);
                    if (allCategoriesUnselected || someFiltersIsEmpty)
                    {
                        return 0;
                    }

                    // The start time and the earliest archive time are added as two separate lower
                    // bounds on column 0, so the later one applies.
                    if (options.StartTime != null)
                    {
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, options.StartTime.Value);
                    }

                    DateTime? guaranteedTimestamp =
                        GetEarliestArchiveTime(dbId, Settings, options.SelectedChannels.Items);
                    if (guaranteedTimestamp != null)
                    {
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, guaranteedTimestamp.Value);
                    }
                    else
                    {
                        // Fallback lower bound when no earliest archive time is known: the start
                        // of the year 2000, UTC.
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual,
                            new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                    }

                    if (options.FinishTime != null)
                    {
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.LessOrEqual, options.FinishTime.Value);
                    }

                    RawQueryOptionsHelper.AddComparison<Guid>(options1, 1, ArchiveDbDataComparisonTypes.EqualIn, options.SelectedChannels);

                    if (!string.IsNullOrEmpty(options.Comment))
                    {
                        options1.AddComparison(2, ArchiveDbDataComparisonTypes.Like, options.Comment);
                    }

                    RawQueryOptionsHelper.AddComparison<EventInitiatorTypes>(options1, 4, ArchiveDbDataComparisonTypes.EqualIn, options.SelectedInitiatorTypes);

                    RawQueryOptionsHelper.AddComparison<Guid>(options1, 5, ArchiveDbDataComparisonTypes.EqualIn, options.SelectedInitiators);

                    // Under OR, the category and event type conditions go into one
                    // ComparisonParameters group. Otherwise each is added separately.
                    if (options.TypeAndCategoryComparisonType == ComparisonType.OR)
                    {
                        var compPar = new ComparisonParameters();
                        compPar.AddToComparisonParameters<EventCategories>(3, ArchiveDbDataComparisonTypes.EqualIn,
                            options.SelectedCategories);
                        compPar.AddToComparisonParameters<Guid>(7, ArchiveDbDataComparisonTypes.EqualIn,
                            options.SelectedEventTypes);
                        RawQueryOptionsHelper.AddComparison(options1, compPar);

                    }
                    else
                    {
                        RawQueryOptionsHelper.AddComparison<EventCategories>(options1, 3, ArchiveDbDataComparisonTypes.EqualIn,
                            options.SelectedCategories);
                        RawQueryOptionsHelper.AddComparison<Guid>(options1, 7, ArchiveDbDataComparisonTypes.EqualIn,
                            options.SelectedEventTypes);
                    }

                    if (options.Limit > 0)
                    {
                        options1.Limit = options.Limit;
                    }

                    // Ordered by time in the direction given by IsSearchFromBegin, so a backward
                    // search reads the newest rows first, up to the limit.
                    options1.AddOrderBy(0, options.IsSearchFromBegin);

                    using (FbDataReader dr = fbDbLogicSpecialEvent.SelectRaw(cmd, options1))
                    {
                        while (limit > 0 && fbDbLogicSpecialEvent.ReadRecord(dr))
                        {
                            limit--;
                            var rowDuringSelect = ArchiveTableCompiler.ToArchiveData(fbDbLogicSpecialEvent);
                            var coreEvent = ArchiveDbConverter.DecompileToEvent(
                                EventCatalog.GetInstance().EventDescriptions[typeof(UnifiedLogEvent).GUID], rowDuringSelect, true);

                            events.Add(coreEvent);
                        }
                    }

                    if (!options.IsSearchFromBegin)
                    {
                        // Backward results are reversed so the caller gets them in time order.
                        // Rows read as 12:03, 12:02, 12:01 come back as 12:01, 12:02, 12:03.
                        events.Reverse();
                    }
                }
            }
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            // Corruption-like Firebird errors stamp LastActivityTick, then the error is logged and
            // the events read so far are returned. Thread interrupts and aborts skip this handler
            // and are not logged.
            ThrowIfFirebirdServerIsDown(ex);
            LoggerFactory.WriteOnlyDebugInfo(ex,
                $"FbDbManager -> FindUnifiedLogEvents, dbId={dbId}");
        }

        return events.Count;
    }


    /// <summary>
    /// Reads events of one selected type from its special log table. The caller's query options are
    /// cloned and shifted past the columns this method filters. Channel, time, comment and category
    /// conditions are then added.
    /// </summary>
    public override int FindSpecialEvents(Guid dbId, FindSpecialEventsOptions options,
        out List<CoreEvent> events)
    {
        events = new List<CoreEvent>();

        try
        {
            var options1 = options.QueryOptions;
            // Cloning keeps the index shift and the added comparisons from changing the caller's
            // QueryOptions.
            options1 = options1 == null ? new RawQueryOptions() : ConfigCopier.Clone<RawQueryOptions>(options1);

            int limit = options.Limit;

            var cell = Settings.GetDriveConfig(dbId);
            if (cell == null)
            {
                return 0;
            }

            string fullpath = FirebirdTable.GetDatabaseFilePath(cell.ArchiveBaseDirectory, dbId, Extension);

            if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
            {
                if (!DatabaseFileIsExist(fullpath))
                {
                    return 0;
                }
            }

            using (FbConnection conn = createFbConnection(fullpath))
            {
                using (FbCommand cmd = new FbCommand("", conn))
                {
                    var fbDbLogicSpecialEvent = ArchiveTableCompiler.CompileSpecialLogTable(
                        ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[options.SelectedEventTypeId]),
                        options.NeedOptionalFields);

                    if (!EnsureTableExists(cmd, dbId, fbDbLogicSpecialEvent))
                    {
                        return 0;
                    }

                    if (!plateDirectionMigration.MigratePlatesTable(fbDbLogicSpecialEvent, conn, dbId))
                    {
                        return 0;
                    }

                    // Caller indexes are shifted by 4 in the comparisons, order-by map and update
                    // map, so caller column 2 becomes 6. Columns 0 to 3 stay free for the
                    // conditions added here.
                    foreach (var comparisons in options1.Comparisons)
                    {
                        foreach (var option in comparisons)
                        {
                            option.ColIndex += 4;
                        }
                    }

                    var newOrderByMap = new Dictionary<int, bool>();
                    foreach (var pair in options1.OrderByMap)
                    {
                        newOrderByMap.Add(pair.Key + 4, pair.Value);
                    }

                    options1.OrderByMap = newOrderByMap;

                    var newUpdateMap = new Dictionary<int, object>();
                    foreach (var pair in options1.UpdateMap)
                    {
                        newUpdateMap.Add(pair.Key + 4, pair.Value);
                    }

                    options1.UpdateMap = newUpdateMap;

                    var colIndices = new List<int>();
                    var comparisonTypes = new List<ArchiveDbDataComparisonTypes>();
                    var comparisonQuantities = new List<object>();
                    // One EqualIn entry on column 1 per selected channel; all entries are passed
                    // together in a single AddComparison call.
                    for (int i = 0; i < options.SelectedChannels.Items.Count; ++i)
                    {
                        colIndices.Add(1);
                        comparisonTypes.Add(ArchiveDbDataComparisonTypes.EqualIn);
                        comparisonQuantities.Add(options.SelectedChannels.Items[i]);
                    }

                    options1.AddComparison(colIndices, comparisonTypes, comparisonQuantities);

                    // An empty type id returns zero before the select runs.
                    if (options.SelectedEventTypeId == Guid.Empty)
                    {
                        return 0;
                    }

                    if (options.StartTime != null)
                    {
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, options.StartTime.Value);
                    }

                    var guaranteedTimestamp = GetEarliestArchiveTime(dbId, Settings,
                        options.SelectedChannels.Items);

                    if (guaranteedTimestamp != null)
                    {
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, guaranteedTimestamp.Value);
                    }
                    else
                    {
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual,
                            new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                    }

                    if (options.FinishTime != null)
                    {
                        options1.AddComparison(0, ArchiveDbDataComparisonTypes.LessOrEqual, options.FinishTime.Value);
                    }

                    if (!string.IsNullOrEmpty(options.Comment))
                    {
                        options1.AddComparison(2, ArchiveDbDataComparisonTypes.Like, options.Comment);
                    }

                    RawQueryOptionsHelper.AddComparison<EventCategories>(options1, 3, ArchiveDbDataComparisonTypes.EqualIn, options.SelectedCategories);

                    if (options.Limit > 0)
                    {
                        options1.Limit = options.Limit;
                    }

                    options1.AddOrderBy(0, options.IsSearchFromBegin);

                    using (FbDataReader dr = options.NeedOptionalFields
                               ? fbDbLogicSpecialEvent.SelectRaw(cmd, options1)
                               : fbDbLogicSpecialEvent.SelectColumns(cmd, options1))
                    {
                        while (limit > 0 && fbDbLogicSpecialEvent.ReadRecord(dr))
                        {
                            limit--;
                            var rowDuringSelect = ArchiveTableCompiler.ToArchiveData(fbDbLogicSpecialEvent);
                            var evt = ArchiveDbConverter.DecompileToEvent(
                                EventCatalog.GetInstance().EventDescriptions[options.SelectedEventTypeId], rowDuringSelect,
                                options.NeedOptionalFields);

                            events.Add(evt);
                        }
                    }

                    if (!options.IsSearchFromBegin)
                    {
                        events.Reverse();
                    }
                }
            }
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            ThrowIfFirebirdServerIsDown(ex);
            LoggerFactory.WriteOnlyDebugInfo(ex,
                $"FbDbManager -> FindSpecialEvents, dbId={dbId}");
        }

        return events.Count;
    }

    /// <summary>
    /// The tracker search runs only when tracker parameters are set and at least one channel is
    /// given. Otherwise the list stays empty and zero is returned.
    /// </summary>
    public override int FindInteractiveLinks(Guid dbId, InteractiveSearchParams options, out List<FramePartLink> trackElementEvents)
    {
        trackElementEvents = new List<FramePartLink>();
        if (options.TrackerSearchParams != null && options.ChannelParams.Count > 0)
        {
            var collection = DoTrackerSearch(dbId, options);
            trackElementEvents = collection;

            return trackElementEvents.Count;
        }

        return 0;
    }

    /// <summary>
    /// Pages through tracker results for the first channel only. The target is objectsNum times 20,
    /// so an objectsNum of 5 asks for up to 100 links. Each page starts 10 ms after the previous
    /// page's latest timestamp, and pages are merged, sorted and deduplicated. The loop stops at
    /// the target or at an empty or failed page, and the result is not trimmed to the target.
    /// </summary>
    private List<FramePartLink> DoTrackerSearch(Guid dbId, InteractiveSearchParams qo)
    {
        var searchedChannelParams = qo.ChannelParams[0];
        var origTargetSearchTimeMin = qo.fromTime;
        var origMaxObjectsNum = qo.objectsNum;
        var collectedLinks = new List<FramePartLink>();

        // qo is changed in place during the search. objectsNum, fromTime and the first channel
        // entry are restored before returning.
        qo.objectsNum *= 20;
        while (collectedLinks.Count < qo.objectsNum)
        {
            TryGetFramePartsInRange(dbId, qo.ChannelParams[0], qo, out List<FramePartLink> singleResultPortion);
            // A null page means TryGetFramePartsInRange failed; an empty one means no more rows.
            // Both end the paging.
            if (singleResultPortion == null || singleResultPortion.Count == 0) break;

            // The 10 ms step moves the next page past the last returned timestamp;
            // SortAndDeduplicate removes any rows fetched twice.
            DateTime portionMaxTime = singleResultPortion.Max(obj => obj.timestmp) + TimeSpan.FromMilliseconds(10);
            qo.ChannelParams[0] = new InteractiveSearchChannelParams
            {
                Channel = searchedChannelParams.Channel,
                FromTime = portionMaxTime,
                StartObject = searchedChannelParams.StartObject,
                ToTime = searchedChannelParams.ToTime
            };
            qo.fromTime = portionMaxTime;
            collectedLinks.AddRange(singleResultPortion);
            collectedLinks = ArchiveQueryService.SortAndDeduplicate(collectedLinks);
        }

        qo.ChannelParams[0] = searchedChannelParams;
        qo.fromTime = origTargetSearchTimeMin;
        qo.objectsNum = origMaxObjectsNum;
        return collectedLinks;
    }

    /// <summary>
    /// Runs the tracker-bounds search for one channel and turns each row into a tracker rectangle
    /// link. Any exception gives a null list and zero, which ends the paging in DoTrackerSearch.
    /// </summary>
    private int TryGetFramePartsInRange(Guid dbId, InteractiveSearchChannelParams p, InteractiveSearchParams qo,
        out List<FramePartLink> trackElementEvents)
    {
        try
        {
            trackElementEvents = new List<FramePartLink>(qo.objectsNum);
            // The list is new, so countNeed equals objectsNum. An objectsNum of zero returns at
            // once with an empty list.
            int countNeed = qo.objectsNum - trackElementEvents.Count;
            if (countNeed == 0) return qo.objectsNum;

            string fullpath = ObtainFullDbFilePath(dbId);
            if (fullpath == null) return 0;

            using (FbConnection conn = createFbConnection(fullpath))
            using (var cmd = new FbCommand("", conn))
            {
                var searchQuery = ArchiveQuery.Create(false);
                var dbLogicAccessor = ArchiveTableCompiler.CompileSpecialLogTable(
                    ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[searchQuery.EventTypeGuid]),
                    true);

                if (!EnsureTableExists(cmd, dbId, dbLogicAccessor)) return 0;
                if (!plateDirectionMigration.MigratePlatesTable(dbLogicAccessor, conn, dbId)) return 0;

                // The search uses a stored procedure. When it is not confirmed to exist, the
                // query's script runs against the database.
                if (!EnsureNamedTableExists(cmd, dbId, dbLogicAccessor, searchQuery.ProcedureName))
                {
                    searchQuery.ExecuteScript(cmd, dbId, dbLogicAccessor);
                }

                var channels = new List<Guid> { p.Channel };
                var guaranteedFilteringTimeThreshold = GetEarliestArchiveTime(dbId, Settings, channels);
                // Without a known earliest archive time the search returns nothing. The search
                // starts no earlier than that time.
                if (guaranteedFilteringTimeThreshold == null) return 0;
                // The lower time bound is the later of the channel's from time and the earliest
                // archive time.
                cmd.CommandText = searchQuery.ComposeSearchByTrackerBounds(qo,
                    p.FromTime > guaranteedFilteringTimeThreshold.Value ? p.FromTime : guaranteedFilteringTimeThreshold.Value);

                // @srcid binds the channel id for the composed SQL.
                cmd.Parameters.AddWithValue("@srcid", p.Channel);
                using (FbDataReader dr = cmd.ExecuteReader())
                {
                    while (dbLogicAccessor.ReadRecord(dr))
                    {
                        var rowDuringSearching = ArchiveTableCompiler.ToArchiveData(dbLogicAccessor);
                        var coreEvent = ArchiveDbConverter.DecompileToEvent(
                            EventCatalog.GetInstance().EventDescriptions[searchQuery.EventTypeGuid], rowDuringSearching, true);

                        // Rows from this query are cast to TrackElementEvent. A failed cast is
                        // caught below and turns the page into a failure.
                        var trackElementEvent = (TrackElementEvent)coreEvent.RawEvent;
                        // Event coordinates are a center plus a size, and the rect turns them into
                        // a top-left corner. X 100 with W 40 gives a left edge of 80, and the same
                        // applies to Y and H.
                        Rect rect =
                            new Rect(trackElementEvent.XIface - trackElementEvent.WIface / 2.0,
                                trackElementEvent.YIface - trackElementEvent.HIface / 2.0, trackElementEvent.WIface,
                                trackElementEvent.HIface);
                        // The position bytes are built from Guid.Empty and -1, not from row data,
                        // and the index comes from the search query.
                        var link = new FramePartLink(trackElementEvent.ID,
                                coreEvent.ChannelId, trackElementEvent.EventTime,
                                ArchivePos.GetBytesFromPos(Guid.Empty, -1),
                                rect,
                                searchQuery.GetIndexFromEvent(trackElementEvent),
                                FramePartLinkType.TrackerRect);
                        trackElementEvents.Add(link);
                    }
                }
            }

            return trackElementEvents.Count;
        }
        catch (Exception ex)
        {
            ThrowIfFirebirdServerIsDown(ex);
            LoggerFactory.WriteOnlyDebugInfo(ex, "Ошибка при поиске движущихся объектов по траекториям.");
            trackElementEvents = null;
            return 0;
        }
    }

    /// <summary>
    /// Returns null when the drive has no config or, in local modes, when the file is not found. In
    /// server mode the path is returned without a check.
    /// </summary>
    private string ObtainFullDbFilePath(Guid dbId)
    {
        var cell = Settings.GetDriveConfig(dbId);
        if (cell == null)
        {
            return null;
        }

        string fullpath = FirebirdTable.GetDatabaseFilePath(cell.ArchiveBaseDirectory, dbId, Extension);

        if (archiveConfig.FirebirdConfig.IsEmbedded || archiveConfig.FirebirdConfig.IsLocalDatabaseStorage)
        {
            if (!DatabaseFileIsExist(fullpath))
            {
                return null;
            }
        }

        return fullpath;
    }


    public override int FindFrameLink(Guid dbId, Guid srcId, Guid frameId, DateTime time, bool isMotionObject,
        bool isBegin, out FramePartLink framePartLink)
    {
        framePartLink = null;
        try
        {
            int count = 0;
            if (1 - count == 0)
            {
                return count;
            }

            string fullpath = ObtainFullDbFilePath(dbId);
            if (fullpath == null)
            {
                return 0;
            }

            using (FbConnection conn = createFbConnection(fullpath))
            {
                using (FbCommand cmd = new FbCommand("", conn))
                {
                    var options = new RawQueryOptions();

                    FirebirdTable fbDbLogicSpecialEvent;

                    // isMotionObject selects the motion-object table, otherwise the face table.
                    // Either table must already exist, and both go through the plate migration.
                    if (isMotionObject)
                    {
                        fbDbLogicSpecialEvent = ArchiveTableCompiler.CompileSpecialLogTable(
                            ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[typeof(MotionObjectEvent).GUID]),
                            true);
                        if (!EnsureTableExists(cmd, dbId, fbDbLogicSpecialEvent))
                        {
                            return 0;
                        }

                        if (!plateDirectionMigration.MigratePlatesTable(fbDbLogicSpecialEvent, conn, dbId))
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        fbDbLogicSpecialEvent = ArchiveTableCompiler.CompileSpecialLogTable(
                            ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[typeof(FaceDetectedEvent).GUID]),
                            true);
                        if (!EnsureTableExists(cmd, dbId, fbDbLogicSpecialEvent))
                        {
                            return 0;
                        }

                        if (!plateDirectionMigration.MigratePlatesTable(fbDbLogicSpecialEvent, conn, dbId))
                        {
                            return 0;
                        }
                    }

                    // An empty srcId adds no source filter, but the earliest-time lookup below
                    // still runs with Guid.Empty in its list.
                    if (srcId != Guid.Empty)
                    {
                        options.AddComparison(1, ArchiveDbDataComparisonTypes.EqualIn, srcId);
                    }

                    var minTime = GetEarliestArchiveTime(dbId, Settings, new List<Guid> { srcId });
                    if (minTime != null)
                    {
                        options.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, minTime.Value);
                    }
                    else
                    {
                        // Without an earliest archive time for the source, nothing is searched.
                        return 0;
                    }

                    // Column 0 must equal time exactly, on top of the lower bound above.
                    options.AddComparison(0, ArchiveDbDataComparisonTypes.EqualIn, time);

                    // With isBegin, column 8 must not be null.
                    if (isBegin)
                        options.AddComparison(8, ArchiveDbDataComparisonTypes.NotEqual, null);

                    options.Limit = 1;

                    using (FbDataReader dataReader = fbDbLogicSpecialEvent.SelectRaw(cmd, options))
                    {
                        if (fbDbLogicSpecialEvent.ReadRecord(dataReader))
                        {
                            var rowDuringSelect = ArchiveTableCompiler.ToArchiveData(fbDbLogicSpecialEvent);

                            if (!isMotionObject)
                            {
                                var coreEvent = ArchiveDbConverter.DecompileToEvent(
                                    EventCatalog.GetInstance().EventDescriptions[typeof(FaceDetectedEvent).GUID], rowDuringSelect, true);
                                var faceDetectedEvent = (FaceDetectedEvent)coreEvent.RawEvent;
                                // Face links are built from the corners L,T and R,B, with no data,
                                // as TrackedObject links.
                                framePartLink = new FramePartLink(faceDetectedEvent.Id, coreEvent.ChannelId,
                                    faceDetectedEvent.EventTime, null,
                                    new Rect(new Point(faceDetectedEvent.L, faceDetectedEvent.T),
                                        new Point(faceDetectedEvent.R, faceDetectedEvent.B)),
                                    null,
                                    FramePartLinkType.TrackedObject);
                            }
                            else
                            {
                                var coreEvent = ArchiveDbConverter.DecompileToEvent(
                                    EventCatalog.GetInstance().EventDescriptions[typeof(MotionObjectEvent).GUID], rowDuringSelect, true);
                                var motionObjectEvent = (MotionObjectEvent)coreEvent.RawEvent;
                                // Motion links use the same corner rectangle and also carry the
                                // event's Data, as TrackerRect links.
                                framePartLink = new FramePartLink(motionObjectEvent.Id, coreEvent.ChannelId,
                                    motionObjectEvent.EventTime, null,
                                    new Rect(new Point(motionObjectEvent.L, motionObjectEvent.T),
                                        new Point(motionObjectEvent.R, motionObjectEvent.B)),
                                    motionObjectEvent.Data,
                                    FramePartLinkType.TrackerRect);
                            }

                            count++;
                        }
                    }
                }
            }

            if (count == 0)
            {
                framePartLink = null;
            }

            return count;
        }
        catch (Exception ex)
        {
            ThrowIfFirebirdServerIsDown(ex);
            LoggerFactory.WriteOnlyDebugInfo(ex,
                "Ошибка при поиске движущихся объектов.");

            framePartLink = null;

            return 0;
        }
    }

    /// <summary>
    /// Finds the OldArchiveLinksEvent row nearest to time for the given frame type. Forward takes
    /// the first row at or after time, otherwise the last at or before it. A DbLink is built from
    /// that row's channel, time, file id and position, and the start, misses and hits are written
    /// to the ArchiveServerSelects logger.
    /// </summary>
    public bool FindLinkNearest(Guid source, Guid dbId, Guid fileGuidId, Guid srcId, DateTime time, bool forward,
        FrameTypes frameType,
        out DbLink link)
    {
        link = null;
        try
        {
            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                $"FindLinkNearest start: srcId={srcId}, dbId={dbId}, time={time.ToString(ArchiveTimeFormats.AdminConsole)}, forward={forward}, frameType={frameType}");

            string fullpath = ObtainFullDbFilePath(dbId);
            if (fullpath == null)
            {
                return false;
            }

            using (FbConnection conn = createFbConnection(fullpath))
            {
                using (FbCommand cmd = new FbCommand("", conn))
                {
                    var options = new RawQueryOptions();
                    FirebirdTable fbDbLogicSpecialEvent = ArchiveTableCompiler.CompileSpecialLogTable(
                        ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[typeof(OldArchiveLinksEvent).GUID]),
                        true);
                    // The links table is not created here; a database without it gives false.
                    if (!EnsureTableExists(cmd, dbId, fbDbLogicSpecialEvent))
                    {
                        return false;
                    }

                    if (!plateDirectionMigration.MigratePlatesTable(fbDbLogicSpecialEvent, conn, dbId))
                    {
                        return false;
                    }

                    // An empty srcId adds no source filter; the earliest-time lookup still
                    // receives Guid.Empty.
                    if (srcId != Guid.Empty)
                    {
                        options.AddComparison(1, ArchiveDbDataComparisonTypes.EqualIn, srcId);
                    }

                    var minTime = GetEarliestArchiveTime(dbId, Settings, new List<Guid> { srcId });
                    if (minTime != null)
                    {
                        options.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, minTime.Value);
                    }
                    else
                    {
                        LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                            $"FindLinkNearest minTime=null: srcId={srcId}, dbId={dbId}, time={time.ToString(ArchiveTimeFormats.AdminConsole)}, forward={forward}, frameType={frameType}");
                        return false;
                    }

                    // Forward uses >= and backward uses <=, with the sort direction given by
                    // forward. Limit 1 keeps only the closest row.
                    options.AddComparison(0, forward ? ArchiveDbDataComparisonTypes.GreaterOrEqual : ArchiveDbDataComparisonTypes.LessOrEqual, time);
                    // The frame type is compared as its integer value in column 4.
                    options.AddComparison(4, ArchiveDbDataComparisonTypes.EqualIn, (int)frameType);
                    options.AddOrderBy(0, forward);
                    options.Limit = 1;
                    using (FbDataReader dataReader = fbDbLogicSpecialEvent.SelectRaw(cmd, options))
                    {
                        if (fbDbLogicSpecialEvent.ReadRecord(dataReader))
                        {
                            var rowDuringSelect = ArchiveTableCompiler.ToArchiveData(fbDbLogicSpecialEvent);
                            var coreEvent = ArchiveDbConverter.DecompileToEvent(
                                EventCatalog.GetInstance().EventDescriptions[typeof(OldArchiveLinksEvent).GUID], rowDuringSelect, true);
                            var oldArchiveLinksEvent = coreEvent.RawEvent as OldArchiveLinksEvent;
                            // A decoded event of another type counts as not found.
                            if (oldArchiveLinksEvent == null)
                            {
                                return false;
                            }

                            link = new DbLink(
                                coreEvent.ChannelId,
                                coreEvent.RawEvent.EventTime,
                                oldArchiveLinksEvent.FileId, oldArchiveLinksEvent.FilePos);

                            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                                $"FindLinkNearest found link: srcId={srcId}, dbId={dbId}, time={time.ToString(ArchiveTimeFormats.AdminConsole)}, forward={forward}, frameType={frameType}");
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            ThrowIfFirebirdServerIsDown(ex);

            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                $"FindLinkNearest exception: srcId={srcId}, dbId={dbId}, time={time.ToString(ArchiveTimeFormats.AdminConsole)}, forward={forward}, frameType={frameType}");
            LoggerFactory.GetLogger("ArchiveServerSelects").LogException(ex,
                $"FindLinkNearest exception");

            LoggerFactory.WriteOnlyDebugInfo(ex, "");
            link = null;
            return false;
        }
    }

    /// <summary>
    /// Like FindLinkNearest, but it collects up to limit links, and a zero or negative limit counts
    /// as 1. Rows whose event is not an OldArchiveLinksEvent are skipped. After an error, the links
    /// read so far are kept and their count is returned.
    /// </summary>
    public int FindLinks(Guid source, Guid dbId, Guid fileGuidId, Guid srcId, DateTime time, bool forward, int limit,
        FrameTypes frameType, out List<DbLink> links)
    {
        links = new List<DbLink>();
        try
        {
            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                $"FindLinks start: srcId={srcId}, dbId={dbId}, time={time.ToString(ArchiveTimeFormats.AdminConsole)}, forward={forward}, limit={limit}, frameType={frameType}");

            //Выборка из таблицы OldArchiveLinksEvent
            string fullpath = ObtainFullDbFilePath(dbId);
            if (fullpath == null)
            {
                return links.Count;
            }

            using (FbConnection conn = createFbConnection(fullpath))
            {
                using (FbCommand cmd = new FbCommand("", conn))
                {
                    var options = new RawQueryOptions();
                    FirebirdTable fbDbLogicSpecialEvent = ArchiveTableCompiler.CompileSpecialLogTable(
                        ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[typeof(OldArchiveLinksEvent).GUID]),
                        true);
                    // A database without the links table returns the current count, zero, without
                    // querying.
                    if (!EnsureTableExists(cmd, dbId, fbDbLogicSpecialEvent))
                    {
                        return links.Count;
                    }


                    if (srcId != Guid.Empty)
                    {
                        options.AddComparison(1, ArchiveDbDataComparisonTypes.EqualIn, srcId);
                    }

                    var minTime = GetEarliestArchiveTime(dbId, Settings, new List<Guid> { srcId });
                    if (minTime != null)
                    {
                        options.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, minTime.Value);
                    }
                    else
                    {
                        LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                            $"FindLinks minTime=null: srcId={srcId}, dbId={dbId}, time={time.ToString(ArchiveTimeFormats.AdminConsole)}, forward={forward}, frameType={frameType}");
                        return links.Count;
                    }

                    options.AddComparison(0, forward ? ArchiveDbDataComparisonTypes.GreaterOrEqual : ArchiveDbDataComparisonTypes.LessOrEqual, time);
                    options.AddComparison(4, ArchiveDbDataComparisonTypes.EqualIn, (int)frameType);
                    options.AddOrderBy(0, forward);
                    options.Limit = limit > 0 ? limit : 1;

                    using (FbDataReader dataReader = fbDbLogicSpecialEvent.SelectRaw(cmd, options))
                    {
                        while (fbDbLogicSpecialEvent.ReadRecord(dataReader))
                        {
                            var rowDuringSelect = ArchiveTableCompiler.ToArchiveData(fbDbLogicSpecialEvent);
                            var coreEvent = ArchiveDbConverter.DecompileToEvent(
                                EventCatalog.GetInstance().EventDescriptions[typeof(OldArchiveLinksEvent).GUID], rowDuringSelect, true);
                            var oldArchiveLinksEvent = coreEvent.RawEvent as OldArchiveLinksEvent;
                            if (oldArchiveLinksEvent != null)
                            {
                                links.Add(new DbLink(
                                    coreEvent.ChannelId,
                                    coreEvent.RawEvent.EventTime,
                                    oldArchiveLinksEvent.FileId, oldArchiveLinksEvent.FilePos));
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ThrowIfFirebirdServerIsDown(ex);

            LoggerFactory.GetLogger("ArchiveServerSelects").LogException(ex,
                $"FindLinks exception start: srcId={srcId}, dbId={dbId}, time={time.ToString(ArchiveTimeFormats.AdminConsole)}, forward={forward}, limit={limit}, frameType={frameType}");
        }

        return links.Count;
    }

    /// <summary>
    /// Reads motion fragments in ascending time order. A maxObjectsNum of zero returns an empty
    /// array and zero at once; a negative value removes the query limit. fragments is null when
    /// nothing is found and otherwise holds the selected fragments. The return value is their
    /// count.
    /// </summary>
    public int FindFragments(Guid source, Guid dbId, Guid fileGudId, Guid srcId, DateTime from, DateTime to,
        int maxObjectsNum, out VideoFragment[] fragments)
    {
        fragments = null;
        try
        {
            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                $"FindFragments start: srcId={srcId}, dbId={dbId}, from={from.ToString(ArchiveTimeFormats.AdminConsole)}, to={to.ToString(ArchiveTimeFormats.AdminConsole)}, maxObjectsNum={maxObjectsNum}");

            int selected = 0;
            var links = new List<VideoFragment>(128);

            int objectsNum = maxObjectsNum - selected;
            if (objectsNum == 0)
            {
                fragments = links.ToArray();

                return maxObjectsNum;
            }

            string fullpath = ObtainFullDbFilePath(dbId);
            if (fullpath == null)
            {
                return 0;
            }

            using (FbConnection conn = createFbConnection(fullpath))
            {
                using (FbCommand cmd = new FbCommand("", conn))
                {
                    var options = new RawQueryOptions();
                    FirebirdTable fbDbLogicSpecialEvent = ArchiveTableCompiler.CompileSpecialLogTable(
                        ArchiveDbConverter.CompileDefault(EventCatalog.GetInstance().EventDescriptions[typeof(OldArchiveFragmentsEvent).GUID]),
                        true);

                    if (!EnsureTableExists(cmd, dbId, fbDbLogicSpecialEvent))
                    {
                        return 0;
                    }

                    if (!plateDirectionMigration.MigratePlatesTable(fbDbLogicSpecialEvent, conn, dbId))
                    {
                        return 0;
                    }


                    if (srcId != Guid.Empty)
                    {
                        options.AddComparison(1, ArchiveDbDataComparisonTypes.EqualIn, srcId);
                    }

                    var minTime = GetEarliestArchiveTime(dbId, Settings, new List<Guid> { srcId });
                    if (minTime != null)
                    {
                        options.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqual, minTime.Value);
                    }
                    else
                    {
                        LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                            $"FindFragments minTime=null: srcId={srcId}, dbId={dbId}, from={@from.ToString(ArchiveTimeFormats.AdminConsole)}, to={to.ToString(ArchiveTimeFormats.AdminConsole)}, maxObjectsNum={maxObjectsNum}");
                        return 0;
                    }

                    // The rows kept have column 5 at or after from and column 0 at or before to.
                    options.AddComparison(5, ArchiveDbDataComparisonTypes.GreaterOrEqual, from);
                    options.AddComparison(0, ArchiveDbDataComparisonTypes.LessOrEqual, to);
                    options.AddOrderBy(0, true);

                    if (objectsNum > 0)
                    {
                        options.Limit = objectsNum;
                    }
                    else
                    {
                        // A null limit sets no row limit on the query.
                        options.Limit = null;
                    }

                    using (FbDataReader dataReader = fbDbLogicSpecialEvent.SelectRaw(cmd, options))
                    {
                        while (fbDbLogicSpecialEvent.ReadRecord(dataReader))
                        {
                            var rowDuringSelect = ArchiveTableCompiler.ToArchiveData(fbDbLogicSpecialEvent);
                            var coreEvent = ArchiveDbConverter.DecompileToEvent(
                                EventCatalog.GetInstance().EventDescriptions[typeof(OldArchiveFragmentsEvent).GUID], rowDuringSelect, true);
                            var oldArchiveFragmentsEvent = coreEvent.RawEvent as OldArchiveFragmentsEvent;
                            if (oldArchiveFragmentsEvent != null)
                            {
                                // Each fragment pairs a start link built from EventTime, FileId
                                // and FilePos with an end link built from Endtimestmp, Endfileid
                                // and Endfilepos, both on the row's channel.
                                links.Add(new VideoFragment(
                                    oldArchiveFragmentsEvent.Id,
                                    new FrameLink(coreEvent.ChannelId,
                                        oldArchiveFragmentsEvent.EventTime,
                                        ArchivePos.GetBytesFromPos(oldArchiveFragmentsEvent.FileId,
                                            oldArchiveFragmentsEvent.FilePos)),
                                    new FrameLink(coreEvent.ChannelId,
                                        oldArchiveFragmentsEvent.Endtimestmp,
                                        ArchivePos.GetBytesFromPos(
                                            oldArchiveFragmentsEvent.Endfileid, oldArchiveFragmentsEvent.Endfilepos)),
                                    FragmentTypes.MotionFragment));
                                selected++;
                            }
                        }
                    }
                }
            }

            // With maxObjectsNum 10 and 3 rows found, fragments has 3 elements and 3 is returned.
            // With no rows, fragments is null and 0 is returned.
            if (selected == maxObjectsNum)
            {
                fragments = links.ToArray();
            }
            else if (selected == 0)
            {
                fragments = null;
            }
            else
            {
                fragments = links.ToArray();
            }

            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                $"FindFragments selected = {selected}: srcId={srcId}, dbId={dbId}, from={from.ToString(ArchiveTimeFormats.AdminConsole)}, tp={to.ToString(ArchiveTimeFormats.AdminConsole)}, maxObjectsNum={maxObjectsNum}");

            return selected;
        }
        catch (Exception ex)
        {
            ThrowIfFirebirdServerIsDown(ex);

            LoggerFactory.GetLogger("ArchiveServerSelects").LogInfo(
                $"FindFragments exception: srcId={srcId}, dbId={dbId}, from={@from.ToString(ArchiveTimeFormats.AdminConsole)}, tp={to.ToString(ArchiveTimeFormats.AdminConsole)}, maxObjectsNum={maxObjectsNum}");
            LoggerFactory.GetLogger("ArchiveServerSelects").LogException(ex,
                $"FindFragments exception");
            LoggerFactory.WriteOnlyDebugInfo(ex, "");

            fragments = null;
            return 0;
        }
    }

    /// <summary>
    /// Forgets every cached fact about dbId, including its confirmed path, before deleting the
    /// database. The next save for that drive then resolves the path and creates the database
    /// again.
    /// </summary>
    protected override void DeleteTable(string cellDirectory, Guid dbId)
    {
        if (dbPaths.ContainsKey(dbId))
        {
            dbPaths.Remove(dbId);
        }

        if (loadedTablesDataReferences.ContainsKey(dbId))
        {
            loadedTablesDataReferences.Remove(dbId);
        }

        lock (generalSyncObject)
        {
            if (createdTablesGuidsInCurrentRunTime.ContainsKey(dbId))
            {
                createdTablesGuidsInCurrentRunTime.Remove(dbId);
            }

            // The path is recomputed from cellDirectory, so it matches the cached entry only if it
            // was built from the same base directory.
            if (checkedDbPathes.Contains(FirebirdTable.GetDatabaseFilePath(cellDirectory, dbId, Extension)))
            {
                checkedDbPathes.Remove(FirebirdTable.GetDatabaseFilePath(cellDirectory, dbId, Extension));
            }
        }

        DeleteDatabase(FirebirdTable.GetDatabaseFilePath(cellDirectory, dbId, Extension));
    }

    #endregion

    /// <summary>
    /// Lower time limit for queries on a database. Per source, the backup states for video and
    /// audio are combined with DateTimeUtils.Max. With no per-source result, the
    /// global archive state is used. That value is then combined with the last archive time of the
    /// database. No sources means only the global state is used.
    /// </summary>
    internal static DateTime? GetEarliestArchiveTime(Guid dbId, IArchiveService archiveService,
        IEnumerable<Guid> sourceIds)
    {
        DateTime? lastArchiveTime = archiveService.GetLastArchiveTime(dbId);
        var archiveInfo = ArchiveServices.GetInstance().GetArchiveInfo();
        DateTime? minTime = null;
        // Example: one source with a video backup state of 10:00 and an audio state of 10:05 gives
        // 10:05. With several sources, the latest of these values wins.
        foreach (var sourceId in sourceIds)
        {
            DateTime? newMinTime = DateTimeUtils.Max(
                archiveInfo.GetState(sourceId, ArchiveTypes.Backup, Gardalor.NewArchive.MediaTypes.Video),
                archiveInfo.GetState(sourceId, ArchiveTypes.Backup, Gardalor.NewArchive.MediaTypes.Audio));
            minTime = DateTimeUtils.Max(minTime,
                newMinTime);
        }

        if (minTime == null)
        {
            minTime = archiveInfo.GetState();
        }

        return DateTimeUtils.Max(lastArchiveTime, minTime);
    }

    /// <summary>
    /// Nothing is thrown here. An FbException whose text contains 0x80004005 or the word corrupt
    /// stamps LastActivityTick with the current tick; any other exception is ignored, and callers
    /// go on to log it.
    /// </summary>
    private void ThrowIfFirebirdServerIsDown(Exception exc)
    {
        if (!(exc is FbException))
            return;

        var msg = exc.ToString();
        if (msg.Contains("0x80004005") || msg.Contains("corrupt"))
        {
            LastActivityTick = Environment.TickCount;
        }
    }

    /// <summary>
    /// True only for an FbException whose message contains all three corruption and checksum
    /// phrases. TrySaveTable uses it to pick the dedicated error log.
    /// </summary>
    private bool Exception_IsRecovered_DbFileHas_CheckSum_Error(Exception exc)
    {
        return exc is FbException && (exc.Message.Contains("database file appears corrupt ()") && exc.Message.Contains("bad checksum") && exc.Message.Contains("checksum error on database page"));
    }
}
