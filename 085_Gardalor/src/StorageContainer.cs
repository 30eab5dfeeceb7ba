/*
 * Loads, writes and prunes an archive spread over several storage drives. The constructor checks
 * its dependencies and sizes a link cache that all drives share. LoadAchive reads the drives in
 * parallel groups, sorts the recovered file handles by time and registers them in the file cache,
 * the space tracker and Context, then starts the Work loop unless the container is read-only. New
 * files are placed by CreateFileOnAvailableDrive, which picks ordinary drives before emergency
 * ones and orders them by fill time and free space. _driveManagers, keyed by drive id, is the
 * lookup that readers, writers and deletion share, and it is filled only once loading has
 * finished.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HddGuid = ArchiveMediaDescriptionKey; // a stream layer's key (FileKey)
using ArchiveFileHelper = Gardalor.Util.FileHelper; // the drive's channel info file: exists, read, write, delete

internal partial class StorageContainer : ArchiveWriterBase2
{
    public override IArchiveFileIndex Drive
    {
        get { return _filesCache; }
    }

    public override Guid Id
    {
        get { return _containerId; }
    }

    /// <summary>
    /// The base class's MaxAge is answered with the byte portion passed to the constructor as
    /// deleteFilesPortionInBytes.
    /// </summary>
    protected override long MaxAge
    {
        get { return _deleteFilesPortionInBytes; }
    }

    protected override IArchiveCleaner SpaceManager
    {
        get { return _externalArchiveFreeSpaceCleaner; }
    }

    /// <summary>
    /// Uses the Dictionary indexer, so a drive id that LoadAchive did not register throws
    /// KeyNotFoundException; the callers in this class run it inside try blocks.
    /// </summary>
    private ISequenceFilter GetFolderIndexGenerator(Guid driveId)
    {
        return _driveManagers[driveId].FolderIndexGenerator;
    }

    /// <summary>
    /// Создать контейнер
    /// </summary>
    /// <param name="containerId">Идентификатор контейнера</param>
    /// <param name="deleteFilesPortionInBytes">Минимальное количество байт для удаления из архива за одни сутки для обеспечения свободного места</param>
    /// <param name="archiveTailMaxFragmentationInMinutes">Максимальная фрагментация архива (в минутах)</param>
    /// <param name="storageDrives">Список физических дисков, на которых расположены файлы архива</param>
    /// <param name="externalArchiveFreeSpaceCleaner">Объект, ответственных за очистку места для записи архива</param>
    /// <param name="mediaDescriptionsInfo">Класс для сохранения информации о медиа описаниях в файл</param>
    /// <param name="filesCache">Кеш архивных файлов</param>
    /// <param name="drivesAvailability">Класс для отслеживания доступности дисков</param>
    /// <param name="availableSpaceCalculator">Класс для определения свободного места на дисках.</param>
    /// <param name="writeStatisticUpdater">Класс для обновления статистики записи архива.</param>
    /// <param name="filesKeeper">Держатель файлов, он гарантирует чтение заблокированных файлов.</param>
    /// <param name="commonConfigReader">Класс для чтения конфигурационного файла.</param>
    /// <param name="semaphoreOptions">Класс для работы с семафорами для ограничения одновременной записи и воспроизведения.</param>
    /// <param name="writingResultCallbacks">Коллбэки для обновления статусов записи файлов.</param>
    /// <param name="fileLinksCacheMBytes">Размер ОЗУ в мегабайтах, который будет занимать кэш линков архива. 
    /// Требуется для ускорения воспроизведения, когда необходимо часто прыгать по линкам архива, например при аналитике.</param>
    /// <param name="maxParallelTasksForLoadArchive">На сколько потоков разбить загрузку архива. Чем меньше параметр, тем медленней проходит загрузка.</param>
    /// <param name="readonlyMode">Выполнить инициализацию в режиме "только чтение". Внутренние файлы не будут создаваться или удаляться.</param>
    public StorageContainer(
        Guid containerId,
        long deleteFilesPortionInBytes,
        double archiveTailMaxFragmentationInMinutes,
        List<DriveArchiveStore> storageDrives,
        IArchiveCleaner externalArchiveFreeSpaceCleaner,
        IDownloadRegistry mediaDescriptionsInfo,
        IArchiveFileIndex filesCache,
        IDriveAvailability drivesAvailability,
        StorageDriveSelector availableSpaceCalculator,
        IChannelSink writeStatisticUpdater,
        ILinkTable filesKeeper,
        ICommonConfigReader commonConfigReader,
        SemaphoreOptions semaphoreOptions,
        ArchiveCallbacks writingResultCallbacks,
        int fileLinksCacheMBytes,
        int maxParallelTasksForLoadArchive,
        bool readonlyMode = false)
        :
        base(
            drivesAvailability, 
            storageDrives, 
            filesCache, 
            writeStatisticUpdater, 
            filesKeeper, 
            mediaDescriptionsInfo, 
            writingResultCallbacks, 
            readonlyMode)
    {
        // These collections are created before the argument checks. _addedFilesCriticalSection
        // guards _driveManagersCollection while loader tasks add to it, and it guards the copy of
        // _driveManagers taken in CreateFileOnAvailableDrive.
        _driveManagers = new Dictionary<Guid, DriveCacheService>();
        _driveManagersCollection = new List<DriveCacheService>();
        _addedFilesCriticalSection = new object();
        
        // The checks run after the base constructor, so the base class has already received these
        // arguments.
        if (storageDrives == null)
        {
            throw new ArgumentNullException("storageDrives");
        }

        if (externalArchiveFreeSpaceCleaner == null)
        {
            throw new ArgumentNullException("externalArchiveFreeSpaceCleaner");
        }

        if (mediaDescriptionsInfo == null)
        {
            throw new ArgumentNullException("mediaDescriptionsInfo");
        }

        if (filesCache == null)
        {
            throw new ArgumentNullException("filesCache");
        }

        if (drivesAvailability == null)
        {
            throw new ArgumentNullException("drivesAvailability");
        }

        if (availableSpaceCalculator == null)
        {
            throw new ArgumentNullException("availableSpaceCalculator");
        }

        if (writeStatisticUpdater == null)
        {
            throw new ArgumentNullException("writeStatisticUpdater");
        }

        if (commonConfigReader == null)
        {
            throw new ArgumentNullException("commonConfigReader");
        }

        if (semaphoreOptions == null)
        {
            throw new ArgumentNullException("semaphoreOptions");
        }

        // The value is the number of loader groups in CreateFilesLoadingInfo and the divisor of
        // its round-robin, so zero would divide by zero and a negative value would fail as an
        // array size.
        if (maxParallelTasksForLoadArchive <= 0)
        {
            throw new ArgumentOutOfRangeException(string.Format("Количество потоков({0}), отводимых для загрузки архива должно быть положительным", maxParallelTasksForLoadArchive));
        }

        _externalArchiveFreeSpaceCleaner = externalArchiveFreeSpaceCleaner;
        _containerId = containerId;
        _deleteFilesPortionInBytes = deleteFilesPortionInBytes;
        _archiveTailMaxFragmentationInMinutes = archiveTailMaxFragmentationInMinutes;
        // The watcher gets DoShortenAndClose as its action; Work hands it Synchronizers about
        // every 2000 units of the tick counter.
        _descriptionSaver = new PendingDataWatcher(DoShortenAndClose);
        _filesCache = filesCache;
        SpaceTracker = availableSpaceCalculator;
        readLock = new ULocker(semaphoreOptions);
        // _locker is passed to every StreamArchiveWriter this container creates and is disposed in
        // ReleaseResources.
        _locker = BytesMemoryManagerFactory.Create(64L * 1024L * 1024L, 8 * 1024 * 1024);
        _sizeEstimator = new StorageSizeEstimator(new ChannelArchiveModeProvider(commonConfigReader));
        _maxParallelTasksForLoadArchive = maxParallelTasksForLoadArchive;

        // The default cap is 20 * 1024 = 20480 MB on a 64-bit OS and 128 MB otherwise. With
        // fileLinksCacheMBytes at 0, the cap is lowered to a tenth of free RAM. For example, 8 GiB
        // free gives 8589934592 / 1024 / 1024 / 10 = 819 MB, and Min(20480, 819) = 819. If the
        // memory query throws, the default cap stays.
        long fileLinksCacheLimit = Environment.Is64BitOperatingSystem ? 20 * 1024 : 128;
        if (0 == fileLinksCacheMBytes)
        {
            try
            {
                SymeZo.PhysicalMemoryInfo memoryStatus = SymeZo.PlatformAdapterFactory.PlatformAdapter.GetSystemServicesProvider().GetSystemEnvironmentServices().GetMemoryInfo();
                long totalPhysLimitBytes = memoryStatus.TotalPhysical;
                long availablePhysLimitBytes = memoryStatus.AvailablePhysical;
                fileLinksCacheLimit = Math.Min(fileLinksCacheLimit, availablePhysLimitBytes / 1024 / 1024 / 10);

                ArchiveLogs.InfoLogger.LogInfo(string.Format("Размер физической памяти RAM: {0:0.00} Мб", totalPhysLimitBytes / 1024.0 / 1024.0));
                ArchiveLogs.InfoLogger.LogInfo(string.Format("Размер свободной физической памяти RAM: {0:0.00} Мб", availablePhysLimitBytes / 1024.0 / 1024.0));
            }
            catch (Exception ex)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при запросе размера доступной RAM.");
            }
        }
        else
        {
            // A nonzero argument replaces the cap outright and is not compared with the machine's
            // memory.
            fileLinksCacheLimit = fileLinksCacheMBytes;
        }
        
        // Whichever branch ran, the limit never drops below 10 MB.
        fileLinksCacheLimit = Math.Max(fileLinksCacheLimit, 10L);

        // The limit is converted from MB to bytes here; 819 MB becomes 819 * 1024 * 1024. This one
        // cache is passed to every drive's loader and DriveCacheService.
        _localLinksCache = new ArchiveIndexPreloader(filesKeeper, fileLinksCacheLimit * 1024L * 1024L);

        _asyncExecutor = new NamedAsyncExecutor("storage container async files delete executor");
    }

    /// <summary>
    /// The order of steps matters: drives are read in parallel first, the drive lookup is rebuilt
    /// only after every task ends, then all files are added in time order and index recovery
    /// starts. The background Work thread starts last and only when the container is writable.
    /// </summary>
    public override void LoadAchive()
    {
        List<IntPtr> allFiles = new List<IntPtr>();

        // LoadInfoOnStorage appends to this list, so a repeated load would otherwise keep services
        // from the previous run.
        _driveManagersCollection.Clear();

        List<DriveHandleSet>[] fileLoadingInfos = CreateFilesLoadingInfo();

        ArchiveLogs.InfoLogger.LogInfo(string.Format("Создано {0} потоков для загрузки архива", fileLoadingInfos.Length));
        foreach (List<DriveHandleSet> fileLoadingInfo in fileLoadingInfos)
        {
            string driveIds = string.Empty;
            foreach (DriveHandleSet info in fileLoadingInfo)
            {
                driveIds += info.Drive.StorageDrive.StoragePath + Environment.NewLine;
            }

            ArchiveLogs.InfoLogger.LogInfo(string.Format("Следующий набор дисков для загрузки в одном потоке:\n{0}", driveIds));
        }

        List<Task> tasks = new List<Task>();
        foreach (List<DriveHandleSet> fileLoadingInfo in fileLoadingInfos)
        {
            // Each group gets its own long-running task that loads its drives one after another.
            // LoadInfoOnStorage catches its own exceptions, so a failing drive simply has no entry
            // in _driveManagersCollection.
            Task task = new Task(() => 
            {
                foreach (var info in fileLoadingInfo)
                {
                    LoadInfoOnStorage(info, _localLinksCache);
                }
            }, TaskCreationOptions.LongRunning);

            task.Start();
            tasks.Add(task);
        }

        Task.WaitAll(tasks.ToArray());

        // The dictionary is rebuilt only after WaitAll, so no loader task writes to it. Two
        // services with the same DriveId would make Add throw ArgumentException.
        _driveManagers.Clear();
        foreach (DriveCacheService storageDriveManager in _driveManagersCollection)
        {
            _driveManagers.Add(storageDriveManager.StorageDrive.StorageDrive.DriveId, storageDriveManager);
        }

        IPathRegistry processLog = new ExecutionTimeLogger(ArchiveLogs.InfoLogger, true);
        processLog.RegisterPath("Вся информация с жестких дисков прочитана.");

        MemoryCollector.Collect();

        // The handles come from each drive's DriveHandleSet, which LoadInfoOnStorage filled on the
        // loader tasks.
        foreach (List<DriveHandleSet> fileLoadingInfo in fileLoadingInfos)
        {
            foreach (DriveHandleSet info in fileLoadingInfo)
            {
                allFiles.AddRange(info.Handles);
            }
        }

        processLog.RegisterPath(string.Format("Начинаем сортировку архивных файлов, количество файлов : {0}", allFiles.Count));
        // Sorting by time makes the loop below hand files to the cache, the space tracker and
        // Context in chronological order.
        FilePointerSorter.SortByTime(allFiles);
        processLog.UnregisterPath(string.Format("Закончена сортировка архивных файлов, количество файлов : {0}", allFiles.Count));
        processLog.RegisterPath(string.Format("Начинаем добавлять файлы в структуры хранения файлов архива."));

        // The progress and memory-collection step is the square root of the file count. For
        // example, 10,000 files give portions of 100 and about 100 progress lines. Zero files
        // still give a step of 1.
        int portion = Math.Max((int)Math.Sqrt(allFiles.Count), 1);
        int currentCount = 0;
        MemoryCollector.Collect();
        foreach (IntPtr file in allFiles)
        {
            try
            {
                // For each handle, the native header is read and wrapped in an event that goes to
                // _filesCache.RemoveFile. The file's length is charged to its drive in
                // SpaceTracker, and the Context entry for its description is re-registered with
                // the file's policy, this container's id and the label taken from what TryGetEntry
                // returned, whose result flag is not checked.
                ArchiveRecord fileHeader = ArchiveRecord.FromNative(file);
                FileAccessEvent fileEvent = new FileAccessEvent(fileHeader, file);
                _filesCache.RemoveFile(fileEvent);
                SpaceTracker.AddIndex(fileHeader.GetHeader().DriveId, fileHeader.GetVersion().Length);

                StoredRecord storedRecord;
                HddGuid description = fileHeader.GetHeader().Description;
                Context.TryGetEntry(description, out storedRecord);

                StoredRecord newRecord = new StoredRecord(fileHeader.GetVersion().Policy, _containerId, storedRecord.Label, ThinningLayer.Disabled);
                Context.Register(description, newRecord);

                currentCount++;
                if (currentCount >= portion)
                {
                    MemoryCollector.Collect();
                    processLog.UnregisterPath(string.Format("Добавлена следующая порция файлов в структуры архива, файлов добавлено : {0}", currentCount));
                    processLog.RegisterPath(string.Empty);
                    currentCount = 0;
                }
            }
            catch (Exception ex)
            {
                // A file that fails is logged and skipped, and the remaining files are still
                // added.
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при добавлении архивного файла в структуры архива.");
            }
        }

        // RestoreArchiveIndexes starts a background task and returns at once, so recovery of files
        // without an index can overlap with compaction and the Work thread.
        RestoreArchiveIndexes(fileLoadingInfos);
        MemoryCollector.Collect();
        ArchiveLogs.InfoLogger.LogInfo(string.Format("Все файлы добавлены в структуру хранения файлов архива. Файлов добавлено : {0}", allFiles.Count));
        _filesCache.Compact();

        if (IsReadOnly)
        {
            return;
        }

        ThreadWrapper.Run(Work, "StorageContainer");
    }

    /// <summary>
    /// This runs on a loader task. It restores the drive's saved channel state into Context, opens
    /// the drive's archive, records the recovery object and file handles in the DriveHandleSet, and
    /// adds a DriveCacheService for the drive.
    /// </summary>
    private void LoadInfoOnStorage(DriveHandleSet info, IFileLinkUpdater linkUpdater)
    {
        try
        {
            MemoryCollector.Collect();

            LoadLastWorkInfo(info.Drive, Context);

            // The same placeholder sequence filter serves the loader and the drive's
            // DriveCacheService.
            DriveWorkerStarterDummy sequenceFilter = new DriveWorkerStarterDummy(info.Drive);
            ArchiveLoader archiveLoader = new ArchiveLoader(info.Drive, sequenceFilter, LinkTable, linkUpdater, true);

            List<IntPtr> files;
            IndexlessFileRecovery recovery;
            IArchiveWriter archiveWriter = archiveLoader.OpenArchive(linkUpdater, out files, out recovery);
            // RestoreArchiveIndexes later calls RecoverFilesWithoutIndex on this object; if the
            // load fails before this point, Status stays unset and the drive is skipped there.
            info.Status = recovery;
            MemoryCollector.Collect();

            info.Handles.AddRange(files);

            // Links that the writer produces go into the shared cache that every drive uses: the
            // loader made the writer with that cache as its link updater.

            DriveCacheService storageDriveManager = new DriveCacheService(info.Drive, archiveWriter, _localLinksCache, sequenceFilter);
            // Several loader tasks add at once, so the lock keeps the shared list consistent.
            lock (_addedFilesCriticalSection)
            {
                _driveManagersCollection.Add(storageDriveManager);
            }
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, string.Format("Неожидаемая ошибка при загрузке архива с диска {0}", info.Drive.StorageDrive.StoragePath));
        }
        finally
        {
            MemoryCollector.Collect();
        }
    }

    /// <summary>
    /// The base class releases its resources first and the shared memory manager is disposed next.
    /// In writable mode, open writers are then shrunk and closed before each drive's service is
    /// stopped.
    /// </summary>
    public override void ReleaseResources()
    {
        base.ReleaseResources();
        ((IDisposable)_locker).Dispose();

        if (IsReadOnly)
        {
            return;
        }

        DisposeLastWorkAndDescriptionFiles();
        CloseAndShortenFiles();
    }

    /// <summary>
    /// Every drive receives its own copy of the whole Context state, so LoadLastWorkInfo can
    /// restore it from whichever drives load. A drive that fails is logged and the others are still
    /// written.
    /// </summary>
    public override void UpdateDescriptionsFiles()
    {
        if (IsReadOnly)
        {
            return;
        }

        foreach (DriveArchiveStore drive in Drives)
        {
            string path = string.Empty; 
            try
            {
                path = Path.Combine(drive.StorageDrive.StoragePath, LastWorkInfoFileName);
                RecordTable saveWorkInfo = Context.GetCurrentState();
                // The buffer is sized exactly to SerializedSize and the state is written from
                // offset 0.
                byte[] data = new byte[saveWorkInfo.SerializedSize];
                BinarySerializer.Write(saveWorkInfo, data, 0);
                ArchiveFileHelper.WriteAllBytes(path, data);
            }
            catch (Exception e)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(e, string.Format("Не удалось сохранить информационный файл о каналах по пути {0}", path));
            }
        }
    }

    /// <summary>
    /// Only opening the raw stream happens under a readLock cursor, which is the semaphore limit
    /// built from SemaphoreOptions. Success marks the drive available. Any exception, including an
    /// unknown drive id from GetDriveManager, marks it unavailable and returns null, so callers
    /// must handle a null reader.
    /// </summary>
    public override IArchiveSearcher CreateFileReader(FileAccessEvent fileEvent)
    {
        try
        {
            IFrameStream rawFileReader;

            using (readLock.GetCursor())
            {
                rawFileReader = GetDriveManager(fileEvent).StorageDrive.OpenStream(
                    fileEvent.Record.GetHeader());
            }

            IFileLinkLoader linkLoader = this;
            Settings.SetDriveAsAvailable(fileEvent.Record.GetHeader().DriveId);
            return new ArchiveFileReader(rawFileReader, fileEvent, linkLoader, readLock, LinkTable, _driveManagers);
        }
        catch (Exception ex)
        {
            Settings.SetDriveAsUnavailable(fileEvent.Record.GetHeader().DriveId);
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли создать IFileReader.");
            return null;
        }
    }

    /// <summary>
    /// A null result caches nothing. A non-null folder snapshot is stored both in LinkTable under
    /// the file's pointer and in the drive's cached manager.
    /// </summary>
    public override FolderSnapshot LoadFileLinks(FileAccessEvent fileEvent)
    {
        DriveCacheService driveManager = GetDriveManager(fileEvent);
        FolderSnapshot fileLinks = driveManager.LoadFolderIndex(fileEvent, readLock);
        if (fileLinks != null)
        {
            LinkTable.SetLinks(fileEvent.Pointer, fileLinks);
            driveManager.CachedManager.LinkFile(fileEvent, fileLinks);
        }

        return fileLinks;
    }

    /// <summary>
    /// Returns the Kind of the description's stored record. GetMaxMinutesForLockDetection reads its
    /// Y as minutes, and the result flag of TryGetEntry is not checked.
    /// </summary>
    protected override PointD CreateFileWriter(HddGuid description)
    {
        StoredRecord storedRecord;
        Context.TryGetEntry(description, out storedRecord);
        return storedRecord.Kind;
    }

    /// <summary>
    /// The native header is rewritten in place with status Reading while its header and version
    /// stay the same. It is then read again so the event queued to the drive's index generator
    /// carries the new status. If the drive is unknown, the status change stays written and only an
    /// error is logged.
    /// </summary>
    protected override void SetFileStatusReading(FileAccessEvent fileEvent)
    {
        ArchiveRecord fileHeader = ArchiveRecord.FromNative(fileEvent.Pointer);
        ArchiveRecord.WriteNative(fileEvent.Pointer, fileHeader.GetHeader(), FileStatuses.Reading, fileHeader.GetVersion());
        fileHeader = ArchiveRecord.FromNative(fileEvent.Pointer);

        Guid driveId = fileEvent.Record.GetHeader().DriveId;
        DriveCacheService driveManager;
        if (_driveManagers.TryGetValue(driveId, out driveManager))
        {
            driveManager.ArchiveIndexGenerator.QueueFile(new FileAccessEvent(fileHeader, fileEvent.Pointer));
            return;
        }

        ArchiveLogs.ErrorLogger.LogError(string.Format("Не найден диск соответствующий файлу driveId = {0}", driveId));
    }

    /// <summary>
    /// Marks the file WaitingDeletion in its native header; RemoveAddedFiles calls this before
    /// trying each deletion.
    /// </summary>
    protected override void OnFileDeletionScheduled(FileAccessEvent fileEvent)
    {
        ArchiveRecord fileHeader = ArchiveRecord.FromNative(fileEvent.Pointer);
        ArchiveRecord.WriteNative(fileEvent.Pointer, fileHeader.GetHeader(), FileStatuses.WaitingDeletion, fileHeader.GetVersion());
    }

    /// <summary>
    /// The drive lookup is copied under the lock and then filtered by role: Reserve archives go
    /// only to DuplicateDrive drives and every other archive type only to drives that are not
    /// duplicates. Drives that Settings reports unavailable are dropped, and the rest are split
    /// into ordinary and emergency lists.
    /// </summary>
    protected override SessionEntry CreateFileOnAvailableDrive(ArchiveContext context)
    {
        Dictionary<Guid, DriveCacheService> driveManagers = new Dictionary<Guid, DriveCacheService>();
        lock (_addedFilesCriticalSection)
        {
            foreach (var item in _driveManagers)
            {
                ArchiveTypes archiveType = context.Owner.Key.ArchiveKey.ArchiveType;
                if ((archiveType == ArchiveTypes.Reserve && item.Value.StorageDrive.StorageDrive.DuplicateDrive)
                    || (archiveType != ArchiveTypes.Reserve && !item.Value.StorageDrive.StorageDrive.DuplicateDrive))
                {
                    driveManagers.Add(item.Key, item.Value);
                }
            }
        }

        List<DriveArchiveStore> simpleDrives = new List<DriveArchiveStore>();
        List<DriveArchiveStore> emergencyDrives = new List<DriveArchiveStore>();
        foreach (var item in driveManagers)
        {
            DriveArchiveStore drive = item.Value.StorageDrive;
            if (Settings.IsDriveAvailable(drive.StorageDrive.DriveId, true))
            {
                if (drive.StorageDrive.EmergencyDrive)
                {
                    emergencyDrives.Add(drive);
                }
                else
                {
                    simpleDrives.Add(drive);
                }
            }
        }

        // Сначала попробуем создать на обычном диске
        var createdFile = TryCreateFile(context, simpleDrives);
        if (createdFile != null)
        {
            return createdFile;
        }

        // На аварийном диске создадим только в том случае, если не удалось создать на обычных
        createdFile = TryCreateFile(context, emergencyDrives);
        return createdFile;
    }

    /// <summary>
    /// The folder index generator is called for the file's folder key, and then the drive's
    /// TryReadFlag decides the result. On success the event goes to _filesCache.AddFile and its
    /// links leave LinkTable. When fileDeletedNow is set, the length is also released in
    /// SpaceTracker and the file leaves the drive's index. Failures and exceptions return false,
    /// and RemoveAddedFiles keeps those files to retry in its next round.
    /// </summary>
    protected override bool CheckLastFile(FileAccessEvent fileEvent)
    {
        try
        {
            ArchiveRecord fileInfo = fileEvent.Record;
            FolderKey folderKey = new FolderKey(fileInfo.GetHeader().Description, fileInfo.GetHeader().FolderId);
            // Each RegisterPath/UnregisterPath pair brackets one step so the timer can log it
            // under the given label.
            ArchiveTimer processLog = new ArchiveTimer(1500);
            processLog.RegisterPath("");

            ISequenceFilter folderIndexGenerator = GetFolderIndexGenerator(fileInfo.GetHeader().DriveId);
            processLog.UnregisterPath("GetFolderIndexGenerator(file.FileInitializer.DriveId)");

            processLog.RegisterPath("");

            folderIndexGenerator.IsValid(folderKey);
            processLog.UnregisterPath("folderIndexGenerator.TryDeleteFolderIndex(folderIndexInitializer)");
            processLog.RegisterPath("");

            bool fileDeletedNow;
            bool result = GetDriveManager(fileEvent).StorageDrive.TryReadFlag(
                fileInfo.GetHeader(),
                out fileDeletedNow);
            processLog.UnregisterPath("GetDriveManager(file).StorageDrive.TryDeleteFile(file.FileInitializer, out fileDeletedNow)");

            if (result)
            {
                processLog.RegisterPath("");
                _filesCache.AddFile(fileEvent);
                processLog.UnregisterPath("_filesCache.DeleteFile(file);");

                LinkTable.RemoveLinks(fileEvent.Pointer);

                if (fileDeletedNow)
                {
                    SpaceTracker.RemoveIndex(fileInfo.GetHeader().DriveId, fileInfo.GetVersion().Length);
                    processLog.RegisterPath("");
                    GetDriveManager(fileEvent).ArchiveIndexGenerator.DeleteFile(fileEvent);
                    processLog.UnregisterPath("GetDriveManager(file).ArchiveIndexGenerator.DelFileFromIndex(file);");
                }
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при удалении файла.");
            return false;
        }
    }

    /// <summary>
    /// Drives are dealt round-robin into _maxParallelTasksForLoadArchive groups, each with its own
    /// empty handle list. For example, five drives and two groups give drives 0, 2 and 4 to group 0
    /// and drives 1 and 3 to group 1. With more groups than drives, the extra groups stay empty and
    /// their tasks end at once.
    /// </summary>
    private List<DriveHandleSet>[] CreateFilesLoadingInfo()
    {
        List<IntPtr>[] allFiles = new List<IntPtr>[Drives.Count];
        for (int i = 0; i < allFiles.Length; i++)
        {
            allFiles[i] = new List<IntPtr>();
        }

        List<DriveHandleSet>[] result = new List<DriveHandleSet>[_maxParallelTasksForLoadArchive];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = new List<DriveHandleSet>();
        }

        for (int i = 0; i < Drives.Count; i++)
        {
            DriveHandleSet info = new DriveHandleSet(Drives[i], allFiles[i]);
            int driveIndex = i % _maxParallelTasksForLoadArchive;
            result[driveIndex].Add(info);
        }

        return result;
    }

    /// <summary>
    /// The catch covers only creating and starting the task. The task walks every group and calls
    /// recovery for each drive whose Status was set.
    /// </summary>
    private static void RestoreArchiveIndexes(List<DriveHandleSet>[] fileLoadingInfos)
    {
        try
        {
            Task task = new Task(() =>
            {
                foreach (List<DriveHandleSet> fileLoadingInfo in fileLoadingInfos)
                {
                    foreach (DriveHandleSet info in fileLoadingInfo)
                    {
                        if (info.Status != null)
                        {
                            info.Status.RecoverFilesWithoutIndex();
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning);
            task.Start();
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogException(ex, "Ошибка при запуске восстановлении архивных индексов.");
        }
    }

    /// <summary>
    /// Drives are tried in the order GetSortedDrivesByFillFactor gives, with the size estimated for
    /// each drive. The first drive that fails the strict space check triggers one DeleteFilesAsync
    /// request for all candidate drives and a fresh space query. The flag means later drives in the
    /// same call do not queue another request. The first drive on which a file is really created
    /// wins, and null means none worked.
    /// </summary>
    private SessionEntry TryCreateFile(
        ArchiveContext context, 
        List<DriveArchiveStore> drives)
    {
        ArchiveTimer processLog = new ArchiveTimer(1500);
        processLog.RegisterPath("");

        List<DriveArchiveStore> sortedDrives = GetSortedDrivesByFillFactor(drives, context).ToList();
        processLog.UnregisterPath("StorageContainerUtils.GetSortedDrivesByPriorityToCreateFile");

        bool driveInfoUpdated = false;

        foreach (DriveArchiveStore drive in sortedDrives)
        {
            long fileSize = _sizeEstimator.CalculateGap(context, drive);
            ChannelUsage usage = new ChannelUsage(context, fileSize);
            FlaggedValue possibility = SpaceTracker.FindIndex(drive, fileSize);

            // Если памяти недостаточно и необходимо настроить, то проведем обновление статистики по диску
            if (!ArchiveDriveHelper.IsUsable(possibility, false))
            {
                DriveCacheService driveManager = _driveManagers[drive.StorageDrive.DriveId];
                if (!driveInfoUpdated)
                {
                    // DeleteFilesAsync is handed to _asyncExecutor together with the complete
                    // sorted list and this drive's estimated size.
                    _asyncExecutor.ExecuteAsync(() => DeleteFilesAsync(sortedDrives, fileSize));

                    possibility = SpaceTracker.FindIndex(drive, fileSize);
                    driveInfoUpdated = true;
                }
            }

            // A drive is used only if it passes the check that lets a zero position through (true).
            if (ArchiveDriveHelper.IsUsable(possibility, true))
            {
                processLog.RegisterPath("");

                SessionEntry result = TryCreateFileOnDrive(usage, drive.StorageDrive);
                processLog.UnregisterPath("TryCreateFileOnDrive");
                if (result != null)
                {
                    return result;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Получить перечень дисков, отсортированных по коэффициенту заполненности.
    /// Вначале диски, время заполнения которых отстаёт от самого раннего не больше допустимой фрагментации архива,
    /// затем остальные диски.
    /// </summary>
    /// <param name="drives">Изначальный перечень дисков, который будем сортировать.</param>
    /// <param name="context">Информация по текущей записи.</param>
    private IEnumerable<DriveArchiveStore> GetSortedDrivesByFillFactor(List<DriveArchiveStore> drives, ArchiveContext context)
    {
        // In the first pass, the earliest archive time over the given drives is found, with
        // DateTime.MinValue marking it as not yet set, and each drive's time is reported to
        // FileIndex. In the second pass, a drive with an enabled space result and a positive
        // position goes first. Otherwise it goes first only if its time lags the earliest by no
        // more than _archiveTailMaxFragmentationInMinutes.
        ArchiveTimer processLog = new ArchiveTimer(1500);
        processLog.RegisterPath("");

        DateTime min = DateTime.MinValue;
        Dictionary<DriveArchiveStore, DateTime> driveTimeTakenChange = new Dictionary<DriveArchiveStore, DateTime>();
        foreach (DriveArchiveStore drive in drives)
        {
            DateTime time = ArchiveDriveHelper.GetMinArchiveTime(drive.StorageDrive.DriveId, Drive, _externalArchiveFreeSpaceCleaner);
            if (min == DateTime.MinValue || time < min)
            {
                min = time;
            }

            FileIndex.OnChannelTimeUpdated(drive.StorageDrive.DriveId, time);
            driveTimeTakenChange[drive] = time;
        }

        processLog.UnregisterPath("Sorting Drives Step 1");

        List<DriveArchiveStore> firstList = new List<DriveArchiveStore>();
        List<DriveArchiveStore> secondList = new List<DriveArchiveStore>();

        processLog.RegisterPath("");
        foreach (DriveArchiveStore item in drives)
        {
            long fileSize = _sizeEstimator.CalculateGap(context, item);
            FlaggedValue possibility = SpaceTracker.FindIndex(item, fileSize);
            bool stepTwo;
            if (possibility.Enabled && possibility.Position > 0L)
            {
                stepTwo = false;
            }
            else
            {
                // For example, with a limit of 30 minutes and the earliest time at 10:00, a drive
                // at 10:45 lags by 45 minutes and goes to the second list, while a drive at 10:20
                // stays in the first.
                stepTwo = (driveTimeTakenChange[item] - min).TotalMinutes > _archiveTailMaxFragmentationInMinutes;
            }

            if (stepTwo)
            {
                secondList.Add(item);
                // A drive moved to the second list is also reported as removed to FileIndex.
                FileIndex.OnChannelRemoved(item.StorageDrive.DriveId);
            }
            else
            {
                firstList.Add(item);
            }
        }

        processLog.UnregisterPath("Sorting Drives Step 2");

        processLog.RegisterPath("");

        // The Throttle is flushed at most once per 600000 units of _watchTimeForSaveLinks, before
        // both lists are ranked with it.
        if (TimeoutChecks.RestartIfElapsed(ref _watchTimeForSaveLinks, 600000d))
        {
            Throttle.Flush();
        }

        IEnumerable<DriveArchiveStore> sortedList1 = ArchiveDriveHelper.SortDrives(firstList, DriveWriters, Throttle);
        processLog.UnregisterPath("Sorting Drives Step 3");

        processLog.RegisterPath("");
        IEnumerable<DriveArchiveStore> sortedList2 = ArchiveDriveHelper.SortDrives(secondList, DriveWriters, Throttle);

        processLog.UnregisterPath("Sorting Drives Step 4");

        // Each list is ranked on its own and the first is put wholly ahead of the second, so a
        // lagging drive is never preferred over a drive within the fragmentation window.
        List<DriveArchiveStore> sortedList = new List<DriveArchiveStore>();
        sortedList.AddRange(sortedList1);
        sortedList.AddRange(sortedList2);

        return sortedList;
    }

    /// <summary>
    /// Up to three attempts are made with the same byte estimate. The first uses the original
    /// context, the second the same owner and parameters with a null second argument, and the third
    /// also forces IsSecondary to true. A single SessionEntry is reused across attempts, and any
    /// exception is logged and yields null.
    /// </summary>
    private SessionEntry TryCreateFileOnDrive(
        ChannelUsage usage, 
        StorageDriveInfo driveInfo)
    {
        SessionEntry entry = new SessionEntry();
        try
        {
            ArchiveContext context = usage.Channel;
            HddGuid description = usage.Channel.Owner.Key;
            ChannelUsage[] attempts = new ChannelUsage[]
            {
                usage,
                new ChannelUsage(new ArchiveContext(context.Owner, null, context.Parameters, context.IsSecondary), usage.UsedBytes),
                new ChannelUsage(new ArchiveContext(context.Owner, null, context.Parameters, true), usage.UsedBytes)
            };

            foreach (ChannelUsage attempt in attempts)
            {
                // The rotating session id for this drive and description is read before creating
                // the file, so it can be compared after IncrementUsage.
                RotatingSessionId sessionId = GetOrAddLimiter(driveInfo.DriveId, description);
                Guid originalId = sessionId.PeekId();
                entry.session = ArchiveBuilder.CreateFileEvent(attempt, driveInfo, sessionId, LinkTable);

                ArchiveTimer b2 = new ArchiveTimer(1500);
                b2.RegisterPath("");

                if (TryCreateFileOnDrive(entry.session, out entry.owner))
                {
                    b2.UnregisterPath("TryCreateCompiledFile");
                    b2.RegisterPath("");

                    sessionId.IncrementUsage();
                    SpaceTracker.AddIndex(driveInfo.DriveId, entry.session.Record.GetVersion().Length);

                    Guid currentId = sessionId.PeekId();
                    // When IncrementUsage rotates to a new id, the folder under the old id is
                    // reported to IsReady on the drive's folder index generator.
                    if (!originalId.Equals(currentId))
                    {
                        ISequenceFilter folderIndexGenerator = GetFolderIndexGenerator(driveInfo.DriveId);
                        FolderKey folderKey = new FolderKey(description, originalId);
                        folderIndexGenerator.IsReady(folderKey);
                    }

                    b2.UnregisterPath("TryCreateFileOnDrive actions after compiled file");
                    return entry;
                }

                // After a failed attempt, the native header and its links are freed before the
                // next attempt allocates new ones.
                ArchiveRecord.FreeNative(entry.session.Pointer);
                LinkTable.RemoveLinks(entry.session.Pointer);
            }
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, string.Format("Ошибка при создании файла на выбранном диске {0}", driveInfo.StoragePath));
        }

        return null;
    }

    private RotatingSessionId GetOrAddLimiter(Guid driveId, HddGuid description)
    {
        return _driveManagers[driveId].GetOrAddLimiter(description);
    }

    /// <summary>
    /// Opens a data stream on the file's drive for the length in its version and wraps it in a
    /// StreamArchiveWriter that shares _locker and LinkTable. On any exception archiveFile stays
    /// null and false is returned.
    /// </summary>
    private bool TryCreateFileOnDrive(FileAccessEvent file, out IShrinkableArchive archiveFile)
    {
        archiveFile = null;

        try
        {
            IDataStream stream = GetDriveManager(file).StorageDrive.ReadSamples(
                file.Record.GetHeader(),
                file.Record.GetVersion().Length,
                false);
            StoredRecord storedRecord;
            Context.TryGetEntry(file.Record.GetHeader().Description, out storedRecord);

            archiveFile = new StreamArchiveWriter(file, stream, _locker, LinkTable);
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при создании файла.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Setting _canWorking ends the Work loop, whose condition requires it to be false. Each
    /// drive's service is then stopped with 60000 passed as its wait limit.
    /// </summary>
    private void CloseAndShortenFiles()
    {
        _canWorking = true;
        foreach (DriveCacheService item in _driveManagers.Values)
        {
            item.StopAndWait(60000);
        }
    }

    /// <summary>
    /// Each synchronizer is handled under its SyncRoot: IsWriting is set, any open writer is shrunk
    /// and closed, and the latest file for the key is switched to Reading if its status is still
    /// the default value. An exception for one key is logged and the other keys are still
    /// processed.
    /// </summary>
    private void DisposeLastWorkAndDescriptionFiles()
    {
        using (IEnumerator<KeyValuePair<HddGuid, SyncHolder>> iterator = Synchronizers.GetEnumerator())
        {
            while (iterator.MoveNext())
            {
                var data = iterator.Current;
                try
                {
                    HddGuid hddGuid = data.Key;
                    SyncHolder dataForClose = data.Value;
                    lock (dataForClose.SyncRoot)
                    {
                        dataForClose.IsWriting = true;
                        FileAccessEvent lastFile = Drive.GetFileByKey(hddGuid);
                        if (dataForClose.FileWriter != null)
                        {
                            DoShortenAndClose(dataForClose);
                        }

                        if (lastFile != null)
                        {
                            if (ArchiveRecord.FromNative(lastFile.Pointer).Status == default(FileStatuses))
                            {
                                SetFileStatusReading(lastFile);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при закрытии и укорачивании файлов при выгрузке архива.");
                }
            }
        }
    }

    /// <summary>
    /// Uses the Dictionary indexer, so a file on a drive missing from _driveManagers throws
    /// KeyNotFoundException; its callers here catch that.
    /// </summary>
    private DriveCacheService GetDriveManager(FileAccessEvent file)
    {
        return _driveManagers[file.Record.GetHeader().DriveId];
    }

    /// <summary>
    /// The size that ShrinkFile reports goes to SpaceTracker.RemoveIndex and, negated, to
    /// Drive.SetFileSize, and the file is switched to Reading. The finally block disposes and
    /// clears the writer even when shrinking fails, so a second call returns at the null check.
    /// </summary>
    private void DoShortenAndClose(SyncHolder dataForClose)
    {
        if (dataForClose.FileWriter == null)
        {
            return;
        }

        try
        {
            long curSize;
            dataForClose.FileWriter.ShrinkFile(out curSize);
            SpaceTracker.RemoveIndex(dataForClose.FileWriter.Archive().Record.GetHeader().DriveId, curSize);
            SetFileStatusReading(dataForClose.FileWriter.Archive());

            Drive.SetFileSize(dataForClose.FileWriter.Archive(), -curSize);
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при укорачивании и закрытии файла.");
        }
        finally
        {
            dataForClose.FileWriter.Dispose();
            dataForClose.FileWriter = null;
        }
    }

    /// <summary>
    /// Polls every 500 ms until the thread is cancelled or CloseAndShortenFiles sets _canWorking.
    /// The timers start from Environment.TickCount and trigger description saving, cleanup and
    /// counter logging at 2000, 60000 and 120000. Any exception ends the loop after it is logged.
    /// </summary>
    private void Work(ThreadArgs threadArgs)
    {
        try
        {
            int iDriveAccCounterTime = Environment.TickCount;
            int iUpdateDeleteForVoiirTime = Environment.TickCount;
            // This list lives for the whole loop and carries files whose deletion failed into the
            // next cleanup round.
            var addedFile = new List<FileAccessEvent>();

            int iResetLastActionsStateTime = Environment.TickCount;
            IMcLogger doIndividualCounters = LoggerFactory.GetLogger("!!!ArchCounters_Drives");

            while (threadArgs.IsNotCanceled && !_canWorking)
            {
                if (TimeoutChecks.RestartIfElapsed(ref iDriveAccCounterTime, 2000d))
                {
                    _descriptionSaver.OnArchiveEvent(Synchronizers);
                }

                if (TimeoutChecks.RestartIfElapsed(ref iUpdateDeleteForVoiirTime, 60000d))
                {
                    RemoveStuckObsolateFiles();
                    RemoveAddedFiles(addedFile);
                }

                ResetLastActionsStateTime(ref iResetLastActionsStateTime, doIndividualCounters);

                Thread.Sleep(500);
            }
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в Work.");
        }
    }

    /// <summary>
    /// Runs only when its period has passed and detailed logging is enabled, then logs one line per
    /// drive writer with its pending count.
    /// </summary>
    private void ResetLastActionsStateTime(ref int iResetLastActionsStateTime, IMcLogger doIndividualCounters)
    {
        if (TimeoutChecks.RestartIfElapsed(ref iResetLastActionsStateTime, 120000d) && LoggerFactory.IsDetailedLoggingEnabled())
        {
            string info = string.Empty;
            foreach (IIndexedFlagSet driveWriter in DriveWriters)
            {
                info += string.Format("drive = {0} pending = {1}{2}", driveWriter.DriveId, driveWriter.GetCount(), Environment.NewLine);
            }

            doIndividualCounters.LogDebug(info);
        }
    }

    /// <summary>
    /// The files left over from the previous round are joined by every file the cache returns now.
    /// For example, 2 leftovers plus 5 returned files means 7 are processed. Each is marked
    /// WaitingDeletion unless it already is, and then deleted through CheckLastFile. Only files
    /// whose deletion returned false remain for the next round.
    /// </summary>
    private void RemoveAddedFiles(List<FileAccessEvent> addedFiles)
    {
        List<FileAccessEvent> added = _filesCache.GetAllFiles();
        addedFiles.AddRange(added);

        List<FileAccessEvent> newFiles = new List<FileAccessEvent>();
        foreach (var file in addedFiles)
        {
            if (ArchiveRecord.FromNative(file.Pointer).Status != FileStatuses.WaitingDeletion)
            {
                OnFileDeletionScheduled(file);
            }

            if (!CheckLastFile(file))
            {
                newFiles.Add(file);
            }
        }

        addedFiles.Clear();
        addedFiles.AddRange(newFiles);
    }

    /// <summary>
    /// A maxMinutes of zero or less disables the step. Otherwise deletion by maximum depth runs
    /// only when the deepest value from GetMaxArchiveDeepnessInDays is at least maxMinutes.
    /// </summary>
    private void RemoveStuckObsolateFiles()
    {
        double maxMinutes = GetMaxMinutesForLockDetection();

        if (PointD.IsNonPositive(maxMinutes))
        {
            return;
        }

        if (GetMaxArchiveDeepnessInDays() >= maxMinutes)
        {
            SpaceManager.DeleteFilesByMaxDeepness(maxMinutes);
        }
    }

    /// <summary>
    /// A missing file leaves the registry untouched. A file that cannot be read or parsed is logged
    /// and deleted so later loads do not fail on it again.
    /// </summary>
    private static void LoadLastWorkInfo(DriveArchiveStore drive, IDownloadRegistry registry)
    {
        string path = string.Empty;
        try
        {
            path = Path.Combine(drive.StorageDrive.StoragePath, LastWorkInfoFileName);
            if (!ArchiveFileHelper.Exists(path))
            {
                return;
            }

            RecordTable lastWorkInfo;
            BinarySerializer.Read(ArchiveFileHelper.ReadAllBytes(path), 0, out lastWorkInfo);
            registry.RestoreState(lastWorkInfo);
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, string.Format("Не смогли прочитать информационный файл о каналах по пути {0}. Удаляем битый файл", path));
            ArchiveFileHelper.TryDeleteIfExist(path);
        }
    }

    /// <summary>
    /// Returns the largest Y over all entries, or 0 as soon as any entry has Y at zero or below.
    /// For example, values 30 and 90 give 90, values 30 and 0 give 0, and no entries give 0, which
    /// disables RemoveStuckObsolateFiles.
    /// </summary>
    private double GetMaxMinutesForLockDetection()
    {
        double maxMinutes = 0d;
        foreach (ArchiveDescriptionInfo item in Drive.GetAllEntries())
        {
            ArchiveMediaKey description = item.ArchiveKey;
            HddGuid hddGuid = new HddGuid(description, item.Index);
            PointD point = CreateFileWriter(hddGuid);
            if (PointD.IsNonPositive(point.Y))
            {
                return 0d;
            }

            maxMinutes = Math.Max(maxMinutes, point.Y);
        }

        return maxMinutes;
    }

    /// <summary>
    /// Takes the larger of the observed age of the oldest archived data and the largest configured
    /// depth.
    /// </summary>
    private double GetMaxArchiveDeepnessInDays()
    {
        double navigationDays = GetNavigationDeepnessInDays();
        double deepnessDays = GetMaxOfDeleteRelatedDatesFromDriveManagers();
        return Math.Max(navigationDays, deepnessDays);
    }

    /// <summary>
    /// Returns the largest DeepnessDays over all entries, or 0 when there are none.
    /// </summary>
    private double GetMaxOfDeleteRelatedDatesFromDriveManagers()
    {
        double maxOfDays = 0d;
        foreach (ArchiveDescriptionInfo item in Drive.GetAllEntries())
        {
            maxOfDays = Math.Max(maxOfDays, item.DeepnessDays);
        }

        return maxOfDays;
    }

    /// <summary>
    /// For each registered drive with a known minimum archive time, computes how many days old that
    /// time is and keeps the largest. For example, a minimum time 3.5 days before UtcNow gives 3.5.
    /// Drives without a time are skipped.
    /// </summary>
    private double GetNavigationDeepnessInDays()
    {
        double result = 0d;
        foreach (KeyValuePair<Guid, DriveCacheService> item in _driveManagers)
        {
            Guid driveId = item.Key;
            DateTime minTime;
            if (SpaceManager.TryGetMinArchiveTime(driveId, out minTime))
            {
                result = Math.Max(result, (DateTime.UtcNow - minTime).TotalDays);
            }
        }

        return result;
    }
}
