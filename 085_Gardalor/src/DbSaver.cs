using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

/// <summary>
/// Абстрактный класс для работы с БД записи в архив.
/// </summary>
public abstract class DbSaver
{
    #region Абстрактные функции

    /// <summary>
    /// Удаление таблицы.
    /// </summary>
    /// <param name="name">Имя таблицы.</param>
    /// <param name="dbId">Id БД.</param>
    protected abstract void DropTable(string name, Guid dbId);

    /// <summary>
    /// Сохранение накопленных данных таблицы в БД.
    /// </summary>
    /// <param name="dbId">Id БД.</param>
    /// <param name="name">Имя таблицы.</param>
    /// <returns>True - сохранение успешно.</returns>
    protected abstract bool TrySaveTable(Guid dbId, string name);

    #endregion

    #region Переопределяемые в потомках функции для работы с различными типами БД.

    /// <summary>
    /// Получить список событий.
    /// </summary>
    /// <param name="dbId">Идентификатор БД.</param>
    /// <param name="options">Фильтры для событий.</param>
    /// <param name="events">Полученные события.</param>
    public abstract int FindUnifiedLogEvents(Guid dbId, FindUnifiedLogEventsOptions options, out List<CoreEvent> events);

    /// <summary>
    /// Получить список специальных событий.
    /// </summary>
    /// <param name="dbId">Идентификатор БД.</param>
    /// <param name="options">Фильтры для событий.</param>
    /// <param name="events">Полученные события.</param>
    public abstract int FindSpecialEvents(Guid dbId, FindSpecialEventsOptions options, out List<CoreEvent> events);

    /// <summary>
    /// Сделать запрос к БД для поиска в интерактивном режиме.
    /// Получить только FramePartLink.
    /// </summary>
    /// <param name="dbId">Идентификатор БД.</param>
    /// <param name="searchParams">Параметры для поиска.</param>
    /// <param name="links">Найденные линки на кадры.</param>
    public abstract int FindFrameParts(Guid dbId, InteractiveSearchParams searchParams, out List<FramePartLink> links);

    /// <summary>
    /// Сделать запрос к БД для поиска в интерактивном режиме.
    /// Получить только FramePartLink.
    /// </summary>
    /// <param name="dbId">Идентификатор БД.</param>
    /// <param name="searchParams">Параметры для поиска.</param>
    /// <param name="links">Найденные линки на кадры.</param>
    public abstract int FindFramePartsArray(Guid dbId, InteractiveSearchParams searchParams, out FramePartLink[] links);

    /// <summary>
    /// Получить ближайший линк на кадр.
    /// </summary>
    /// <param name="dbId">Идентификатор БД.</param>
    /// <param name="cameraId">Идентификатор камеры.</param>
    /// <param name="rtProviderId">RTP id.</param>
    /// <param name="time">Искомое время.</param>
    /// <param name="nextOrBack">Направление поиска.</param>
    /// <param name="returnNext">Признак возврата кадра с равным временем.</param>
    /// <param name="link">Возвращаемый link.</param>
    public abstract int FindNearestFramePart(Guid dbId, Guid cameraId, Guid rtProviderId, DateTime time, bool nextOrBack, bool returnNext, out FramePartLink link);

    #endregion

    #region Общие поля.

    /// <summary>
    /// Количество записей, ожидающих сохранения в БД.
    /// </summary>
    public int PendingDataCount
    {
        get
        {
            // Read without a lock, so the count is only a snapshot taken while the writer thread
            // may be dequeuing.
            return queueData.Count;
        }
    }

    /// <summary>
    /// Очередь записей которые надо сохранить в БД.
    /// </summary>
    private readonly DataQueue<ArchiveItem> queueData = new DataQueue<ArchiveItem>(4096, false, false);

    /// <summary>
    /// Очередь команд для потока записи в БД.
    /// </summary>
    private readonly DataQueue<DbCommand> queueCommand = new DataQueue<DbCommand>(512, false, false);

    /// <summary>
    /// Накопленные данные (Id БД - имя таблицы - данные).
    /// </summary>
    protected Dictionary<Guid, Dictionary<string, TableBatch>> Batches = new Dictionary<Guid, Dictionary<string, TableBatch>>();

    /// <summary>
    /// Рабочий поток этого класса.
    /// </summary>
    private Thread thread;

    /// <summary>
    /// Если=true - то поток заканчивает свою работу.
    /// </summary>
    private volatile bool finished = false;

    /// <summary>
    /// Архив, которому принадлежит этот экземпляр.
    /// </summary>
    protected IArchiveMaintenance DbConnection;

    /// <summary>
    /// Имя, используемое при диагностике.
    /// </summary>
    protected string DatabaseName;

    /// <summary>
    /// Tick of the last statistics dump; Save logs and resets Statistics once at least 60 s have
    /// elapsed since it.
    /// </summary>
    private int statisticsTick;
    /// <summary>
    /// Consecutive failed saves; the third one in a row sets WriteFailed to true and restarts the
    /// count.
    /// </summary>
    private int failCount;
    /// <summary>
    /// Consecutive successful saves; the third one in a row sets WriteFailed to false and restarts
    /// the count.
    /// </summary>
    private int successCount;

    /// <summary>
    /// Время (TickCount) последней записи в БД.
    /// </summary>
    protected int LastWriteTick;

    /// <summary>
    /// Признак ошибок записи в БД.
    /// null - состояние не определено.
    /// </summary>
    private bool? pingSuccessLsat = null;

    /// <summary>
    /// Задержка между попытками записи, мс.
    /// </summary>
    public static int RetryDelayMs = 30;

    /// <summary>
    /// Если прошло больше указанного кол-ва секунд от последнего сохранения - то сохраняем в БД.
    /// </summary>
    public double FlushIntervalSeconds = 10;

    /// <summary>
    /// Per-name counters that Save logs once a minute and then zeroes; LastResetTick lets the log
    /// show how long each window lasted.
    /// </summary>
    public class SaveStatistics
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public string Name;

        /// <summary>
        /// Количество сохранений.
        /// </summary>
        public int SaveCount;

        /// <summary>
        /// Количество транзакций.
        /// </summary>
        public int TransactionCount;

        /// <summary>
        /// Время сохранения.
        /// </summary>
        public int SaveTime;

        /// <summary>
        /// Предыдущее время вывода статистики.
        /// </summary>
        public int LastResetTick;
    }

    /// <summary>
    /// Статистика.
    /// </summary>
    public Dictionary<string, SaveStatistics> Statistics = new Dictionary<string, SaveStatistics>();

    #endregion

    #region ctor

    protected DbSaver(IArchiveMaintenance archive, string databaseName)
    {
        DbConnection = archive;
        DatabaseName = databaseName;
    }

    #endregion

    #region Работа с полями.

    /// <summary>
    /// Добавить данные к сохранению в БД.
    /// </summary>
    /// <param name="carrier">данные к сохранению.</param>
    public void EnqueueData(ArchiveItem carrier)
    {
        queueData.Enqueue(carrier);
    }

    /// <summary>
    /// Добавить команду в очередь обработки в потоке менеджера.
    /// </summary>
    /// <param name="cmdBase">команда.</param>
    public void EnqueueCommand(DbCommand cmdBase)
    {
        queueCommand.Enqueue(cmdBase);
    }

    /// <summary>
    /// Добавляет в очередь команду сохранения.
    /// Дожидается обработки команды или истечения таймаута. 
    /// </summary>
    /// <param name="timeout">Таймаут.</param>
    /// <returns>True - если команда обработана до истечения таймаута.</returns>
    public bool Flush(int timeout)
    {
        // The event is set only after the writer thread has processed the command; if the thread
        // is stopped or never started, WaitOne simply times out.
        ManualResetEvent mre = new ManualResetEvent(false);
        queueCommand.Enqueue(new FlushCommand(mre));
        return mre.WaitOne(timeout);
    }

    /// <summary>
    /// Добавляет в очередь команду сохранения.
    /// Вызывающая сторона должна дожидаться срабатывания возвращаемого события.
    /// </summary>
    /// <returns>Событие, которое срабатывает после обработки команды.</returns>
    public ManualResetEvent Flush()
    {
        // Nothing here waits, so the caller owns the event and must wait on it and dispose it.
        ManualResetEvent mre = new ManualResetEvent(false);
        queueCommand.Enqueue(new FlushCommand(mre));
        return mre;
    }

    /// <summary>
    /// Запуск потока.
    /// </summary>
    public void Start()
    {
        // Cleared before the thread check so that a restart after RequestStop runs the loop again.
        finished = false;
        try
        {
            if (thread == null)
            {
                thread = new Thread(SaveLoop)
                {
                    Name = string.Format("Save2Db ({0})", DatabaseName),
                    IsBackground = true
                };
                thread.Start();
            }
            else if (!thread.IsAlive)
            {
                thread = new Thread(SaveLoop)
                {
                    Name = string.Format("Save2Db ({0})", DatabaseName),
                    IsBackground = true
                };
                thread.Start();
            }
        }
        catch (DatabaseException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Marks the saver stopped so an unstarted state is not reported as running.
            finished = true;
            throw new DatabaseException("Не удалось запустить менеджер для работы с Postgres.", e);
        }
    }

    /// <summary>
    /// Остановка потока.
    /// </summary>
    public void RequestStop()
    {
        finished = true;
    }

    /// <summary>
    /// Остановка потока с ожиданием.
    /// </summary>
    /// <param name="timeout">Таймаут.</param>
    /// <returns>True - поток завершился до истечения таймаута.</returns>
    public bool Stop(int timeout)
    {
        // The loop notices the flag only between iterations, which can take up to 500 ms of
        // waiting for data plus the time the saves take.
        finished = true;
        bool ok = true;
        if (thread != null)
        {
            ok = thread.Join(timeout);
            // The reference is kept when Join times out, so a later Start reuses the running
            // thread instead of creating a second one.
            if (ok)
            {
                thread = null;
            }
        }
        return ok;
    }

    /// <summary>
    /// Признак ошибок записи в БД.
    /// true - запись не удаётся, false - запись успешна, null - состояние не определено.
    /// </summary>
    public bool? WriteFailed
    {
        get
        {
            lock (this)
            {
                return pingSuccessLsat;
            }
        }

        set
        {
            lock (this)
            {
                pingSuccessLsat = value;
            }
        }
    }

    /// <summary>
    /// True - последняя запись в БД была менее 5 минут назад.
    /// </summary>
    public bool? IsStalled
    {
        get
        {
            lock (this)
            {
                // A zero tick means nothing has been written yet. The result is true only while
                // the last write happened less than 300000 ms (5 min) ago.
                if (LastWriteTick > 0 && !ArchiveUtils.IsElapsed(LastWriteTick, 300000))
                    return true;
            }

            return false;
        }
    }
    #endregion

    #region Внутренние функции.

    /// <summary>
    /// Сохранение в БД.
    /// </summary>
    protected void SaveLoop()
    {
        try
        {
            // Starts the first statistics window when the thread starts.
            statisticsTick = Environment.TickCount;

            while (!finished)
            {
                try
                {
                    #region Обработка команд.

                    // All pending commands are handled before the next data item, so a flush also
                    // covers items that were batched earlier.
                    if (queueCommand.Count > 0)
                    {
                        DbCommand cmdBase;
                        do
                        {
                            cmdBase = queueCommand.Dequeue();
                            if (cmdBase != null)
                            {
                                if (cmdBase is FlushCommand)
                                {
                                    // The forced save runs before the event is set, so a waiter in
                                    // Flush returns only after TrySaveTable has been attempted for
                                    // every batch.
                                    Save(true);

                                    FlushCommand syncWait = cmdBase as FlushCommand;
                                    if (syncWait.DoneEvent != null)
                                    {
                                        syncWait.DoneEvent.Set();
                                    }
                                }
                                else if (cmdBase is CacheKey)
                                {
                                    // Removes every batch pending for this database, not only the
                                    // named table, so that items queued for a dropped table are
                                    // not written later.
                                    if (Batches.ContainsKey((cmdBase as CacheKey).DbId))
                                    {
                                        Batches.Remove((cmdBase as CacheKey).DbId);
                                    }

                                    DropTable((cmdBase as CacheKey).TableName, (cmdBase as CacheKey).DbId);
                                }
                            }
                        }
                        while (cmdBase != null && queueCommand.Count > 0);
                    }

                    #endregion

                    // The 500 ms wait keeps the loop turning, so timed saves and the stop flag are
                    // checked even when no data arrives.
                    ArchiveItem carrier = queueData.Dequeue(500);
                    if (carrier != null)
                    {
                        if (!Batches.ContainsKey(carrier.DbId))
                        {
                            // Batches are created lazily for each database id and table name, and
                            // all of them are touched only on this thread.
                            Batches.Add(carrier.DbId, new Dictionary<string, TableBatch>(64));
                        }

                        if (!Batches[carrier.DbId].ContainsKey(carrier.GetTableName()))
                        {
                            TableBatch frames = new TableBatch(4096);
                            // A fresh batch is reset before use so its LastSaveTime starts a new
                            // flush interval.
                            frames.Reset();
                            Batches[carrier.DbId].Add(carrier.GetTableName(), frames);
                        }

                        Batches[carrier.DbId][carrier.GetTableName()].Add(carrier);
                    }

                    // Runs on every pass; Save itself decides per batch whether the interval has
                    // elapsed or the batch is large enough.
                    Save(false);
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogError(ex, "Ошибка при сохранении данных в БД.");
                }
            }

            try
            {
                // After a stop the write state is reported as unknown rather than as the last
                // result.
                WriteFailed = null;

                // Commands that arrived before the stop are still carried out, so Flush waiters
                // are released and pending drops are applied.
                if (queueCommand.Count > 0)
                {
                    DbCommand cmdBase;
                    do
                    {
                        cmdBase = queueCommand.Dequeue();
                        if (cmdBase != null)
                        {
                            if (cmdBase is FlushCommand)
                            {
                                Save(true);

                                FlushCommand syncWait = cmdBase as FlushCommand;
                                if (syncWait.DoneEvent != null)
                                {
                                    syncWait.DoneEvent.Set();
                                }
                            }
                            else if (cmdBase is CacheKey)
                            {
                                if (Batches.ContainsKey((cmdBase as CacheKey).DbId))
                                {
                                    Batches.Remove((cmdBase as CacheKey).DbId);
                                }

                                DropTable((cmdBase as CacheKey).TableName, (cmdBase as CacheKey).DbId);
                            }
                        }
                    }
                    while (cmdBase != null && queueCommand.Count > 0);
                }

                // Caps the drain at twice the queue length seen at stop, so producers that keep
                // enqueuing cannot hold the thread here forever.
                int maxCnt = queueData.Count * 2;
                int i = 0;

                ArchiveItem carrier = queueData.Dequeue();
                while (carrier != null && i < maxCnt)
                {
                    try
                    {
                        if (!Batches.ContainsKey(carrier.DbId))
                        {
                            Batches.Add(carrier.DbId, new Dictionary<string, TableBatch>(64));
                        }

                        if (!Batches[carrier.DbId].ContainsKey(carrier.GetTableName()))
                        {
                            TableBatch frames = new TableBatch(4096);
                            frames.Reset();
                            Batches[carrier.DbId].Add(carrier.GetTableName(), frames);
                        }

                        Batches[carrier.DbId][carrier.GetTableName()].Add(carrier);
                    }
                    catch (Exception ex)
                    {
                        ArchiveLog.LogError(ex, "Ошибка при сохранении данных в БД.");
                    }

                    i++;
                    carrier = queueData.Dequeue();
                }

                // One final forced save writes everything drained above.
                Save(true);
            }
            catch (Exception ex)
            {
                ArchiveLog.LogError(ex, "Ошибка при завершении потока, занимающегося сохранением данных в БД.");
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogError(ex, "");
        }
    }

    /// <summary>
    /// Сохранение в БД.
    /// </summary>
    /// <param name="force">Сохранять независимо от времени последнего сохранения.</param>
    private void Save(bool force)
    {
        // Batches is changed only on this thread, so enumerating it here cannot be disturbed by a
        // concurrent change.
        foreach (Guid dbId in Batches.Keys)
        {
            foreach (string name in Batches[dbId].Keys)
            {
                TableBatch batch = Batches[dbId][name];

                // Skip the batch when it is not forced and the interval has not elapsed, or when
                // it is empty, unless it holds more than 500 items. Example: a batch of 600 items
                // is saved at once, but a batch of 100 waits for FlushIntervalSeconds.
                if (!force && !((DateTime.UtcNow - batch.LastSaveTime).TotalSeconds > FlushIntervalSeconds)
                    || batch.Count <= 0)
                {
                    if (batch.Count <= 500)
                    {
                        continue;
                    }
                }

                // One failure is retried once after RetryDelayMs. If the retry also fails, the
                // batch is discarded.
                if (!TrySaveTable(dbId, name))
                {
                    successCount = 0;
                    failCount++;
                    if (failCount > 2)
                    {
                        WriteFailed = true;
                        failCount = 0;
                    }

                    if (RetryDelayMs > 0)
                    {
                        Thread.Sleep(RetryDelayMs);
                    }

                    if (!TrySaveTable(dbId, name))
                    {
                        successCount = 0;
                        failCount++;
                        if (failCount > 2)
                        {
                            WriteFailed = true;
                            failCount = 0;
                        }

                        // The data is dropped so that a failing table does not grow without bound;
                        // only a diagnostics line records the loss.
                        batch.Reset();

                        ArchiveLog.WriteDiagnostics("arrtrrt " + dbId.ToString("N") + " " + name);
                    }
                    else
                    {
                        failCount = 0;
                        successCount++;
                        if (successCount > 2)
                        {
                            WriteFailed = false;
                            successCount = 0;
                        }

                        // The pause after each successful save spaces out writes across tables.
                        if (RetryDelayMs > 0)
                        {
                            Thread.Sleep(RetryDelayMs);
                        }
                    }
                }
                else
                {
                    failCount = 0;
                    successCount++;
                    if (successCount > 2)
                    {
                        WriteFailed = false;
                        successCount = 0;
                    }

                    if (RetryDelayMs > 0)
                    {
                        Thread.Sleep(RetryDelayMs);
                    }
                }

                // Checked once per table, inside the loop, so the dump happens after the save that
                // crosses the 60 s mark.
                if (ArchiveUtils.IsElapsed(statisticsTick, 60 * 1000))
                {
                    try
                    {
                        IMcLogger logger = ArchiveLog.GetLogger("ArchiveDb");

                        string str = string.Empty;

                        // The tick is taken before the entries are formatted, so every entry's
                        // duration is measured against the same moment.
                        statisticsTick = Environment.TickCount;
                        foreach (KeyValuePair<string, SaveStatistics> kvp in Statistics)
                        {
                            if (!string.IsNullOrEmpty(str))
                            {
                                str += Environment.NewLine;
                            }

                            str += string.Format("{0} saveTime={1} saveCnt={2} transCnt={3} durat={4}",
                                kvp.Value.Name, kvp.Value.SaveTime, kvp.Value.SaveCount, kvp.Value.TransactionCount, statisticsTick - kvp.Value.LastResetTick);

                            kvp.Value.SaveCount = 0;
                            kvp.Value.SaveTime = 0;
                            kvp.Value.TransactionCount = 0;
                            kvp.Value.LastResetTick = statisticsTick;
                        }

                        logger.LogInfo(str);
                    }
                    catch (Exception ex)
                    {
                        ArchiveLog.LogError(ex, "dfkdfkgmdudfuidfkk");
                    }
                }
            }
        }
    }

    #endregion

}
