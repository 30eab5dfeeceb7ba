#region

using System;
using System.Collections.Generic;
using System.Globalization;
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

#endregion

public partial class FirebirdArchiveDbManager : ArchiveDbManagerBase
{
    #region Fields

    /// <summary>
    /// Batch bound for SaveOneTableData. The inner loop keeps binding items while the
    /// per-transaction count is at most this value, so one transaction holds up to 1001 items
    /// before it is committed and a new one begins.
    /// </summary>
    private const int MAX_ITEMS_AMOUNT = 1000;

    /// <summary>
    /// Source of every Firebird setting read here: server address, credentials, pooling, timeouts,
    /// and whether files are embedded or local or live under a server storage path.
    /// </summary>
    private readonly ArchiveConfig config;
    /// <summary>
    /// File extension passed to ArchiveQuery.GetDatabaseFileFullPath whenever a database path is
    /// built, and also shown in the name given to the base class.
    /// </summary>
    private readonly string extension;

    /// <summary>
    /// Environment.TickCount of the last successful open. It is static, so every instance shares
    /// it, and CheckDbFileLockingIssue compares it against a 180000 timeout.
    /// </summary>
    private static int resultLastAccessTick;
    /// <summary>
    /// Start tick of the current run of failed opens, where 0 means no run is in progress.
    /// OpenConnection resets it to 0 on success, and CheckDbFileLockingIssue sets it on the first
    /// failure after that.
    /// </summary>
    private static int timeoutCounterBegins;

    /// <summary>
    /// Maps a source database id to its resolved file path. It is filled the first time
    /// SaveOneTableData writes for that id, after the file is found or created, and
    /// RemoveDatabaseState drops the entry.
    /// </summary>
    private readonly Dictionary<Guid, string> filesByGuid = new Dictionary<Guid, string>();

    /// <summary>
    /// For each source database id, the ArchiveQuery unique keys whose table setup succeeded in
    /// SaveOneTableData, so the create step runs once per key per id. An entry is added together
    /// with the filesByGuid entry, which is why SaveOneTableData can index both directly.
    /// </summary>
    private readonly Dictionary<Guid, List<string>> eventTypeIdTablesThatAlreadyCreated =
        new Dictionary<Guid, List<string>>();

    /// <summary>
    /// Guards ids and busyFiles, which both the search and write paths touch. Each lock covers only
    /// a lookup or an add and never a database call.
    /// </summary>
    private readonly object busyDbsLocker = new object();
    /// <summary>
    /// Shared helper whose EnsurePlateColumn is called with the query, the open connection and the
    /// database id before reads or writes. A false result makes the caller give up.
    /// </summary>
    private readonly PlateTableMigration plateTableMigration = new PlateTableMigration();
    /// <summary>
    /// For each database id, the query keys (from EnsureQueryPrepared) and raw SQL texts (from
    /// EnsureQueryPreparedForText) already applied successfully. Keys and texts share one list per
    /// id.
    /// </summary>
    private readonly Dictionary<Guid, List<string>> ids = new Dictionary<Guid, List<string>>();
    /// <summary>
    /// File paths that CheckDbFile has already found ready. Only successes are stored, so a missing
    /// file is checked again on every call until it appears.
    /// </summary>
    private readonly List<string> busyFiles = new List<string>();

    #endregion

    #region Properties

    public string Extension
    {
        get { return extension; }
    }

    #endregion

    #region Construction

    /// <summary>
    /// The base class receives a display name built from the extension: an extension ext gives
    /// "Firebird (ext)".
    /// </summary>
    public FirebirdArchiveDbManager(IArchiveService service, ArchiveConfig cfg, string ext) : base(service, "Firebird (" + ext + ")")
    {
        config = cfg;
        extension = ext;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Called after each failed open. On the first failure since the last success it records the
    /// current tick as the start of the failure run. Once that run is past the 60000 timeout and
    /// the last successful access is past the 180000 timeout, as judged by
    /// DateBounds.IsTimeoutExpired, it restarts the run from now. It touches only the two static
    /// ticks.
    /// </summary>
    private static void CheckDbFileLockingIssue()
    {
        if (timeoutCounterBegins == 0)
        {
            timeoutCounterBegins = Environment.TickCount;
        }

        if (DateBounds.IsTimeoutExpired(timeoutCounterBegins, 60000d) &&
            DateBounds.IsTimeoutExpired(resultLastAccessTick, 180000d))
        {
            timeoutCounterBegins = Environment.TickCount;
        }
    }

    /// <summary>
    /// // Беда в том, что если несколько потоков обращаются к одному и тому же
    /// файлу до его создания или можно создать подключение, файл окажется 
    /// заблокированным.
    /// </summary>
    /// <exception cref="Exception"></exception>
    private static FbConnection OpenConnection(string connectionString, int attempts = 10, int interval = 30)
    {
        // Retry loop. Each pass builds and opens a new FbConnection and returns it at once on
        // success. An IOException is logged, the connection is disposed, and the pass is retried
        // after ThreadUtils.SleepSmart(interval); only the first such exception is kept for the
        // final log. Any other exception is rethrown immediately. With the defaults, up to 10
        // opens are tried, with a sleep after each failure, including the last one.
        int tryCounter = 0;

        bool connectedFlag = false;

        IOException fileLockExc = null;

        do
        {
            FbConnection db = null;
            try
            {
                db = new FbConnection(connectionString);
                db.Open();
                // A successful open stamps the last-access tick and ends any failure run, so
                // CheckDbFileLockingIssue starts counting afresh on the next failure.
                resultLastAccessTick = Environment.TickCount;
                timeoutCounterBegins = 0;
                connectedFlag = true;
                return db;
            }
            catch (IOException ioExc)
            {
                // The failed connection is disposed before the next pass creates a new one, so
                // retries do not pile up connection objects.
                db?.Dispose();
                Logger.Exception(ioExc, "OPEN DATABASE FILE EXCEPTION");

                if (tryCounter == 0)
                {
                    fileLockExc = ioExc;
                }

                CheckDbFileLockingIssue();
            }
            catch (Exception)
            {
                CheckDbFileLockingIssue();

                throw;
            }

            tryCounter++;

            ThreadUtils.SleepSmart(interval);
        } while (tryCounter < attempts);

        if (!connectedFlag)
        {
            if (fileLockExc != null)
            {
                Logger.Exception(
                    fileLockExc,
                    "Файл Бд заблокирован, возможно, антивирусом. Не удалось получить доступ к файлу.");
            }
        }
        else if (fileLockExc != null)
        {
            Logger.Message(
                fileLockExc.Message + "Файл Бд был ранее заблокирован, возможно, антивирусом. " +
                "Удалось получить доступ к файлу после попытки номер " + tryCounter);
        }

        // Reaching this line means every attempt ended in IOException. Callers see a plain
        // Exception, and the first IOException has already been logged.
        throw new Exception("OPEN DATABASE FILE UNKNOWN ERROR");
    }

    /// <summary>
    /// Builds the Firebird connection string for one database file from FirebirdConfig. Embedded or
    /// local-storage setups use the full local path. Otherwise only the file name is kept and
    /// joined to the server's DatabaseStoragePath, so a local path ending in name.ext becomes
    /// DatabaseStoragePath combined with name.ext. Passing pooling false gives a connection that
    /// stays out of the pool, as DeleteDatabase does before dropping.
    /// </summary>
    public string BuildConnectionString(string file, bool pooling = true)
    {
        FbConnectionStringBuilder fbConnectionStringBuilder = new FbConnectionStringBuilder();
        {
            fbConnectionStringBuilder.ServerType = FbServerType.Default;
            fbConnectionStringBuilder.Port = config.FirebirdConfig.Port;
            fbConnectionStringBuilder.DataSource = config.FirebirdConfig.Ip;
            fbConnectionStringBuilder.UserID = config.FirebirdConfig.User;
            fbConnectionStringBuilder.Password = config.FirebirdConfig.Password;
            if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
            {
                fbConnectionStringBuilder.Database = file;
            }
            else
            {
                fbConnectionStringBuilder.Database = Path.Combine(
                    config.FirebirdConfig.DatabaseStoragePath,
                    Path.GetFileName(file));
            }
            // UTF8, dialect 3 and the 16384 packet size apply to every connection string built
            // here, so all files are opened with the same settings.
            fbConnectionStringBuilder.Charset = "UTF8";

            fbConnectionStringBuilder.ConnectionTimeout = config.FirebirdConfig.ConnectionTimeoutSeconds;
            fbConnectionStringBuilder.ConnectionLifeTime = config.FirebirdConfig.ConnectionLifeTimeSeconds;

            fbConnectionStringBuilder.Dialect = 3;
            // When pooling is requested, the pool switch and pool sizes come from config.
            // Otherwise pooling is forced off, whatever config says.
            if (pooling)
            {
                fbConnectionStringBuilder.Pooling = config.FirebirdConfig.Pooling;
                fbConnectionStringBuilder.MinPoolSize = config.FirebirdConfig.MinPoolSize;
                fbConnectionStringBuilder.MaxPoolSize = config.FirebirdConfig.MaxPoolSize;
            }
            else
            {
                fbConnectionStringBuilder.Pooling = false;
            }
            fbConnectionStringBuilder.PacketSize = 16384;
        }

        return fbConnectionStringBuilder.ToString();
    }

    /// <summary>
    /// Every search and write opens its connection here, with pooled settings and the 10-try retry
    /// policy of OpenConnection. It throws rather than returning null when all tries fail.
    /// </summary>
    public FbConnection OpenDatabase(string file)
    {
        return OpenConnection(BuildConnectionString(file, true), 10, 30);
    }

    /// <summary>
    /// Clears the tick that NotifyExceptionForDbRecovery sets; 0 is the "nothing recorded" value.
    /// </summary>
    public void ResetLastFailure()
    {
        ResultLastOperationFault = 0;
    }

    /// <summary>
    /// Makes sure the query's table setup runs once per database id. The key from
    /// prepared.GetUniqueKey() is looked up under busyDbsLocker. On a miss, SetSingleCommandText
    /// runs on the caller's command outside the lock, and only a true result is recorded. It
    /// returns true on a cache hit or on success, and false when setup failed, in which case the
    /// next call tries again. A cache hit leaves the command untouched.
    /// </summary>
    protected bool EnsureQueryPrepared(
        FbCommand command,
        Guid dbId,
        ArchiveQuery prepared)
    {
        bool result = false;

        lock (busyDbsLocker)
        {
            // The per-id list is created on first use, so the lookup below and the later add can
            // index ids[dbId] directly.
            if (!ids.ContainsKey(dbId))
            {
                ids.Add(dbId, new List<string>());
            }
            if (ids[dbId].Contains(prepared.GetUniqueKey()))
            {
                result = true;
            }
        }

        if (!result && prepared.SetSingleCommandText(command))
        {
            lock (busyDbsLocker)
            {
                ids[dbId].Add(prepared.GetUniqueKey());
            }

            result = true;
        }

        return result;
    }

    /// <summary>
    /// Uses the same cache as EnsureQueryPrepared but keys it by the SQL text, applied through the
    /// SetSingleCommandText overload that takes that text. FindTrajectories passes the helper's
    /// table-creation text and falls back to the helper's CreateTable when this returns false.
    /// </summary>
    protected bool EnsureQueryPreparedForText(
        FbCommand command,
        Guid dbId,
        ArchiveQuery prepared,
        string sql)
    {
        bool result = false;

        lock (busyDbsLocker)
        {
            if (!ids.ContainsKey(dbId))
            {
                ids.Add(dbId, new List<string>());
            }
            if (ids[dbId].Contains(sql))
            {
                result = true;
            }
        }

        if (!result && prepared.SetSingleCommandText(command, sql))
        {
            lock (busyDbsLocker)
            {
                ids[dbId].Add(sql);
            }

            result = true;
        }

        return result;
    }

    /// <summary>
    /// Reports whether a database file can be used and remembers successes in busyFiles. For
    /// embedded or local storage the test is File.Exists. Otherwise a connection is opened and
    /// closed, followed by the optional ConnectionCheckDelay sleep. A cached path returns true with
    /// no file or connection check, so the file is still reported ready until RemoveDatabaseState
    /// removes its path from the list.
    /// </summary>
    private bool CheckDbFile(string file)
    {
        bool fileIsReady;
        if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
        {
            fileIsReady = false;

            lock (this.busyDbsLocker)
            {
                if (this.busyFiles.Contains(file))
                {
                    fileIsReady = true;
                }
            }

            // The File.Exists check runs outside the lock. The add checks membership again, so two
            // threads passing here at once store the path only once.
            if (!fileIsReady && File.Exists(file))
            {
                fileIsReady = true;
                lock (this.busyDbsLocker)
                {
                    if (!this.busyFiles.Contains(file))
                    {
                        this.busyFiles.Add(file);
                    }
                }
            }

            return fileIsReady;
        }

        fileIsReady = false;
        lock (this.busyDbsLocker)
        {
            if (this.busyFiles.Contains(file))
            {
                fileIsReady = true;
            }
        }

        if (!fileIsReady)
        {
            bool connectedFlag = false;
            // Any failure to open, including the generic exception OpenConnection throws after its
            // retries, just leaves the file not ready. Nothing is logged on this path.
            try
            {
                using (this.OpenDatabase(file))
                {
                }

                if (ArchiveDbManagerBase.ConnectionCheckDelay > 0)
                {
                    Thread.Sleep(ArchiveDbManagerBase.ConnectionCheckDelay);
                }
                connectedFlag = true;
            }
            catch(Exception)
            {
            }

            if (connectedFlag)
            {
                fileIsReady = true;
                lock (this.busyDbsLocker)
                {
                    if (!this.busyFiles.Contains(file))
                    {
                        this.busyFiles.Add(file);
                    }
                }
            }
        }

        return fileIsReady;
    }

    /// <summary>
    /// For embedded or local storage it creates the parent directory when missing, since only then
    /// is the path on this machine. It then creates the database through
    /// FbConnection.CreateDatabase with a 16384-byte page size, forced writes on and overwrite off,
    /// and reports success through IsDatabaseAccessible. Any exception is logged and gives false.
    /// </summary>
    public bool CreateDatabase(string file)
    {
        try
        {
            if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
            {
                if (!Directory.Exists(Path.GetDirectoryName(file)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                }
            }

            FbConnection.CreateDatabase(
                this.BuildConnectionString(file), 16384, true, false);

            return this.IsDatabaseAccessible(file);

        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Не удалось создать БД : " + file);
            return false;
        }
    }

    /// <summary>
    /// For embedded or local storage only the file's existence counts. Otherwise a full
    /// open-and-close through OpenDatabase is attempted, with its retries and the optional delay. A
    /// failure is logged and returns false.
    /// </summary>
    public bool IsDatabaseAccessible(string file)
    {
        if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
        {
            return File.Exists(file);
        }

        try
        {
            using (this.OpenDatabase(file))
            {
            }

            if (ArchiveDbManagerBase.ConnectionCheckDelay > 0)
            {
                Thread.Sleep(ArchiveDbManagerBase.ConnectionCheckDelay);
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "arofgofgo");
        }

        return false;
    }

    /// <summary>
    /// Runs the same tests as IsDatabaseAccessible, but the File.Exists check also sits inside the
    /// try, so an exception from it is logged and returns false instead of propagating.
    /// </summary>
    public bool IsDatabaseFileAvailable(string file)
    {
        try
        {
            if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
            {
                return File.Exists(file);
            }

            using (this.OpenDatabase(file))
            {
            }

            if (ArchiveDbManagerBase.ConnectionCheckDelay > 0)
            {
                Thread.Sleep(ArchiveDbManagerBase.ConnectionCheckDelay);
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "aroupup");
        }
        return false;
    }

    /// <summary>
    /// Drops a database and, for embedded or local storage, also removes the file. When pooling is
    /// on, pools are cleared first so no pooled connection keeps the database open during the drop;
    /// a failure there is only logged. The drop itself uses a non-pooled connection string.
    /// </summary>
    public bool DeleteDatabase(string file)
    {
        try
        {
            if (config.FirebirdConfig.Pooling)
            {
                FbConnection.ClearAllPools();
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "adfkdlogpgf");
        }

        try
        {
            // A remote database always gets a drop request, since its file cannot be checked
            // locally. A local one gets it only when the file exists.
            if ((!config.FirebirdConfig.IsEmbedded &&
                 !config.FirebirdConfig.IsLocalDatabaseStorage) ||
                File.Exists(file))
            {
                FbConnection.DropDatabase(this.BuildConnectionString(file, false));
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "ardr");
            // For a remote database a failed drop is final. For local storage the code falls
            // through and tries to delete the file directly.
            if (!config.FirebirdConfig.IsEmbedded && !config.FirebirdConfig.IsLocalDatabaseStorage)
            {
                return false;
            }
        }

        // The remote drop succeeded, and there is no local file to check.
        if (!config.FirebirdConfig.IsEmbedded && !config.FirebirdConfig.IsLocalDatabaseStorage)
        {
            return true;
        }

        if (File.Exists(file))
        {
            File.Delete(file);
        }

        // The local result depends only on whether the file is gone, not on whether the drop
        // succeeded.
        return !File.Exists(file);
    }

    /// <summary>
    /// Сохраняем данные для конкретной таблицы
    /// </summary>
    protected override bool SaveOneTableData(Guid dbId, string dbTableName)
    {
        // Writes the queued items of one table. The first dequeued item must be an ArchiveQuery.
        // Its source database file is resolved and created if needed, its table is set up once,
        // and then the items in the queue at that moment are written in transactions of up to 1001
        // rows. It returns true for an empty queue or a completed write, and false on any setup
        // failure or exception.
        DbTableState prd = null;
        // The table state must exist for this id and name. A miss in either the outer or the inner
        // lookup leaves prd null, and the call is logged and refused.
        if ((writeData.ContainsKey(dbId) && !writeData[dbId].TryGetValue(dbTableName, out prd)) || prd == null)
        {
            Logger.Error("aruyuy " + dbId.ToString("N") + " " + dbTableName);
            return false;
        }

        try
        {
            // The wait time is stamped before the empty-queue check, so an empty queue still
            // counts as serviced.
            prd.TimeWaitingWrite = DateTime.UtcNow;
            if (prd.ItemsQueue.Count < 1)
                return true;
            ArchiveDataLine item = prd.ItemsQueue.Dequeue();
            // Only an ArchiveQuery item is written. Any other item has already been taken off the
            // queue, and the method then ends with false after the try block.
            if (item is ArchiveQuery)
            {
                ArchiveQuery queueItem = item as ArchiveQuery;

                // On the first write for this source id, it finds the drive, builds the file path,
                // and creates the database unless it is already accessible. Both caches get their
                // entry together.
                if (!filesByGuid.ContainsKey(queueItem.SourceDbId))
                {
                    ArchiveLogicDriveConfig archiveDaysInfo = ArchiveDriveRegistry.GetDriveConfig(queueItem.SourceDbId);
                    if (archiveDaysInfo == null)
                    {
                        Logger.Error("arfgdksuw");
                        return false;
                    }
                    string file = ArchiveQuery.GetDatabaseFileFullPath(
                        archiveDaysInfo.ArchiveBaseDirectory, queueItem.SourceDbId, extension);
                    if (!IsDatabaseAccessible(file) && !CreateDatabase(file))
                    {
                        Logger.Error("arrttrtrfgdksuw");
                        return false;
                    }
                    filesByGuid.Add(queueItem.SourceDbId, file);
                    eventTypeIdTablesThatAlreadyCreated.Add(queueItem.SourceDbId, new List<string>());
                }

                int savingStartTick = Environment.TickCount;

                using (FbConnection fbConnection = this.OpenDatabase(this.filesByGuid[queueItem.SourceDbId]))
                {
                    // Table setup runs once per source id and query key. SetSingleCommandText is
                    // tried first; if it fails, SetCreateDatabaseCommand is applied to the same
                    // command and SetSingleCommandText is tried again. A second failure aborts the
                    // write with false.
                    if (!eventTypeIdTablesThatAlreadyCreated[queueItem.SourceDbId]
                        .Contains(queueItem.GetUniqueKey()))
                    {
                        using (FbCommand createTableCommand = new FbCommand("", fbConnection))
                        {
                            if (!queueItem.SetSingleCommandText(createTableCommand))
                            {
                                queueItem.SetCreateDatabaseCommand(createTableCommand);
                            }
                            if (queueItem.SetSingleCommandText(createTableCommand))
                            {
                                eventTypeIdTablesThatAlreadyCreated[queueItem.SourceDbId]
                                    .Add(queueItem.GetUniqueKey());
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }

                    if (!plateTableMigration.EnsurePlateColumn(queueItem, fbConnection, dbId))
                    {
                        return false;
                    }
                    // The total is fixed now: the items still queued plus the one already
                    // dequeued. For example, a queue of 2500 gives 2499 + 1 = 2500, written as
                    // transactions of 1001, 1001 and 498 rows.
                    int itemsCountTotal = prd.ItemsQueue.Count + 1;
                    int itemsAmountCounter = 0;

                    // Statistics are kept per table name and created on the first write.
                    if (!this.writeStats.ContainsKey(dbTableName))
                    {
                        this.writeStats.Add(
                            dbTableName,
                            new WriteStatistics
                            {
                                DbId = dbTableName,
                                RunTick = Environment.TickCount
                            });
                    }

                    // Outer loop, one transaction per pass. When the queue empties, item still
                    // points at the last written row, so the count check against itemsCountTotal
                    // is what ends the loop. A null item, which comes from dequeuing something
                    // that is not an ArchiveQuery, also ends it.
                    do 
                    {
                        int thisTransactionItemsAmount = 0;
                        using (FbTransaction
                            transaction =
                                fbConnection.BeginTransaction())
                        {
                            using (FbCommand insertCommand = new FbCommand("", fbConnection, transaction))
                            {
                                // PrepareCommand sets up the insert once per transaction, and each
                                // item then supplies its values through SetCommandParams on that
                                // command.
                                queueItem.PrepareCommand(insertCommand);
                                do
                                {
                                    queueItem.SetCommandParams(insertCommand);
                                    ++thisTransactionItemsAmount;
                                    ++itemsAmountCounter;
                                    // The loop stops when the queue is empty. Otherwise the next
                                    // item is taken now, and if the bound is reached it is carried
                                    // into the next transaction as queueItem.
                                    if (prd.ItemsQueue.Count <= 0)
                                    {
                                        break;
                                    }
                                    item = prd.ItemsQueue.Dequeue() as ArchiveQuery;
                                    queueItem = item as ArchiveQuery;
                                } while (item != null && thisTransactionItemsAmount <= MAX_ITEMS_AMOUNT);
                            }
                            // Commit happens once per batch. An exception inside a batch leaves
                            // that batch uncommitted, while earlier batches stay committed.
                            transaction.Commit();
                        }

                        // ItemsCounter counts committed transactions, and ItemsSaved counts the
                        // rows in them.
                        this.writeStats[dbTableName].ItemsCounter++;
                        this.writeStats[dbTableName].ItemsSaved += thisTransactionItemsAmount;
                    } while (item != null && itemsAmountCounter < itemsCountTotal);
                }
                // Environment.TickCount is in milliseconds, so TimeSaving adds up the wall time
                // from opening the connection to the last commit.
                this.writeStats[dbTableName].TimeSaving +=
                    Environment.TickCount - savingStartTick;
                return true;
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(
                ex,
                string.Format(
                    "FbDbManager -> SaveOneTableData, dbId={0}, dbTableName={1}",
                    dbId,
                    dbTableName));
        }

        return false;
    }

    /// <summary>
    /// Поиск событий на уровне класса
    /// </summary>
    public override int FindUnifiedLogEvents(
        Guid dbId,
        FindUnifiedLogEventsOptions options,
        out List<CoreEvent> events)
    {
        // Searches the unified log table of one database. Filters are added by column: 0 for time
        // bounds, 1 for channels, 2 for the comment (Like), 3 for categories, 4 for initiator
        // types, 5 for initiators and 7 for event types. Rows are decoded into CoreEvent and the
        // number of events is returned. Exceptions, including thread interruption, end the search
        // with whatever was collected.
        events = new List<CoreEvent>();
        try
        {
            int searchingObjectsNum = options.Limit;
            ArchiveLogicDriveConfig archiveDaysInfo = ArchiveDriveRegistry.GetDriveConfig(dbId);
            if (archiveDaysInfo == null)
            {
                return 0;
            }
            String file = ArchiveQuery.GetDatabaseFileFullPath(archiveDaysInfo.ArchiveBaseDirectory, dbId, this.extension);
            // For embedded or local storage, a file that is not ready means there is nothing to
            // search, so 0 is returned without opening a connection. Remote files are opened
            // directly.
            if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
            {
                if (!this.CheckDbFile(file))
                {
                    return 0;
                }
            }

            using (FbConnection db = this.OpenDatabase(file))
            {
                using (FbCommand command = new FbCommand("", db))
                {
                    RawQueryOptions queryOptions = new RawQueryOptions();

                    ArchiveQuery prd =
                        ArchiveTableCompiler.CompileForUnifiedLogTable(
                            EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[typeof(UnifiedLogEvent).GUID]));

                    // A setup or migration failure ends the search with 0 before any filter is
                    // built.
                    if (!this.EnsureQueryPrepared(command, dbId, prd))
                    {
                        return 0;
                    }

                    if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                    {
                        return 0;
                    }

                    // Any selection whose Nothing flag is set ends the search with 0 before the
                    // query runs.
                    if (options.SelectedChannels.Nothing ||
                        options.SelectedCategories.Nothing ||
                        options.SelectedEventTypes.Nothing ||
                        options.SelectedInitiatorTypes.Nothing ||
                        options.SelectedInitiators.Nothing)
                    {
                        return 0;
                    }

                    // The caller's start time and the configured start from GetConfigStartDateTime
                    // are both added as lower bounds on column 0. When no configured start exists,
                    // a fixed UTC floor is added instead.
                    if (options.StartTime.HasValue != false)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, options.StartTime.Value);
                    }

                    DateTime? configStartDateTime = GetConfigStartDateTime(dbId, ArchiveDriveRegistry, options.SelectedChannels.Items);
                    if (configStartDateTime.HasValue)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, configStartDateTime.Value);
                    }
                    else
                    {
                        queryOptions.AddComparison(
                            0,
                            ArchiveDbDataComparisonTypes.GreaterOrEqualThan,
                            new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                    }
                    if (options.FinishTime.HasValue != false)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.LesserOrEqualThan, options.FinishTime.Value);
                    }
                    RawQueryOptionsHelper.AddComparison<Guid>(queryOptions, 1, ArchiveDbDataComparisonTypes.Equals, options.SelectedChannels);

                    if (!string.IsNullOrEmpty(options.Comment))
                    {
                        queryOptions.AddComparison(2, ArchiveDbDataComparisonTypes.Like, options.Comment);
                    }

                    RawQueryOptionsHelper.AddComparison<EventCategories>(queryOptions, 3, ArchiveDbDataComparisonTypes.Equals, options.SelectedCategories);
                    RawQueryOptionsHelper.AddComparison<EventInitiatorTypes>(queryOptions, 4, ArchiveDbDataComparisonTypes.Equals, options.SelectedInitiatorTypes);
                    RawQueryOptionsHelper.AddComparison<Guid>(queryOptions, 5, ArchiveDbDataComparisonTypes.Equals, options.SelectedInitiators);
                    RawQueryOptionsHelper.AddComparison<Guid>(queryOptions, 7, ArchiveDbDataComparisonTypes.Equals, options.SelectedEventTypes);
                    // Limit is passed to the query only when it is positive. The read loop below
                    // also stops at options.Limit, so a Limit of 0 or less reads no rows and
                    // returns 0.
                    if (options.Limit > 0)
                    {
                        queryOptions.Limit = options.Limit;
                    }

                    // The sort direction on column 0 follows IsSearchFromBegin.
                    queryOptions.AddOrderBy(
                        0,
                        options.IsSearchFromBegin != false);

                    using (FbDataReader reader = prd.PrepareDataReaderForQuery(command, queryOptions))
                    {
                        // searchingObjectsNum counts down from options.Limit and caps the rows
                        // read, even if the query returns more.
                        while (searchingObjectsNum > 0 && 
                               prd.ReadOneRow(reader))
                        {
                            ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);
                            CoreEvent eventPars =
                                EventCompiler.DecompileToEvent(
                                    EventRegistry.Get().EventDescriptions[typeof(UnifiedLogEvent).GUID],
                                    row);
                            events.Add(eventPars);
                            searchingObjectsNum--;
                        }
                    }

                    // When the search does not start from the beginning, the list is reversed, so
                    // its order is the opposite of the order in which rows were read.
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
            // An exception that matches the corruption markers sets the recorded tick before it is
            // logged.
            this.NotifyExceptionForDbRecovery(ex);
            Logger.Exception(ex, string.Format("FbDbManager -> FindUnifiedLogEvents, dbId={0}", dbId));
        }
        return events.Count;
    }
    
    public override int FindSpecialEvents(
        Guid dbId,
        FindSpecialEventsOptions options,
        out List<CoreEvent> events)
    {
        // Searches the table of one chosen event type. Caller-supplied RawQueryOptions address the
        // event's own columns, so their indexes are shifted by 4, past the leading columns this
        // method filters itself: 0 time, 1 channel, 2 comment and 3 category.
        events = new List<CoreEvent>();

        try
        {
            RawQueryOptions queryOptions = options.QueryOptions;
            if (queryOptions == null)
            {
                queryOptions = new RawQueryOptions();
            }
            else
            {
                // A deep copy keeps the index shift and the comparisons added below from changing
                // the caller's options object.
                queryOptions = BinarySerializer.DeepClone<RawQueryOptions>(queryOptions);
            }
        
            int searchingObjectsNum = options.Limit;

            ArchiveLogicDriveConfig archiveDaysInfo = ArchiveDriveRegistry.GetDriveConfig(dbId);
            if (archiveDaysInfo == null)
            {
                return 0;
            }
            String file = ArchiveQuery.GetDatabaseFileFullPath(archiveDaysInfo.ArchiveBaseDirectory, dbId, this.extension);
            if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
            {
                if (!this.CheckDbFile(file))
                {
                    return 0;
                }
            }

            using (FbConnection db = this.OpenDatabase(file))
            {
                using (FbCommand command = new FbCommand("", db))
                {
                    ArchiveQuery prd =
                        ArchiveTableCompiler.CompileForSpecialTable(
                            EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[options.SelectedEventTypeId]));

                    if (!this.EnsureQueryPrepared(command, dbId, prd))
                    {
                        return 0;
                    }

                    if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                    {
                        return 0;
                    }
                    
                    // For example, a caller comparison on column 2 becomes column 6, and an order
                    // on column 0 becomes column 4. Comparisons, the order map and the update map
                    // are all shifted.
                    foreach (List<RawQueryOptionsItem> conditionGroup in queryOptions.Comparisons)
                    {
                        foreach (RawQueryOptionsItem item in conditionGroup)
                        {
                            item.ColIndex += 4;
                        }
                    }

                    Dictionary<int, bool> sorting = new Dictionary<int, bool>();
                    foreach (KeyValuePair<int, bool> order in queryOptions.OrderByMap)
                    {
                        sorting.Add(order.Key + 4, order.Value);
                    }

                    queryOptions.OrderByMap = sorting;

                    Dictionary<int, object> updatings = new Dictionary<int, object>();
                    foreach (KeyValuePair<int, object> order in queryOptions.UpdateMap)
                    {
                        updatings.Add(order.Key + 4, order.Value);
                    }

                    queryOptions.UpdateMap = updatings;

                    List<int> colIndicies = new List<int>();
                    List<ArchiveDbDataComparisonTypes> compTypes = new List<ArchiveDbDataComparisonTypes>();
                    List<Object> values = new List<object>();
                    // All selected channels go into a single AddComparison call on column 1, with
                    // one Equals entry per channel.
                    for (int i = 0; i < options.SelectedChannels.Items.Count; i++)
                    {
                        colIndicies.Add(1);
                        compTypes.Add(ArchiveDbDataComparisonTypes.Equals);
                        values.Add(options.SelectedChannels.Items[i]);
                    }
                    queryOptions.AddComparison(colIndicies, compTypes, values);

                    // An empty event type id ends the search with 0 before the time filters are
                    // added.
                    if (options.SelectedEventTypeId == Guid.Empty)
                    {
                        return 0;
                    }
                    // Time bounds, comment and categories are added as in FindUnifiedLogEvents, on
                    // the unshifted columns 0, 2 and 3.
                    if (options.StartTime.HasValue != false)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, options.StartTime.Value);
                    }
                    DateTime? configStartDateTime = GetConfigStartDateTime(dbId, ArchiveDriveRegistry, options.SelectedChannels.Items);
                    if (configStartDateTime.HasValue)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, configStartDateTime.Value);
                    }
                    else
                    {
                        queryOptions.AddComparison(
                            0,
                            ArchiveDbDataComparisonTypes.GreaterOrEqualThan,
                            new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                    }
                    if (options.FinishTime.HasValue != false)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.LesserOrEqualThan, options.FinishTime.Value);
                    }
                    if (!string.IsNullOrEmpty(options.Comment))
                    {
                        queryOptions.AddComparison(2, ArchiveDbDataComparisonTypes.Like, options.Comment);
                    }
                    RawQueryOptionsHelper.AddComparison<EventCategories>(queryOptions, 3, ArchiveDbDataComparisonTypes.Equals, options.SelectedCategories);
                    if (options.Limit > 0)
                    {
                        queryOptions.Limit = options.Limit;
                    }
                    queryOptions.AddOrderBy(
                        0,
                        options.IsSearchFromBegin != false);

                    using (FbDataReader reader = prd.PrepareDataReaderForQuery(command, queryOptions))
                    {
                        // Rows are decoded with the same event description that compiled the
                        // query, and reading stops after options.Limit rows, so a Limit of 0 or
                        // less yields none.
                        while (searchingObjectsNum > 0 && 
                               prd.ReadOneRow(reader))
                        {
                            ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);
                            CoreEvent eventPars =
                                EventCompiler.DecompileToEvent(
                                    EventRegistry.Get().EventDescriptions[options.SelectedEventTypeId],
                                    row);
                            events.Add(eventPars);
                            searchingObjectsNum--;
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
            this.NotifyExceptionForDbRecovery(ex);
            Logger.Exception(ex, string.Format("FbDbManager -> FindSpecialEvents, dbId={0}", dbId));
        }
        return events.Count;
    }

    /// <summary>
    /// Raises each channel's FromTime to that channel's configured start when FromTime is earlier,
    /// and replaces the entry in the caller's ChannelParams list. For example, a FromTime of 08:00
    /// with a configured start of 09:00 becomes 09:00. A later FromTime, or no configured start,
    /// leaves the entry as it was.
    /// </summary>
    private void ApplyConfigStartTimes(Guid sourceDbId, InteractiveSearchParams parameters)
    {
        for (int index = 0; index < parameters.ChannelParams.Count; index++)
        {
            InteractiveSearchChannelParams param = parameters.ChannelParams[index];

            DateTime? dt = GetConfigStartDateTime(sourceDbId, ArchiveDriveRegistry, new List<Guid> {param.Channel});
            if (dt.HasValue && param.FromTime < dt.Value)
            {
                parameters.ChannelParams[index] = new InteractiveSearchChannelParams
                {
                    FromTime = dt.Value,
                    ToTime = param.ToTime,
                    Channel = param.Channel,
                    StartObject = param.StartObject
                };
            }
        }
    }

    /// <summary>
    /// Поиск движущихся объектов на уровне класса
    /// </summary>
    public override int FindMotionObjects(Guid dbId, InteractiveSearchParams options, out List<FramePartLink> events)
    {
        // With tracker parameters and at least one channel, only the first channel is searched, by
        // trajectories instead of motion objects.
        if (options.TrackerSearchParams != null && options.ChannelParams.Count > 0)
        {
            InteractiveSearchChannelParams param = options.ChannelParams[0];
            return FindTrajectories(dbId, param, options, out events);
        }

        try
        {
            this.AddLogMessageToMotionObjectsSearch("FindMotionObjects start", dbId, options, null);

            // The search runs in two passes on the motion-object table, and SetParameters builds
            // each pass into its own command. The first pass continues after a known start object:
            // rows at exactly a channel's start time whose id is greater than that object's. The
            // second pass takes rows strictly between each channel's start and end time, limited
            // to what the first pass left.
            int searchedObjectsNum = 0;
            events = new List<FramePartLink>(options.objectsNum);

            SearchState state = default(SearchState);
            // Filters are switched on only when they narrow the search. Rect takes x, y, width and
            // height, so the place filter is skipped when place contains the area from 0.01 to 1.0
            // on both axes. The size filters are skipped when both maximums are at least 0.99 or
            // both minimums are at most 0.01.
            state.hasPlaceFilter = !options.place.Contains(new Rect(0.01, 0.01, 0.99, 0.99));
            state.hasMaxSizeFilter = !(options.maxSizeW >= 0.99) || !(options.maxSizeH >= 0.99);
            state.hasMinSizeFilter = !(options.minSizeW <= 0.01) || !(options.minSizeH <= 0.01);
            // searchedObjectsNum is still 0, so remainingCount equals objectsNum, and a request
            // for 0 objects returns 0 at once.
            state.remainingCount = options.objectsNum - searchedObjectsNum;
            if (state.remainingCount == 0)
            {
                return options.objectsNum;
            }
            String file = this.GetDatabaseFileName(dbId);

            if (file == null)
            {
                return 0;
            }

            state.isInterCameraSearch = false;
            // An inter-camera search drops the FIRST limit from the generated SELECT.
            if (options.IndexatorParams != null)
            {
                state.isInterCameraSearch = options.IndexatorParams.IsInterCameraSearch;
            }

            using (FbConnection db = this.OpenDatabase(file))
            using (FbCommand searchCommand = new FbCommand("", db))
            {
                ArchiveQuery prd =
                    ArchiveTableCompiler.CompileForSpecialTable(
                        EventCompiler.CompileDefault(
                            EventRegistry.Get().EventDescriptions[typeof(MotionObjectEvent).GUID]));

                FbCommand command = searchCommand;

                if (!this.EnsureQueryPrepared(command, dbId, prd))
                {
                    return 0;
                }

                if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                {
                    return 0;
                }

                // A configured start over all requested channels must exist, or the search returns
                // 0. Per-channel starts are then applied to the FromTime values the clauses will
                // use.
                List<Guid> cameraIdsWithPars =
                    new List<Guid>(options.ChannelParams.Select(pars => pars.Channel));

                DateTime? configStart = GetConfigStartDateTime(dbId, ArchiveDriveRegistry, cameraIdsWithPars);
                if (!configStart.HasValue)
                {
                    this.AddLogMessageToMotionObjectsSearch("FindMotionObjects minTime=null", dbId, options, null);
                    return 0;
                }
                
                this.ApplyConfigStartTimes(dbId, options);

                int itemsCounter = 0;
                // The first pass uses its own command, so its parameters, named like @starttime0
                // and @srcid0, do not collide with those the second pass adds to searchCommand.
                FbCommand page1Command = new FbCommand("", db);
                using (page1Command)
                {
                    state.isFirstPass = true;
                    state.alreadyFound = 0;
                    // SetParameters returns false here when, for example, no channel has a start
                    // object. The first pass is then skipped and itemsCounter stays 0.
                    if (this.SetParameters(ref page1Command, options, state))
                    {
                        itemsCounter = 0;
                        this.LogCommand(page1Command);
                        ExecuteCommand(page1Command, prd, events, ref itemsCounter);
                        searchedObjectsNum += itemsCounter;
                    }
                }

                // alreadyFound shortens the second pass. With objectsNum 100 and 30 rows from the
                // first pass, the second SELECT asks for FIRST 70.
                state.isFirstPass = false;
                state.alreadyFound = itemsCounter;
                // A false result here makes the method return 0, while events keeps any first-pass
                // rows.
                if (!this.SetParameters(ref command, options, state))
                {
                    return 0;
                }

                itemsCounter = 0;
                this.LogCommand(command);
                ExecuteCommand(command, prd, events, ref itemsCounter);
                searchedObjectsNum += itemsCounter;

                Logger.Message("запрос выполнен");
            }

            this.AddLogMessageToMotionObjectsSearch(
                "FindMotionObjects selected = " + searchedObjectsNum, 
                dbId, 
                options, 
                null);
            Logger.Message("извлечено " + searchedObjectsNum + " объектов");
            return searchedObjectsNum;
        }
        catch (Exception ex)
        {
            this.NotifyExceptionForDbRecovery(ex);
            this.AddLogMessageToMotionObjectsSearch("FindMotionObjects exception", dbId, options, ex);
            Logger.Exception(ex, "Ошибка при поиске движущихся объектов.");
            // On failure the out list is set to null rather than left empty.
            events = null;
            return 0;
        }
    }

    private bool SetParameters(
        ref FbCommand command,
        InteractiveSearchParams options,
        SearchState state)
    {
        // Builds one pass's SELECT into command.CommandText and adds its parameters. Here result
        // means the index table is joined. It becomes true with acceleration and a non-empty
        // SearchIndexes list, or when the desired class is Human, and it then picks the column
        // prefix for the channel clauses, DISTINCT and ORDER BY. It returns false when
        // acceleration has no indexes or when no channel yields a clause.
        bool result = false;
        string channelParts = "";
        if (options.UseAcceleration)
        {
            IndexatorSearchParams searchIndxsPars = options.IndexatorParams;
            if (searchIndxsPars.SearchIndexes == null || searchIndxsPars.SearchIndexes.Count == 0)
            {
                return false;
            }

            foreach (int searchIndx in searchIndxsPars.SearchIndexes)
            {
                // Invariant culture keeps the index list as plain digits for the IN clause, and
                // the trailing comma is removed below. For example, indexes 3 and 7 give "3,7".
                channelParts = channelParts + searchIndx.ToString((IFormatProvider)CultureInfo.InvariantCulture) + ",";
            }
            if (channelParts.Length > 0)
            {
                channelParts = channelParts.Remove(channelParts.Length - 1, 1);
            }
            result = true;
        }

        PossibleClasses desiredClass = PossibleClasses.Undefined;
        if (options.IndexatorParams != null)
        {
            desiredClass = options.IndexatorParams.GetDesiredClass();
            // Only the Human class leads to the index join; any other class is treated as
            // Undefined.
            if (desiredClass != PossibleClasses.Human)
            {
                desiredClass = PossibleClasses.Undefined;
            }
        }
        if (desiredClass == PossibleClasses.Human)
        {
            result = true;
        }

        // The channel clauses add their parameters to the command before its text is set. With the
        // join they refer to columns through the mi. prefix.
        string channelPart = this.GetChannelPart(options, command.Parameters, result ? "mi." : "mo.", state.isFirstPass);

        if (channelPart == null)
        {
            return false;
        }

        // Example: two channels, no join, remainingCount 100 and alreadyFound 30 give SELECT FIRST
        // 70 mo.* FROM the motion table mo WHERE 1=1 AND (channel 0 clause OR channel 1 clause),
        // then any filters, then ORDER BY mo.timestmp, mo.id. The place filter keeps rows whose l,
        // t, r, b box overlaps the requested rectangle. Joined queries have no ORDER BY.
        command.CommandText =
            $"SELECT {(state.remainingCount > 0 && !state.isInterCameraSearch ? "FIRST " + (state.remainingCount - state.alreadyFound) : "")}" +
            $" {(result && !options.UseAcceleration ? "DISTINCT" : "")}" +
            $" mo.* FROM {EventRegistry.Get().EventDescriptions[typeof(MotionObjectEvent).GUID].DatabaseName} mo" +
            $" {(result ? ", " + EventRegistry.Get().EventDescriptions[typeof(MotionObjectIndexesEvent).GUID].DatabaseName + " mi" : "")}" +
            $" WHERE 1=1  AND ({channelPart}) " +
            $" {(result ? "AND mo.id = mi.moid" : "")}" +
            $" {(options.loadIndexes ? " AND data IS NOT NULL " : "")}" +
            $" {(state.hasPlaceFilter ? " AND @r >= l AND @b >= t AND @l <= r AND @t <= b " : "")}" +
            $" {(state.hasMaxSizeFilter ? " AND ((r - l) <= @maxW) AND ((b - t) <= @maxH) " : "")}" +
            $" {(state.hasMinSizeFilter ? " AND ((r - l) >= @minW) AND ((b - t) >= @minH) " : "")}" +
            $" {(options.proportionMax.HasValue ? " AND ((b - t) / (r - l)) <= @maxProportion " : "")}" +
            $" {(options.proportionMin.HasValue ? " AND ((b - t) / (r - l)) >= @minProportion " : "")}" +
            $" {(options.UseAcceleration ? "AND mi.searchIndex IN (" + channelParts + ")" : "")}" +
            $" {(result ? "" : "ORDER BY mo.timestmp, mo.id")};";
        // Filter parameters are added only when the matching condition was written into the text,
        // so every named parameter has a placeholder.
        if (state.hasPlaceFilter)
        {
            command.Parameters.AddWithValue("@r", options.place.Right);
            command.Parameters.AddWithValue("@b", options.place.Bottom);
            command.Parameters.AddWithValue("@l", options.place.Left);
            command.Parameters.AddWithValue("@t", options.place.Top);
        }
        if (state.hasMaxSizeFilter)
        {
            command.Parameters.AddWithValue("@maxW", options.maxSizeW);
            command.Parameters.AddWithValue("@maxH", options.maxSizeH);
        }
        if (state.hasMinSizeFilter)
        {
            command.Parameters.AddWithValue("@minW", options.minSizeW);
            command.Parameters.AddWithValue("@minH", options.minSizeH);
        }
        if (options.proportionMax.HasValue)
        {
            command.Parameters.AddWithValue("@maxProportion", options.proportionMax.Value);
        }
        if (options.proportionMin.HasValue)
        {
            command.Parameters.AddWithValue("@minProportion", options.proportionMin.Value);
        }
        return true;
    }

    private void LogCommand(FbCommand command)
    {
        // Writes the command text to the log, followed by one "name = value" line per parameter.
        FbParameter[] parameters = new FbParameter[command.Parameters.Count];
        command.Parameters.CopyTo(parameters, 0);
        string p = parameters.Aggregate(
            "",
            (current, param) =>
                current + (param.ParameterName + " = " + param.Value + Environment.NewLine));
        Logger.Message(command.CommandText + Environment.NewLine + p);
    }

    /// <summary>
    /// Поиск траекторий
    /// </summary>
    private int FindTrajectories(
        Guid dbId,
        InteractiveSearchChannelParams pars,
        InteractiveSearchParams options,
        out List<FramePartLink> events)
    {
        try
        {
            // Searches the track elements of one channel. The event type, the table-creation text
            // and the query text come from ChannelSearchHelper, which is chosen by whether
            // IndexatorParams is present.
            events = new List<FramePartLink>(options.objectsNum);
            // events is new, so numLeft equals objectsNum, and a request for 0 objects returns 0
            // immediately.
            int numLeft = options.objectsNum - events.Count;
            if (numLeft == 0)
            {
                return options.objectsNum;
            }

            string file = this.GetDatabaseFileName(dbId);

            if (file == null)
            {
                return 0;
            }

            using (FbConnection db = this.OpenDatabase(file))
            {
                using (FbCommand command = new FbCommand("", db))
                {
                    ChannelSearchHelper searchHelper = ChannelSearchHelper.Create(options.IndexatorParams != null);

                    ArchiveQuery prd =
                        ArchiveTableCompiler.CompileForSpecialTable(
                            EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[searchHelper.EventTypeId]));

                    if (!this.EnsureQueryPrepared(command, dbId, prd))
                    {
                        return 0;
                    }

                    if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                    {
                        return 0;
                    }

                    // When the helper's creation text cannot be applied through the cache, the
                    // helper creates the table itself.
                    if (!this.EnsureQueryPreparedForText(command, dbId, prd, searchHelper.CreateTableCommandText))
                    {
                        searchHelper.CreateTable(command, dbId, prd);
                    }

                    List<Guid> cameraIds = new List<Guid> { pars.Channel };
                    // A missing configured start for the channel means no search; the value itself
                    // is not used as a bound here.
                    if (!GetConfigStartDateTime(dbId, ArchiveDriveRegistry, cameraIds).HasValue)
                    {
                        return 0;
                    }

                    // The query starts from the channel's FromTime and is bound to the channel
                    // through @srcid. Every returned row is read, with no count cap here.
                    command.CommandText = searchHelper.BuildTrajectoryQuery(options, pars.FromTime);

                    command.Parameters.AddWithValue("@srcid", pars.Channel);
                    using (FbDataReader reader = command.ExecuteReader())
                    {
                        while (prd.ReadOneRow(reader))
                        {
                            ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);
                            CoreEvent evt =
                                EventCompiler.DecompileToEvent(
                                    EventRegistry.Get().EventDescriptions[searchHelper.EventTypeId],
                                    row);

                            TrackElementEvent trackElement = (TrackElementEvent)evt.RawEvent;
                            // The code treats X and Y as the centre of the box and shifts by half
                            // the size: X 0.5 with width 0.2 gives a left edge of 0.4.
                            Rect rect = new Rect(trackElement.XIface - trackElement.WIface / 2, trackElement.YIface - trackElement.HIface / 2, trackElement.WIface, trackElement.HIface);
                            // No archive frame position is known here, so the link gets the
                            // position bytes for an empty file id and position -1.
                            events.Add(new FramePartLink(
                                trackElement.ID,
                                evt.ChannelId,
                                ((RawEvent)trackElement).EventTime,
                                ArchivePos.GetBytesFromPos(Guid.Empty, -1L),
                                rect,
                                searchHelper.GetIndexFromEvent(trackElement)));
                        }
                    }
                }
            }

            return events.Count;
        }
        catch (Exception ex)
        {
            this.NotifyExceptionForDbRecovery(ex);
            Logger.Exception(ex, "Ошибка при поиске движущихся объектов по траекториям.");
            events = null;
            return 0;
        }
    }

    private string GetChannelPart(
        InteractiveSearchParams options,
        FbParameterCollection parameters,
        string prefix,
        bool bFastEmptySearching)
    {
        // Joins the clauses of all channels with OR and skips empty ones. It returns null when no
        // channel gives a clause, which SetParameters turns into false. Each channel's index
        // becomes the suffix of its parameter names, so channel 2 uses @srcid2, @starttime2 and
        // @endtime2.
        string fullClausule = null;

        int parIndex = 0;

        foreach (InteractiveSearchChannelParams pars in options.ChannelParams)
        {
            string clausule = GetClauseForFindMotionDetect(
                parIndex,
                pars,
                parameters,
                prefix,
                options,
                bFastEmptySearching);
            if (clausule != "")
            {
                if (fullClausule == null)
                {
                    fullClausule = clausule;
                }
                else
                {
                    fullClausule = fullClausule + " OR " + clausule;
                }
            }
            ++parIndex;
        }

        return fullClausule;
    }

    private static string GetClauseForFindMotionDetect(
        int parIndex,
        InteractiveSearchChannelParams pars,
        FbParameterCollection parameters,
        string prefix,
        InteractiveSearchParams options,
        bool bFastEmptySearching)
    {
        // Builds the WHERE fragment for one channel and adds its parameters. In the joined query,
        // rows are matched through the index table's moid column; otherwise through the object's
        // own id.
        Guid channel = pars.Channel;
        Guid startObject = pars.StartObject;
        string fieldEventTypeId = prefix == "mi." ? "moid" : "id";
        string condEq;

        string condSmart = "";

        string result = "";
        // First pass: only a channel with a start object gets a clause, matching rows at exactly
        // FromTime whose id is greater than that object's, so the search continues just after it.
        // Without a start object the clause stays empty.
        if (bFastEmptySearching)
        {
            if (startObject != Guid.Empty)
            {
                condEq = 
                    $" ({prefix}timestmp = @starttime{parIndex} AND {prefix}{fieldEventTypeId} > @startid{parIndex}) ";
                parameters.AddWithValue($"@startid{parIndex}",
                    ArchiveQuery.CompileValue(ArchiveDbDataType.Guid, startObject));
                result =
                    $"({prefix}srcid = @srcid{parIndex} AND {condEq} {condSmart})";
            }
        }
        else
        {
            // Second pass: both time bounds are strict, so rows exactly at FromTime, which the
            // first pass covers, are not returned again.
            result =
                $"({prefix}srcid = @srcid{parIndex} AND {prefix}timestmp > @starttime{parIndex} {condSmart} AND {prefix}timestmp < @endtime{parIndex})";
        }
        // These three parameters are added for every channel, even when its clause is empty, so
        // each command carries a full set for each channel index.
        parameters.AddWithValue($"@starttime{parIndex}",
            ArchiveQuery.CompileValue(ArchiveDbDataType.DateTime, pars.FromTime));
        parameters.AddWithValue($"@endtime{parIndex}",
            ArchiveQuery.CompileValue(ArchiveDbDataType.DateTime, pars.ToTime));
        parameters.AddWithValue($"@srcid{parIndex}",
            ArchiveQuery.CompileValue(ArchiveDbDataType.Guid, channel));

        // With acceleration, an upper time of FromTime plus QueryTimeQuantum is added as
        // @maxTimeToSearch, and the quantum is logged.
        if (options.IndexatorParams != null && options.UseAcceleration)
        {
            var qtq = options.IndexatorParams.QueryTimeQuantum;
            DateTime maxTimeToSearch = pars.FromTime + qtq;
            parameters.AddWithValue(
                "@maxTimeToSearch",
                ArchiveQuery.CompileValue(ArchiveDbDataType.DateTime, maxTimeToSearch)
            );
            Logger.Message(qtq.ToString());
        }
        return result;
    }
    
    private static void ExecuteCommand(
        FbCommand command,
        ArchiveQuery prd,
        List<FramePartLink> events,
        ref int itemsCounter)
    {
        // Reads every row of the command and decodes it as a motion object. It adds a link whose
        // box runs from corner (L,T) to corner (R,B) and which carries the object's Data.
        // itemsCounter grows by one per row, so callers can add up several passes.
        using (FbDataReader reader = command.ExecuteReader())
        {
            while (prd.ReadOneRow(reader))
            {
                ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);
                CoreEvent evt =
                    EventCompiler.DecompileToEvent(
                        EventRegistry.Get().EventDescriptions[typeof(MotionObjectEvent).GUID],
                        row);
                MotionObjectEvent motionObjectEvent =
                    (MotionObjectEvent)evt.RawEvent;
                events.Add(
                    new FramePartLink(motionObjectEvent.Id, evt.ChannelId,
                        ((RawEvent)motionObjectEvent).EventTime, null,
                        new Rect(
                            new Point(
                                motionObjectEvent.L, motionObjectEvent.T),
                            new Point(
                                motionObjectEvent.R, motionObjectEvent.B)),
                        motionObjectEvent.Data));
                ++itemsCounter;
            }
        }
    }

    private string GetDatabaseFileName(Guid dbId)
    {
        // Resolves a database id to its file path. It returns null when no drive config exists or
        // when, for embedded or local storage, CheckDbFile finds the file not ready. Remote paths
        // are returned without a check.
        ArchiveLogicDriveConfig days = ArchiveDriveRegistry.GetDriveConfig(dbId);
        if (days == null)
        {
            return null;
        }

        string file = ArchiveQuery.GetDatabaseFileFullPath(
            days.ArchiveBaseDirectory, dbId, this.extension);

        if (config.FirebirdConfig.IsEmbedded || config.FirebirdConfig.IsLocalDatabaseStorage)
        {
            if (!this.CheckDbFile(file))
            {
                return null;
            }
        }

        return file;
    }

    /// <summary>
    /// Поиск на уровне класса
    /// </summary>
    public override int FindNearestFramePart(
        Guid dbId,
        Guid sourceId,
        Guid destId,
        DateTime dateTime,
        bool searchMotionObjects,
        bool notFastSearch,
        out FramePartLink framePartId)
    {
        framePartId = null;
        
        try
        {
            // Looks up at most one motion object or detected face at exactly dateTime, optionally
            // limited to sourceId. It returns 1 and sets framePartId when a row is found, and
            // otherwise 0 with framePartId null.
            int result = 0;

            string file = this.GetDatabaseFileName(dbId);

            if (file == null)
            {
                return 0;
            }

            using (FbConnection db = this.OpenDatabase(file))
            {
                using (FbCommand command = new FbCommand("", db))
                {
                    RawQueryOptions queryOptions = new RawQueryOptions();

                    ArchiveQuery prd;
                    if (searchMotionObjects)
                    {
                        prd = ArchiveTableCompiler.CompileForSpecialTable(
                            EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[typeof(MotionObjectEvent).GUID]));
                        if (!this.EnsureQueryPrepared(command, dbId, prd))
                        {
                            return 0;
                        }

                        if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        prd =
                            ArchiveTableCompiler.CompileForSpecialTable(EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[typeof(FaceDetectedEvent).GUID]));
                        if (!this.EnsureQueryPrepared(command, dbId, prd))
                        {
                            return 0;
                        }

                        if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                        {
                            return 0;
                        }
                    }

                    // An empty sourceId searches all channels, but the configured start below is
                    // still looked up with that empty id.
                    if (sourceId != Guid.Empty)
                    {
                        queryOptions.AddComparison(1, ArchiveDbDataComparisonTypes.Equals, sourceId);
                    }

                    List<Guid> cameraIds = new List<Guid> { sourceId };
                    DateTime? configStart = GetConfigStartDateTime(dbId, ArchiveDriveRegistry, cameraIds);
                    if (configStart.HasValue)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, configStart.Value);
                    }
                    else
                    {
                        // Without a configured start there is no lower bound to apply, so no
                        // search is made.
                        return 0;
                    }

                    // Column 0, the time column, must equal the given time. Column 8 must be
                    // non-null only when notFastSearch is set.
                    queryOptions.AddComparison(
                        0,
                        ArchiveDbDataComparisonTypes.Equals,
                        dateTime);
                    if (notFastSearch)
                    {
                        queryOptions.AddComparison(
                            8,
                            ArchiveDbDataComparisonTypes.NotEquals,
                            null);
                    }

                    queryOptions.Limit = 1;

                    using (FbDataReader reader = prd.PrepareDataReaderForQuery(command, queryOptions))
                    {
                        if (prd.ReadOneRow(reader))
                        {
                            ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);

                            // The searchMotionObjects flag chooses both the query table and the
                            // event type used for decoding.
                            if (!searchMotionObjects)
                            {
                                CoreEvent evt =
                                    EventCompiler.DecompileToEvent(
                                        EventRegistry.Get().EventDescriptions[typeof(FaceDetectedEvent).GUID],
                                        row);
                                FaceDetectedEvent faceDetectedEvent = (FaceDetectedEvent)evt.RawEvent;
                                framePartId = new FramePartLink(
                                    faceDetectedEvent.Id, 
                                    evt.ChannelId, 
                                    ((RawEvent)faceDetectedEvent).EventTime, 
                                    null, 
                                    new Rect(
                                        new Point(faceDetectedEvent.L, faceDetectedEvent.T),
                                        new Point(faceDetectedEvent.R, faceDetectedEvent.B)), 
                                    null);
                            }
                            else
                            {
                                CoreEvent evt =
                                    EventCompiler.DecompileToEvent(
                                        EventRegistry.Get().EventDescriptions[typeof(MotionObjectEvent).GUID],
                                        row);
                                MotionObjectEvent motionObjectEvent = (MotionObjectEvent)evt.RawEvent;
                                framePartId = new FramePartLink(
                                    motionObjectEvent.Id, 
                                    evt.ChannelId, 
                                    ((RawEvent)motionObjectEvent).EventTime, 
                                    null, 
                                    new Rect(
                                        new Point(motionObjectEvent.L, motionObjectEvent.T),
                                        new Point(motionObjectEvent.R, motionObjectEvent.B)), 
                                    motionObjectEvent.Data);
                            }

                            ++result;
                        }
                    }
                }
            }

            if (result == 0)
            {
                framePartId = null;
            }
            return result;
        }
        catch (Exception ex)
        {
            this.NotifyExceptionForDbRecovery(ex);
            Logger.Exception(ex, "Ошибка при поиске движущихся объектов.");
            framePartId = null;
            return 0;
        }
    }

    public bool FindNearestLink(
        Guid archiveId,
        Guid dbId,
        Guid baseId,
        Guid sourceId,
        DateTime dateTime,
        bool forward,
        FrameTypes frameType,
        out DbLink link)
    {
        // Finds the single stored link closest to dateTime in the chosen direction. Forward takes
        // rows at or after it, otherwise at or before; the same flag sets the sort on column 0,
        // and only the first row is kept. Column 4 must equal the frame type. The start, a missing
        // configured start, a found link and an exception are each written to the
        // ArchiveServerSelects log.
        link = null;
        
        try
        {
            Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                "FindLinkNearest start: srcId={0}, dbId={1}, time={2}, forward={3}, frameType={4}",
                sourceId,
                dbId,
                dateTime.ToString(CultureInfoProvider.FormatForArchiveLogs),
                forward,
                frameType));

            string file = this.GetDatabaseFileName(dbId);
            if (file == null)
            {
                return false;
            }

            using (FbConnection db = this.OpenDatabase(file))
            {
                using (FbCommand command = new FbCommand("", db))
                {
                    RawQueryOptions queryOptions = new RawQueryOptions();

                    ArchiveQuery prd =
                        ArchiveTableCompiler.CompileForSpecialTable(
                            EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[typeof(OldArchiveLinksEvent).GUID]));
                    
                    if (!this.EnsureQueryPrepared(command, dbId, prd))
                    {
                        return false;
                    }
                    
                    if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                    {
                        return false;
                    }

                    if (sourceId != Guid.Empty)
                    {
                        queryOptions.AddComparison(1, ArchiveDbDataComparisonTypes.Equals, sourceId);
                    }

                    List<Guid> cameraIds = new List<Guid> { sourceId };
                    DateTime? configStart = GetConfigStartDateTime(dbId, ArchiveDriveRegistry, cameraIds);
                    if (configStart.HasValue)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, configStart.Value);
                    }
                    else
                    {
                        Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                            "FindLinkNearest minTime=null: srcId={0}, dbId={1}, time={2}, forward={3}, frameType={4}",
                            sourceId,
                            dbId,
                            dateTime.ToString(CultureInfoProvider.FormatForArchiveLogs),
                            forward,
                            frameType));
                        return false;
                    }

                    queryOptions.AddComparison(
                        0,
                        forward ? ArchiveDbDataComparisonTypes.GreaterOrEqualThan : ArchiveDbDataComparisonTypes.LesserOrEqualThan,
                        dateTime);
                    queryOptions.AddComparison(4, ArchiveDbDataComparisonTypes.Equals, (int)frameType);
                    queryOptions.AddOrderBy(0, forward);
                    queryOptions.Limit = 1;

                    using (FbDataReader reader = prd.PrepareDataReaderForQuery(command, queryOptions))
                    {
                        if (prd.ReadOneRow(reader))
                        {
                            ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);
                            CoreEvent evt1 =
                                EventCompiler.DecompileToEvent(
                                    EventRegistry.Get().EventDescriptions[typeof(OldArchiveLinksEvent).GUID],
                                    row);
                            // A row that decodes to another event type gives false, not an
                            // exception.
                            if (!(evt1.RawEvent is OldArchiveLinksEvent evt))
                            {
                                return false;
                            }

                            link = new DbLink(evt1.ChannelId, evt1.RawEvent.EventTime, evt.FileId, evt.FilePos);
                            Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                                "FindLinkNearest found link: srcId={0}, dbId={1}, time={2}, forward={3}, frameType={4}",
                                sourceId,
                                dbId,
                                dateTime.ToString(CultureInfoProvider.FormatForArchiveLogs),
                                forward,
                                frameType));
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            this.NotifyExceptionForDbRecovery(ex);
            Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                "FindLinkNearest exception: srcId={0}, dbId={1}, time={2}, forward={3}, frameType={4}",
                sourceId,
                dbId,
                dateTime.ToString(CultureInfoProvider.FormatForArchiveLogs),
                forward,
                frameType));
            Logger.GetLogger("ArchiveServerSelects").LogException(ex, "FindLinkNearest exception");
            Logger.Exception(ex, "");
            link = null;
            return false;
        }
    }

    public int FindLinks(
        Guid archiveId,
        Guid dbId,
        Guid baseId,
        Guid sourceId,
        DateTime dateTime,
        bool forward,
        int implicatedAmountOverride,
        FrameTypes frameType,
        out List<DbLink> links)
    {
        // Runs the same query as FindNearestLink but returns up to implicatedAmountOverride links,
        // or 1 when that is 0 or less. Every exit returns links.Count, so early exits give 0 and
        // an exception gives the count read so far.
        links = new List<DbLink>();
        try
        {
            Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                "FindLinks start: srcId={0}, dbId={1}, time={2}, forward={3}, limit={4}, frameType={5}",
                sourceId,
                dbId,
                dateTime.ToString(CultureInfoProvider.FormatForArchiveLogs),
                forward,
                implicatedAmountOverride,
                frameType));

            string file = this.GetDatabaseFileName(dbId);
            if (file == null)
            {
                return links.Count;
            }

            using (FbConnection db = this.OpenDatabase(file))
            {
                using (FbCommand command = new FbCommand("", db))
                {
                    RawQueryOptions queryOptions = new RawQueryOptions();

                    ArchiveQuery prd =
                        ArchiveTableCompiler.CompileForSpecialTable(
                            EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[typeof(OldArchiveLinksEvent).GUID]));

                    if (!this.EnsureQueryPrepared(command, dbId, prd))
                    {
                        return links.Count;
                    }

                    if (sourceId != Guid.Empty)
                    {
                        queryOptions.AddComparison(1, ArchiveDbDataComparisonTypes.Equals, sourceId);
                    }

                    List<Guid> cameraIds = new List<Guid> { sourceId };
                    DateTime? configStart = GetConfigStartDateTime(dbId, ArchiveDriveRegistry, cameraIds);
                    if (configStart.HasValue)
                    {
                        queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, configStart.Value);
                    }
                    else
                    {
                        Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                            "FindLinks minTime=null: srcId={0}, dbId={1}, time={2}, forward={3}, frameType={4}",
                            sourceId,
                            dbId,
                            dateTime.ToString(CultureInfoProvider.FormatForArchiveLogs),
                            forward,
                            frameType));
                        return links.Count;
                    }

                    queryOptions.AddComparison(
                        0,
                        forward ? ArchiveDbDataComparisonTypes.GreaterOrEqualThan : ArchiveDbDataComparisonTypes.LesserOrEqualThan,
                        dateTime);
                    queryOptions.AddComparison(4, ArchiveDbDataComparisonTypes.Equals, (int)frameType);
                    queryOptions.AddOrderBy(0, forward);
                    queryOptions.Limit = implicatedAmountOverride > 0 ? implicatedAmountOverride : 1;

                    using (FbDataReader reader = prd.PrepareDataReaderForQuery(command, queryOptions))
                    {
                        while (prd.ReadOneRow(reader))
                        {
                            ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);
                            CoreEvent evt1 =
                                EventCompiler.DecompileToEvent(
                                    EventRegistry.Get().EventDescriptions[typeof(OldArchiveLinksEvent).GUID],
                                    row);
                            // Rows that do not decode as link events are skipped, and reading goes
                            // on.
                            if (!(evt1.RawEvent is OldArchiveLinksEvent evt))
                            {
                                continue;
                            }

                            links.Add(new DbLink(evt1.ChannelId, evt1.RawEvent.EventTime, evt.FileId, evt.FilePos));
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this.NotifyExceptionForDbRecovery(ex);
            Logger.GetLogger("ArchiveServerSelects").LogException(ex, string.Format(
                "FindLinks exception start: srcId={0}, dbId={1}, time={2}, forward={3}, limit={4}, frameType={5}",
                sourceId,
                dbId,
                dateTime.ToString(CultureInfoProvider.FormatForArchiveLogs),
                forward,
                implicatedAmountOverride,
                frameType.ToString()));
        }

        return links.Count;
    }

    public int FindFragments(
        Guid archiveId,
        Guid dbId,
        Guid baseId,
        Guid sourceId,
        DateTime from,
        DateTime to,
        int maxObjectsNum,
        out VideoFragment[] vf)
    {
        // Returns recorded fragments for a source between from and to. A fragment matches when its
        // column 5 is at or after from and its column 0 is at or before to, in ascending column 0
        // order. Each fragment becomes a VideoFragment running from its start link to its end
        // link.
        vf = null;
        try
        {
            Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                "FindFragments start: srcId={0}, dbId={1}, from={2}, to={3}, maxObjectsNum={4}",
                sourceId,
                dbId,
                from.ToString(CultureInfoProvider.FormatForArchiveLogs),
                to.ToString(CultureInfoProvider.FormatForArchiveLogs),
                maxObjectsNum));

            int selectedEventsCounter = 0;
            List<VideoFragment> resultList = new List<VideoFragment>(128);
            // num equals maxObjectsNum. A value of 0 returns an empty array and 0, a positive
            // value becomes the query limit, and a negative value removes the limit.
            int num = maxObjectsNum - selectedEventsCounter;
            if (num == 0)
            {
                vf = resultList.ToArray();
                return maxObjectsNum;
            }

            string file = this.GetDatabaseFileName(dbId);

            if (file == null)
            {
                return 0;
            }

            using (FbConnection db = this.OpenDatabase(file))
            {
                using (FbCommand command = new FbCommand("", db))
                {
                    RawQueryOptions queryOptions = new RawQueryOptions();

                    ArchiveQuery prd =
                        ArchiveTableCompiler.CompileForSpecialTable(
                            EventCompiler.CompileDefault(
                                EventRegistry.Get().EventDescriptions[typeof(OldArchiveFragmentsEvent).GUID]));

                    if (!this.EnsureQueryPrepared(command, dbId, prd))
                    {
                        return 0;
                    }
                    if (!plateTableMigration.EnsurePlateColumn(prd, db, dbId))
                    {
                        return 0;
                    }

                    if (sourceId != Guid.Empty)
                    {
                        queryOptions.AddComparison(1, ArchiveDbDataComparisonTypes.Equals, sourceId);
                    }

                    List<Guid> cameraIds = new List<Guid> { sourceId };
                    DateTime? configStart = GetConfigStartDateTime(dbId, ArchiveDriveRegistry, cameraIds);
                    if (configStart.HasValue)
                    {
                        queryOptions.AddComparison(
                            0,
                            ArchiveDbDataComparisonTypes.GreaterOrEqualThan,
                            configStart.Value);
                    }
                    else
                    {
                        Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                            "FindFragments minTime=null: srcId={0}, dbId={1}, from={2}, to={3}, maxObjectsNum={4}",
                            sourceId,
                            dbId,
                            from.ToString(CultureInfoProvider.FormatForArchiveLogs),
                            to.ToString(CultureInfoProvider.FormatForArchiveLogs),
                            maxObjectsNum));
                        return 0;
                    }

                    queryOptions.AddComparison(5, ArchiveDbDataComparisonTypes.GreaterOrEqualThan, from);
                    queryOptions.AddComparison(0, ArchiveDbDataComparisonTypes.LesserOrEqualThan, to);
                    queryOptions.AddOrderBy(0, true);
                    if (num > 0)
                    {
                        queryOptions.Limit = num;
                    }
                    else
                    {
                        queryOptions.Limit = null;
                    }

                    using (FbDataReader reader = prd.PrepareDataReaderForQuery(command, queryOptions))
                    {
                        while (prd.ReadOneRow(reader))
                        {
                            ArchiveDataLine row = ArchiveTableCompiler.ToArchiveData(prd);
                            CoreEvent evt1 =
                                EventCompiler.DecompileToEvent(
                                    EventRegistry.Get().EventDescriptions[typeof(OldArchiveFragmentsEvent).GUID],
                                    row);
                            if (!(evt1.RawEvent is OldArchiveFragmentsEvent evt))
                            {
                                continue;
                            }

                            // The start and end frame links pack the file id and position into
                            // bytes with ArchivePos.GetBytesFromPos, and every fragment is marked
                            // Complete.
                            resultList.Add(
                                new VideoFragment(
                                    evt.Id, new FrameLink(
                                        evt1.ChannelId, ((RawEvent)evt).EventTime,
                                        ArchivePos.GetBytesFromPos(evt.FileId, evt.FilePos)), new FrameLink(
                                        evt1.ChannelId, evt.Endtimestmp,
                                        ArchivePos.GetBytesFromPos(evt.Endfileid, evt.Endfilepos)),
                                    FragmentTypes.Complete));
                            ++selectedEventsCounter;
                        }
                    }
                }
            }

            // vf is null when nothing was found, and otherwise an array of the found fragments.
            if (selectedEventsCounter == maxObjectsNum)
            {
                vf = resultList.ToArray();
            }
            else if (selectedEventsCounter == 0)
            {
                vf = null;
            }
            else
            {
                vf = resultList.ToArray();
            }

            Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                "FindFragments selected = {5}: srcId={0}, dbId={1}, from={2}, tp={3}, maxObjectsNum={4}",
                sourceId,
                dbId,
                from.ToString(CultureInfoProvider.FormatForArchiveLogs),
                to.ToString(CultureInfoProvider.FormatForArchiveLogs),
                maxObjectsNum, selectedEventsCounter));
            return selectedEventsCounter;
        }
        catch (Exception ex)
        {
            this.NotifyExceptionForDbRecovery(ex);
            Logger.GetLogger("ArchiveServerSelects").LogInfo(string.Format(
                "FindFragments exception: srcId={0}, dbId={1}, from={2}, tp={3}, maxObjectsNum={4}",
                sourceId,
                dbId,
                from.ToString(CultureInfoProvider.FormatForArchiveLogs),
                to.ToString(CultureInfoProvider.FormatForArchiveLogs),
                maxObjectsNum));
            Logger.GetLogger("ArchiveServerSelects").LogException(ex, "FindFragments exception");
            Logger.Exception(ex, "");
            vf = null;
            return 0;
        }
    }

    protected override void RemoveDatabaseState(
        string currentDateDbPath, 
        Guid dateDatabaseKeyMapping)
    {
        // Forgets every cache entry for one database id and its file path, then drops the
        // database. The path is rebuilt from currentDateDbPath with GetDatabaseFileFullPath.
        // Clearing first makes a later write check or create the file and its tables again instead
        // of relying on old entries.
        if (filesByGuid.ContainsKey(dateDatabaseKeyMapping))
        {
            this.filesByGuid.Remove(dateDatabaseKeyMapping);
        }
        if (eventTypeIdTablesThatAlreadyCreated.ContainsKey(dateDatabaseKeyMapping))
        {
            this.eventTypeIdTablesThatAlreadyCreated.Remove(dateDatabaseKeyMapping);
        }

        lock (busyDbsLocker)
        {
            if (ids.ContainsKey(dateDatabaseKeyMapping))
            {
                ids.Remove(dateDatabaseKeyMapping);
            }
            if (busyFiles.Contains(ArchiveQuery.GetDatabaseFileFullPath(currentDateDbPath, dateDatabaseKeyMapping, this.extension)))
            {
                busyFiles.Remove(ArchiveQuery.GetDatabaseFileFullPath(currentDateDbPath, dateDatabaseKeyMapping, this.extension));
            }
        }

        this.DeleteDatabase(ArchiveQuery.GetDatabaseFileFullPath(currentDateDbPath, dateDatabaseKeyMapping, this.extension));
    }

    private static DateTime? GetConfigStartDateTime(Guid cameraId, IArchiveService server, IEnumerable<Guid> cameraIds)
    {
        // Computes the earliest time a search may use. The first argument goes to GetMinTime. For
        // each id in cameraIds, the video and audio archive file start times are combined with
        // DateBounds.CompareAndGetMax, and so are the results across ids. When no id gives a
        // value, the range's overall file start is used. The last step combines that with the
        // GetMinTime result. Callers treat null as no data and return early.
        DateTime? result = server.GetMinTime(cameraId);

        ArchiveTimeRange timeRange = ArchiveServices.Get().GetTimeRange();

        DateTime? maxFileTime = null;

        foreach (Guid id in cameraIds)
        {
            DateTime? fileTime = DateBounds.CompareAndGetMax(
                timeRange.GetFileMinTime(id, ArchiveTypes.Archive, MediaTypes.Video),
                timeRange.GetFileMinTime(id, ArchiveTypes.Archive, MediaTypes.Audio));

            maxFileTime = DateBounds.CompareAndGetMax(maxFileTime, fileTime);
        }

        if (!maxFileTime.HasValue)
        {
            maxFileTime = timeRange.GetFileMinTime();
        }

        return DateBounds.CompareAndGetMax(result, maxFileTime);
    }

    private void NotifyExceptionForDbRecovery(Exception ex)
    {
        // Only FbException counts. If its full text contains either of two markers,
        // ResultLastOperationFault is set to the current tick, and ResetLastFailure later sets it
        // back to 0.
        if (!(ex is FbException))
        {
            return;
        }
        string message = ex.ToString();
        if (message.Contains("0x80004005") || message.Contains("corrupt"))
        {
            this.ResultLastOperationFault = Environment.TickCount;
        }
    }
    #endregion

    /// <summary>
    /// Per-pass settings for SetParameters, passed by value. The three filter flags decide which
    /// conditions and parameters are emitted, remainingCount minus alreadyFound becomes the FIRST
    /// limit unless isInterCameraSearch is set, and isFirstPass selects the continuation clauses.
    /// </summary>
    public struct SearchState
    {
        public bool hasPlaceFilter;
        public bool hasMaxSizeFilter;
        public bool hasMinSizeFilter;
        public int remainingCount;
        public bool isFirstPass;
        public int alreadyFound;
        public bool isInterCameraSearch;
    }
}
