using CommonTools.DataQueue;
/// <summary>
/// Абстрактный класс, описывающий функциональность механизма сохранения данных в БД.
/// </summary>
public abstract class DbSaverBase
{
    /// <summary>
    /// Событие, генерируемое при возникновении каких-либо критических ошибок при работе с БД.
    /// <para>
    /// Возникновение данного события говорит о том, что, скорее всего, потеряна связь с БД.
    /// </para>
    /// </summary>
    public event WorkerCallback SaveFailed;

    /// <summary>
    /// Концтруктор
    /// </summary>
    /// <param name="dbManager">Парент объекта.</param>
    /// <param name="connectionParams">Имя БД.</param>
    protected DbSaverBase(IArchiveService dbManager, string connectionParams)
    {
        Settings = dbManager;
        DbName = connectionParams;
    }

    /// <summary>
    /// Удаление таблицы архива из БД.
    /// </summary>
    /// <param name="archiveName">Имя архива.</param>
    /// <param name="archiveId">ID архива.</param>
    protected abstract void DeleteTable(string archiveName, System.Guid archiveId);

    /// <summary>
    /// Сохранение накопленных записей таблицы в БД.
    /// </summary>
    /// <param name="archiveId">ID архива.</param>
    /// <param name="tableName">Имя таблицы.</param>
    /// <returns>true - данные сохранены; false - данные не сохранены.</returns>
    protected abstract bool TrySaveTable(System.Guid archiveId, string tableName);

    /// <summary>
    /// Returns an int count and fills the out list; the record buffering below does not use these
    /// search methods.
    /// </summary>
    public abstract int FindUnifiedLogEvents(System.Guid dbId, Gardalor.Archiving.FindUnifiedLogEventsOptions options, out System.Collections.Generic.List<Gardalor.RealTimeFrameProviding.CoreEvent> events);

    public abstract int FindSpecialEvents(System.Guid dbId, Gardalor.Archiving.FindSpecialEventsOptions options, out System.Collections.Generic.List<Gardalor.RealTimeFrameProviding.CoreEvent> events);

    public abstract int FindInteractiveLinks(System.Guid dbId, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams searchParams, out System.Collections.Generic.List<Gardalor.Archiving.FramePartLink> links);

    public abstract int FindInteractiveLinksArray(System.Guid dbId, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams searchParams, out Gardalor.Archiving.FramePartLink[] links);

    public abstract int FindFrameLink(System.Guid dbId, System.Guid sourceId, System.Guid fileId, System.DateTime timestamp, bool forward, bool strict, out Gardalor.Archiving.FramePartLink link);

    /// <summary>
    /// Максимальное время (в секундах) нахождения записей в буфере до сохранения в БД.
    /// </summary>
    public double MaxSaveAgeSeconds = 10;

    /// <summary>
    /// Буферы записей, сгруппированные по id архива и имени таблицы.
    /// <para>
    /// Схема: [id архива] -> [имя таблицы] -> [буфер записей]
    /// </para>
    /// </summary>
    protected System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.Dictionary<string, RecordBuffer>> TableBuffers = new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.Dictionary<string, RecordBuffer>>();

    /// <summary>
    /// Поток, в рамках которого выполняется постоянный цикл, основная задача которого - контроль очереди сообщений и сохранение накопленных записей в БД.
    /// </summary>
    private System.Threading.Thread thread = null;

    /// <summary>
    /// Переменная, сигнализирующая о состоянии механизма сохранения данных в БД (true - остановлен, false - запущен).
    /// </summary>
    private volatile bool isStopped;

    /// <summary>
    /// Родительский сервис архива.
    /// </summary>
    protected readonly IArchiveService Settings;

    /// <summary>
    /// Имя БД.
    /// </summary>
    protected string DbName;

    /// <summary>
    /// Очередь для сохранения записей данных в БД.
    /// </summary>
    private readonly DataQueue<ArchiveDbData> recordQueue = new DataQueue<ArchiveDbData>(4096, false, false);

    /// <summary>
    /// Очередь для команд по переинициализации и синхронизации таблиц БД.
    /// </summary>
    private readonly DataQueue<ContextBase> commandQueue = new DataQueue<ContextBase>(512, false, false);

    /// <summary>
    /// Количество записей, ожидающих в очереди.
    /// </summary>
    public int PendingCount
    {
        get
        {
            return recordQueue.Count;
        }
    }

    /// <summary>
    /// Время последнего вывода статистики сохранений.
    /// </summary>
    private int lastStatsTick;

    /// <summary>
    /// Признак наличия ошибки при сохранении данных в таблицы БД.
    /// <para>
    /// null - состояние не определено;
    /// true - повторяющиеся ошибки при сохранении данных в БД;
    /// false - нет ошибки.
    /// </para>
    /// </summary>
    private System.Nullable<bool> saveHealth = null;

    /// <summary>
    /// Reads and writes go under lock(this), the same monitor that SaveStalled takes, so callers on
    /// other threads see a consistent value.
    /// </summary>
    public System.Nullable<bool> SaveHealth
    {
        get
        {
            lock (this)
                return saveHealth;
        }
        set
        {
            lock (this)
                this.saveHealth = value;
        }
    }

    /// <summary>
    /// Время возникновения последней ошибки при сохранении данных в таблицы БД (основное подключение).
    /// </summary>
    protected int LastActivityTick = 0;

    /// <summary>
    /// Признак проблем при сохранении данных в таблицы БД.
    /// </summary>
    public System.Nullable<bool> SaveStalled
    {
        get
        {
            lock (this)
            {
                // A tick of zero or less counts as no recorded activity; otherwise the state is
                // stalled only while fewer than 300000 ms (5 minutes) have passed since
                // LastActivityTick.
                if ((LastActivityTick <= 0) || (TimeoutChecks.IsTimedOut(LastActivityTick, 300000)))
                    return (System.Nullable<bool>)false;

                // Reading this property raises SaveFailed every time it reports true, and handlers
                // run while the lock on this is held.
                OnSaveFailed();
                return (System.Nullable<bool>)true;
            }
        }
    }


    /// <summary>
    /// Добавление нового события для сохранения в БД,
    /// </summary>
    /// <param name="record"></param>
    public void EnqueueRecord(ArchiveDbData record)
    {
        recordQueue.Enqueue(record);
    }

    /// <summary>
    /// Добавление команды в очередь по переинициализации и синхронизации таблиц БД
    /// </summary>
    /// <param name="command">Команда</param>
    public void EnqueueCommand(ContextBase command)
    {
        commandQueue.Enqueue(command);
    }

    /// <summary>
    /// Метод, для подтверждения сохранения данных в БД.
    /// </summary>
    /// <param name="msecTimeout">Допустимое время ожидания завершения сохранения данных в БД.</param>
    /// <returns>true - данные сохранены в БД; false - данные не сохранены в БД или произошла нештатная ситуация.</returns>
    public bool EnqueueFlushAndWait(int msecTimeout)
    {
        // The command is handled only by the save thread, so if the saver is not running the wait
        // simply times out and returns false.
        System.Threading.ManualResetEvent flushEvent = new System.Threading.ManualResetEvent(false);
        commandQueue.Enqueue(new ResetEventContext(flushEvent));

        // On timeout the event stays queued and may still be set later; the ManualResetEvent is
        // never disposed here.
        return flushEvent.WaitOne(msecTimeout);
    }

    /// <summary>
    /// Метод, для подтверждения сохранения данных в БД.
    /// </summary>
    /// <returns>Событие, устанавливаемое после сохранения данных в БД.</returns>
    public System.Threading.ManualResetEvent EnqueueFlushEvent()
    {
        // The caller owns the returned event and waits on it; it is set only after a forced save
        // of all buffers has run.
        System.Threading.ManualResetEvent evt = new System.Threading.ManualResetEvent(false);
        commandQueue.Enqueue(new ResetEventContext(evt));

        return evt;
    }

    /// <summary>
    /// Запуск механизма сохранения записей данных в БД.
    /// </summary>
    public void Start()
    {
        // Start may be called again after a stop: a still-alive thread object is reused instead of
        // creating a second one, and only a running, non-null thread throws.
        if (!isStopped && (thread != null))
            throw new Gardalor.Archiving.DbManagerAlreadyStartedException();
        // The flag is cleared before the thread starts, so SaveLoop does not exit on its first
        // check.
        isStopped = false;

        try
        {
            if ((thread == null) || !thread.IsAlive)
            {
                thread = new System.Threading.Thread(SaveLoop);
                thread.Name = string.Format("Save2Db ({0})", DbName);
                // As a background thread it does not keep the process alive, and the shutdown
                // flush in SaveLoop runs only if StopAndWait gives it time.
                thread.IsBackground = true;
                thread.Start();
            }
        }
        catch (Gardalor.Archiving.DatabaseException)
        {
            throw;
        }
        catch (System.Exception exc)
        {
            isStopped = true;
            // Failure to create or start the thread puts the flag back to stopped, so a later
            // Start call may retry.
            throw new Gardalor.Archiving.DatabaseException("Не удалось запустить менеджер для работы с Postgres.", exc);
        }
    }

    /// <summary>
    /// Остановка механизма сохранения записей данных в БД.
    /// </summary>
    public void RequestStop()
    {
        isStopped = true;
    }

    /// <summary>
    /// Остановка механизма сохранения записей данных в БД с ожиданием завершения потока.
    /// </summary>
    /// <param name="msecTimeout">Допустимое время блокирования.</param>
    /// <returns>true - поток завершился за отведенное время или не был запущен; false - время ожидания истекло.</returns>
    public bool StopAndWait(int msecTimeout)
    {
        // Only the flag is set; the loop notices it after the current Dequeue wait of up to 500 ms
        // and then runs the final flush.
        isStopped = true;

        bool res = true;
        if (thread != null)
        {
            res = thread.Join(msecTimeout);
            // The reference is cleared only when the thread has finished, so a later Start does not
            // create a second thread while the old one is still running.
            if (res)
                thread = null;
        }

        return res;
    }

    /// <summary>
    /// Метод сохранения всех записей данных в БД.
    /// </summary>
    protected void SaveLoop()
    {
        try
        {
            lastStatsTick = System.Environment.TickCount;
            // Цикл, основная задача которого - контроль очереди сообщений и сохранение записей, соответствующих полученным сообщениям.
            while (!isStopped)
            {
                try
                {
                    #region Обработка событий для сохранения в БД

                    // Объект, содержащий аргументы сообщения для сохранения события в БД.
                    ArchiveDbData record;

                    // Проверка на наличие команд в очереди
                    if (commandQueue.Count > 0)
                    {
                        // Полученная команда из очереди.
                        ContextBase command;

                        // Цикл, проверка всех элементов в очереди, 
                        do
                        {
                            // Получение первого элемента очереди с его удалением из очереди.
                            command = commandQueue.Dequeue();

                            // Команды
                            if (command != null)
                            {
                                // Проверка на то, что сообщение в очереди является командой для сохранения кадров.
                                if (command is ResetEventContext)
                                {
                                    // Buffers are saved before the event is set, so a waiter that
                                    // wakes sees every record buffered up to this point.
                                    SaveAllTablesData(true);
                                    ResetEventContext resetContext = command as ResetEventContext;
                                    if (resetContext.ResetEvent != null)
                                        resetContext.ResetEvent.Set();
                                }
                                // Проверка на то, что сообщение в очереди является командой для сброса копий.
                                else if (command is DeleteArchiveContext)
                                {
                                    // Buffered records for a deleted archive are dropped before
                                    // its table is removed, so later saves do not write to the
                                    // dropped table.
                                    if (TableBuffers.ContainsKey(((DeleteArchiveContext)command).ArchiveId))
                                        TableBuffers.Remove(((DeleteArchiveContext)command).ArchiveId);

                                    DeleteTable(((DeleteArchiveContext)command).ArchiveName, ((DeleteArchiveContext)command).ArchiveId);
                                }
                            }
                        }
                        while ((command != null) && (commandQueue.Count > 0));
                    }

                    // Получение первого элемента очереди с его удалением из очереди.
                    record = recordQueue.Dequeue(500);


                    // Проверка на наличие объекта с новой пачкой данных для сохранения в БД.
                    if (record != null)
                    {
                        // TableBuffers is only touched on this thread, which is why these
                        // dictionaries take no lock.
                        if (!TableBuffers.ContainsKey(record.ArchiveId))
                            TableBuffers.Add(record.ArchiveId, new System.Collections.Generic.Dictionary<string, RecordBuffer>(64));

                        if (!TableBuffers[record.ArchiveId].ContainsKey(record.GetTableName()))
                        {
                            RecordBuffer localQueue = new RecordBuffer(4096);
                            // Reset starts the buffer's age clock, which SaveAllTablesData
                            // compares with MaxSaveAgeSeconds.
                            localQueue.Reset();

                            TableBuffers[record.ArchiveId].Add(record.GetTableName(), localQueue);
                        }
                        TableBuffers[record.ArchiveId][record.GetTableName()].Add(record);
                    }

                    // This runs on every pass, even with no record, so old buffers are saved by
                    // age and not only when a record arrives.
                    SaveAllTablesData(false);

                    #endregion
                }
                catch (System.Exception exc)
                {
                    LoggerFactory.LogError(exc, "Ошибка при сохранении данных в БД.");
                }
            }

            #region Завершение сохранения - Этап1 - Сохранение всех команд из очереди.

            // Обработка всех синхронных команд, сохранения записей, но с учетом переносов из других очередей.
            try
            {
                // Сбрасываем состояние признака на неопределенное состояние.
                SaveHealth = null;

                // Объект, содержащий аргументы сообщения для сохранения события в БД.
                ArchiveDbData record;

                // Проверка на наличие команд в очереди.
                if (commandQueue.Count > 0)
                {
                    // Полученная команда из очереди.
                    ContextBase command;

                    // Цикл, проверка всех элементов в очереди.
                    do
                    {
                        // Получение первого элемента очереди с его удалением из очереди.
                        command = commandQueue.Dequeue();

                        // Команды
                        if (command != null)
                        {
                            // Проверка на то, что сообщение в очереди является командой для сохранения кадров.
                            if (command is ResetEventContext)
                            {
                                SaveAllTablesData(true);
                                ResetEventContext resetContext = command as ResetEventContext;
                                if (resetContext.ResetEvent != null)
                                    resetContext.ResetEvent.Set();
                            }
                            // Проверка на то, что сообщение в очереди является командой для сброса копий.
                            else if (command is DeleteArchiveContext)
                            {
                                if (TableBuffers.ContainsKey(((DeleteArchiveContext)command).ArchiveId))
                                    TableBuffers.Remove(((DeleteArchiveContext)command).ArchiveId);

                                DeleteTable(((DeleteArchiveContext)command).ArchiveName, ((DeleteArchiveContext)command).ArchiveId);
                            }
                        }
                    }
                    while ((command != null) && (commandQueue.Count > 0));
                }

                // Количество обрабатываемых сообщений в очереди.
                int n = recordQueue.Count * 2;
                int i = 0;

                // Получение первого элемента очереди с его удалением из очереди.
                record = (n > 0) ? recordQueue.Dequeue() : null;
                while ((record != null) && (i < n))
                {
                    try
                    {
                        if (!TableBuffers.ContainsKey(record.ArchiveId))
                            TableBuffers.Add(record.ArchiveId, new System.Collections.Generic.Dictionary<string, RecordBuffer>(64));

                        if (!TableBuffers[record.ArchiveId].ContainsKey(record.GetTableName()))
                        {
                            RecordBuffer localQueue = new RecordBuffer(4096);
                            localQueue.Reset();

                            TableBuffers[record.ArchiveId].Add(record.GetTableName(), localQueue);
                        }
                        TableBuffers[record.ArchiveId][record.GetTableName()].Add(record);
                    }
                    catch (System.Exception exc)
                    {
                        LoggerFactory.LogError(exc, "Ошибка при сохранении данных в БД.");
                    }

                    // Увеличение счетчика обработанных сообщений.
                    i++;

                    // Следующий элемент в очереди
                    record = (i < n) ? recordQueue.Dequeue() : null;
                }

                // A forced save writes every non-empty buffer once, whatever its age.
                SaveAllTablesData(true);
            }
            catch (System.Exception exc)
            {
                LoggerFactory.LogError(exc, "Ошибка при завершении потока, занимающегося сохранением данных в БД.");
            }

            #endregion
        }
        catch (System.Exception exc)
        {
            LoggerFactory.LogError(exc, "");
        }
    }

    private int errorCount;

    private int successCount;

    /// <summary>
    /// Сохранение всех ожидающих сохранения записей в БД
    /// </summary>
    /// <param name="force">Сбрасывать ли все записи, независимо от времени последней записи</param>
    private void SaveAllTablesData(System.Boolean force)
    {
        // TableBuffers must not be changed during this loop; TrySaveTable overrides must not add
        // or remove buffers, or the enumerators throw.
        foreach (System.Guid archiveId in TableBuffers.Keys)
            foreach (System.String _Table in TableBuffers[archiveId].Keys)
            {
                // A table is saved when forced or when older than MaxSaveAgeSeconds, and only if
                // non-empty; above 500 records it is saved whatever its age. For example, 12
                // records held for 11 s with the default of 10 s are saved.
                if (((force || ((System.DateTime.UtcNow - TableBuffers[archiveId][_Table].LastResetTime).TotalSeconds > this.MaxSaveAgeSeconds)) && (TableBuffers[archiveId][_Table].Count > 0))
                    || (TableBuffers[archiveId][_Table].Count > 500))
                {
                    // errorCount and successCount are shared by all tables, so three failures in a
                    // row anywhere set SaveHealth to true and raise SaveFailed.
                    if (!TrySaveTable(archiveId, _Table))
                    {
                        successCount = 0;
                        this.errorCount++;

                        if (this.errorCount > 2)
                        {
                            this.SaveHealth = true;
                            this.errorCount = 0;
                            LoggerFactory.LogWarning("SaveAllTablesData.IsErrorInDbSaving_1 " + archiveId.ToString("N") + " " + _Table);
                            OnSaveFailed();
                        }

                        if (RetryDelayMilliseconds > 0)
                            System.Threading.Thread.Sleep(RetryDelayMilliseconds);

                        // This is a single retry after the delay; if it also fails, the buffered
                        // records are dropped below.
                        if (!TrySaveTable(archiveId, _Table))
                        {
                            successCount = 0;
                            this.errorCount++;

                            if (this.errorCount > 2)
                            {
                                this.SaveHealth = true;
                                this.errorCount = 0;
                                LoggerFactory.LogWarning("SaveAllTablesData.IsErrorInDbSaving_2 " + archiveId.ToString("N") + " " + _Table);
                                OnSaveFailed();
                            }

                            // Records are discarded after the second failure, so the buffer cannot
                            // grow without limit while the database is down.
                            TableBuffers[archiveId][_Table].Reset();
                            LoggerFactory.LogWarning("SaveAllTablesData. производим полную очистку очереди " + archiveId.ToString("N") + " " + _Table);
                        }
                        else
                        {
                            this.errorCount = 0;
                            successCount++;

                            // Three successes in a row clear the unhealthy flag; a single success
                            // only resets the error streak.
                            if (successCount > 2)
                            {
                                this.SaveHealth = false;
                                successCount = 0;
                            }

                            if (RetryDelayMilliseconds > 0)
                                System.Threading.Thread.Sleep(RetryDelayMilliseconds);
                        }
                    }
                    else
                    {
                        this.errorCount = 0;
                        successCount++;

                        if (successCount > 2)
                        {
                            this.SaveHealth = false;
                            successCount = 0;
                        }

                        // The delay follows every save, so each saved table adds
                        // RetryDelayMilliseconds to the loop's pass time.
                        if (RetryDelayMilliseconds > 0)
                            System.Threading.Thread.Sleep(RetryDelayMilliseconds);
                    }

                    // Statistics are written at most once every 60000 ms, and only from inside a
                    // save, so they are not logged while nothing is being saved.
                    if (TimeoutChecks.IsTimedOut(lastStatsTick, 60000))
                    {
                        try
                        {
                            Gardalor.IMcLogger logger = LoggerFactory.GetLogger("ArchiveDb");
                            System.String msg = System.String.Empty;
                            // Taking the tick before the loop gives every entry the same reference
                            // point for its durat value and the next reset.
                            lastStatsTick = System.Environment.TickCount;
                            foreach (System.Collections.Generic.KeyValuePair<System.String, SaveStatistics> pair in StatsByTable)
                            {
                                if (!System.String.IsNullOrEmpty(msg))
                                    msg += System.Environment.NewLine;

                                msg += System.String.Format("{0} saveTime={1} saveCnt={2} transCnt={3} durat={4}",
                                    pair.Value.Name, pair.Value.SaveTime, pair.Value.SaveCount, pair.Value.TransactionCount, lastStatsTick - pair.Value.LastReportTick);

                                // Сброс
                                pair.Value.SaveCount = 0;
                                // The counters are reset after each report, so each line covers
                                // only the period since LastReportTick.
                                pair.Value.SaveTime = 0;
                                pair.Value.TransactionCount = 0;

                                pair.Value.LastReportTick = lastStatsTick;
                            }
                            logger.LogInfo(msg);
                        }
                        catch (System.Exception exc)
                        {
                            LoggerFactory.LogError(exc, "dfkdfkgmdudfuidfkk");
                        }
                    }
                }
            }
    }

    /// <summary>
    /// Обработчик на ошибки при работе с БД.
    /// </summary>
    private void OnSaveFailed()
    {
        // The handler is invoked on the caller's thread: the save thread, or whoever reads
        // SaveStalled.
        if (SaveFailed != null)
            SaveFailed();
    }

    #region Время сна перед попыткой записи в БД
    /// <summary>
    /// Время сна перед попыткой записи в БД
    /// </summary>
    public static System.Int32 RetryDelayMilliseconds = 30;
    #endregion
    #region Информация о кол-вах сохранений
    /// <summary>
    /// These are plain mutable fields that the stats report reads and resets on the save thread;
    /// code that fills them from another thread must sync with it.
    /// </summary>
    public class SaveStatistics
    {
        public System.String Name;

        public System.Int32 SaveCount;
        public System.Int32 TransactionCount;
        public System.Int32 SaveTime;
        public System.Int32 LastReportTick;
    }
    /// <summary>
    /// Статистика сохранений по именам подключений.
    /// <para>
    /// Схема: [Имя подключения] -> [Количества сохранений]
    /// </para>
    /// </summary>
    public System.Collections.Generic.Dictionary<System.String, SaveStatistics> StatsByTable = new System.Collections.Generic.Dictionary<System.String, SaveStatistics>();
    #endregion
}
