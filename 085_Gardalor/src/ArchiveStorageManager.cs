/*
 * Keeps an in-memory registry, under one lock, of archive logical drives, the database parts each
 * drive holds, the archive files in each part, channel names and types, and the latest frame per
 * channel. Drive configurations registered through AddLogicDriveEntry feed GetLogicDriveParts,
 * which rebuilds an ordered part list from them on every call. Files registered through AddFile
 * are indexed by source key and file id, in a per-source ordered list, and by database id, and
 * RemoveFile keeps these indexes and the drive's UsedSize in step. Retention methods remove files
 * under ArchiveManager2.ServerSourceId and then call CleanupEmptyParts, which clears config slots
 * and deletes database files on disk. AddLogicDrive must run for a source key before AddFile,
 * ContainsFile, RemoveFile or GetPartFiles use it, because those index _filesById with it directly
 * and would throw KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Gardalor.Util;
using static Localization.Strings.Archive;
using System;
using System.IO;

/// <summary>
/// Every public member that touches shared state takes _lock. Monitor locks are reentrant, so
/// locked methods can call GetLogicDriveParts, GetDbFiles, RemoveFile or CreateArchiveDrive without
/// deadlocking.
/// </summary>
public class ArchiveStorageManager : IArchiveService
{
    /// <summary>
    /// Static logger shared by all instances. It traces database creation decisions in
    /// CreateArchiveDrive, ShouldCreateNextDb and CreateNextDb.
    /// </summary>
    private static readonly IMcLogger _dbLogger = LoggerFactory.GetLogger("DbDeepLogger");
    /// <summary>
    /// Queried for drive type, total size and free space of each archive base directory when
    /// choosing or rolling over a database.
    /// </summary>
    private readonly ArchiveDrivesService _drivesService;
    /// <summary>
    /// Passed by ref to TimeoutChecks.RestartIfElapsed with 600000 ms, so the costly size checks in
    /// ShouldCreateNextDb run only when that call reports the interval has passed. In every other
    /// call, ShouldCreateNextDb returns false after the version check.
    /// </summary>
    private int _sizeCheckTimestamp;

    /// <summary>
    /// The single lock for all dictionaries and lists below. Nothing here is safe to touch without
    /// holding it.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Keys added by AddLogicDrive. The same keys are the outer keys of _filesById and
    /// _orderedFiles, and the `a` argument of AddFile, RemoveFile, FindFrameFile and the like.
    /// </summary>
    private readonly List<Guid> _logicDriveIds =
        new List<Guid>(); // Список архивов (ID)

    /// <summary>
    /// Outer key is a key from AddLogicDrive, and the inner key is the file id. Used for direct
    /// lookups and for duplicate checks in AddFile.
    /// </summary>
    private readonly Dictionary<Guid, Dictionary<Guid, ArchiveFileBase>> _filesById =
        new Dictionary<Guid, Dictionary<Guid, ArchiveFileBase>>();

    /// <summary>
    /// Keyed by Config.ArchiveLogicDriveId. Each entry's Config holds the Cur and Prev parts and
    /// the list of new-archive database configs. UsedSize is raised by AddFile and lowered by
    /// RemoveFile.
    /// </summary>
    private readonly Dictionary<Guid, ArchiveFileOptions> _logicDrives =
        new Dictionary<Guid, ArchiveFileOptions>();

    // Список файлов, с которыми работаем
    private readonly Dictionary<Guid, List<ArchiveFileBase>> _filesByDb =
        new Dictionary<Guid, List<ArchiveFileBase>>();

    // Список файлов по индексу, необходим для сохранения последоватльности файлов при изменении порядка сортировки
    private readonly Dictionary<Guid, List<ArchiveFileBase>> _orderedFiles =
        new Dictionary<Guid, List<ArchiveFileBase>>();

    /// <summary>
    /// Channel id to name. AddChannel never overwrites, so the first name registered for a channel
    /// is kept.
    /// </summary>
    private readonly Dictionary<Guid, string> _channelNames = new Dictionary<Guid, string>();

    // Дополнительные данные по архиву (тип используемых потоков)
    private readonly Dictionary<Guid, List<ArchiveChannelType>> _channelTypes =
        new Dictionary<Guid, List<ArchiveChannelType>>();

    // Карта файлов видео (идентификатор канала -> идентификатор файла); необходимо заполнение для получения позиции канала в архиве
    private readonly Dictionary<Guid, Guid> _videoFileByChannel = new Dictionary<Guid, Guid>();

    /// <summary>
    /// Time of the latest video frame per channel. RegisterFrame adds and updates it together with
    /// _videoFileByChannel, so both maps always have the same keys.
    /// </summary>
    private readonly Dictionary<Guid, DateTime> _videoTimeByChannel = new Dictionary<Guid, DateTime>();

    // Карта файлов аудио (идентификатор канала -> идентификатор файла); необходимо заполнение для получения позиции канала в архиве
    private readonly Dictionary<Guid, Guid> _soundFileByChannel = new Dictionary<Guid, Guid>();

    /// <summary>
    /// Time of the latest sound frame per channel, kept in step with _soundFileByChannel in the
    /// same way.
    /// </summary>
    private readonly Dictionary<Guid, DateTime> _soundTimeByChannel = new Dictionary<Guid, DateTime>();
    /// <summary>
    /// Largest frame time ever passed to RegisterFrame, whatever the frame type. Starts at
    /// DateTimeUtils.MinDate.
    /// </summary>
    private DateTime _lastFrameTime = DateTimeUtils.MinDate;

    /// <summary>
    /// Only stores the drives service. Drives, files and channels all start empty until they are
    /// registered.
    /// </summary>
    public ArchiveStorageManager(ArchiveDrivesService a)
    {
        _drivesService = a;
    }

    /// <summary>
    /// Ready once any part that is not a new-archive part has at least one file registered under
    /// its id in _filesByDb. New-archive parts are ignored, so their files never make this true.
    /// </summary>
    public bool IsReady()
    {
        lock (_lock)
        {
            foreach (var part in GetLogicDriveParts().Where(part => !part.IsNewArchive))
            {
                List<ArchiveFileBase> dbList;
                if (_filesByDb.TryGetValue(part.Id, out dbList))
                    if (dbList != null && dbList.Count > 0)
                        return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Frees space rather than only measuring it. It finds the parts of drive `a` in
    /// GetLogicDriveParts order, takes up to 3% of the first part's files that can be closed,
    /// removes them, and returns the sum of their DataSize in b. The result is true only when b
    /// &gt; 0. Example: a part with 250 files gives (int)7.5 = 7 files to free.
    /// </summary>
    public bool TryGetDriveSize(Guid a, out long b)
    {
        lock (_lock)
        {
            var l = new List<ArchiveFileBase>();
            b = 0;
            //Находим перый архив для указанного диска и удаляем файлы предварительно сформированного списка
            foreach (var part in GetLogicDriveParts().Where(part => !part.IsNewArchive))
                if (a == part.LogicDriveId)
                {
                    List<ArchiveFileBase> dbList;
                    if (_filesByDb.TryGetValue(part.Id, out dbList))
                    {
                        if (dbList != null && dbList.Count > 0)
                        {
                            // The truncating cast can give zero for small parts. For example, 20
                            // files gives 0.6, which becomes 0 and is then raised to 1, so at
                            // least one file is always attempted.
                            var count = (int) (dbList.Count * 0.03);
                            if (count < 1)
                                count = 1;
                            var n = 0;
                            foreach (var db in dbList)
                            {
                                try
                                {
                                    // Flush runs before DataSize and IsOpen are read. A file still
                                    // open afterwards is skipped through continue before the count
                                    // check, so the loop may go past the first `count` entries to
                                    // find closed ones.
                                    db.Flush();
                                    var size = db.DataSize;
                                    if (db.IsOpen())
                                        continue;
                                    n++;
                                    l.Add(db);
                                    b += size;
                                }
                                catch (Exception x)
                                {
                                    LoggerFactory.LogException(x, "fdkkgldggdf");
                                }

                                // Reached after a successful add or a logged exception, but not
                                // after the continue for open files. Counting is therefore by
                                // files actually collected.
                                if (n >= count)
                                    break;
                            }

                            // Stops after the first part that yielded any bytes. If every file in
                            // a part is open, the next part of the same drive is tried.
                            if (b > 0)
                                break;
                        }
                    }
                }

            // Removal happens only after the loops, because RemoveFile alters the _filesByDb lists
            // being enumerated, and changing a List during foreach throws
            // InvalidOperationException.
            foreach (var db in l)
                try
                {
                    // Uses ArchiveManager2.ServerSourceId as the outer key. If that key was never
                    // passed to AddLogicDrive, the KeyNotFoundException is caught and logged here,
                    // and the file stays registered.
                    RemoveFile(ArchiveManager2.ServerSourceId, db.Id);
                }
                catch (Exception x)
                {
                    LoggerFactory.LogException(x, "kflfdglgdffd");
                }

            // Parts whose file lists have just become empty get their Cur or Prev slot cleared,
            // and their database files are deleted from disk.
            CleanupEmptyParts(false);
            return b > 0;
        }
    }

    /// <summary>
    /// Removes every closable file whose header MaxDateTime is more than `a` days before
    /// DateTime.UtcNow. Example: with a = 30, a file whose MaxDateTime was 31 days ago is removed
    /// and one from 29 days ago is kept. Files without MaxDateTime are always kept.
    /// </summary>
    public void DeleteOlderThan(double a)
    {
        lock (_lock)
        {
            var dbListForDeletion = new List<ArchiveFileBase>();
            //Формируем список файлов для удаления
            foreach (var part in GetLogicDriveParts().Where(part => !part.IsNewArchive))
            {
                List<ArchiveFileBase> dbList;
                if (_filesByDb.TryGetValue(part.Id, out dbList))
                    if (dbList != null)
                        foreach (var db in dbList)
                            try
                            {
                                if (!db.Header.MaxDateTime.HasValue)
                                    continue;
                                // MaxDateTime is subtracted from UtcNow, so it is treated as UTC.
                                // The comparison is strict, so a file exactly `a` days old is
                                // kept.
                                if ((DateTime.UtcNow - db.Header.MaxDateTime.Value).TotalDays > a)
                                {
                                    db.Flush();
                                    // A file that stays open after Flush is left for a later call
                                    // rather than removed while in use.
                                    if (db.IsOpen())
                                        continue;
                                    dbListForDeletion.Add(db);
                                }
                            }
                            catch (Exception x)
                            {
                                LoggerFactory.LogException(x, "dkflgjsdkljfeiwru");
                            }
            }

            // Collected first and removed afterwards for the same reason as in TryGetDriveSize:
            // RemoveFile changes the lists being iterated.
            foreach (var db in dbListForDeletion)
                try
                {
                    RemoveFile(ArchiveManager2.ServerSourceId, db.Id);
                }
                catch (Exception x)
                {
                    LoggerFactory.LogException(x, "kflfdglgdffd");
                }

            CleanupEmptyParts(false);
        }
    }

    /// <summary>
    ///     Удаляет файлы
    /// </summary>
    private void CleanupEmptyParts(bool a = false)
    {
        // With a = false, only parts whose file list exists in _filesByDb and is empty are
        // handled, and a part never registered there is left alone. With a = true, every part that
        // is not a new-archive part is handled, whether or not it has files.
        foreach (var part in GetLogicDriveParts().Where(part => !part.IsNewArchive))
        {
            List<ArchiveFileBase> list = null;
            // When a is true, short-circuit evaluation skips TryGetValue, so list stays null, and
            // the inner condition passes through `a` alone.
            if (a || _filesByDb.TryGetValue(part.Id, out list))
                if (a || list != null && list.Count == 0)
                    try
                    {
                        ArchiveFileOptions logicDriveConfig;
                        if (_logicDrives.TryGetValue(part.LogicDriveId, out logicDriveConfig))
                        {
                            var changed = false;
                            var config = logicDriveConfig.Config;

                            // Only the Cur and Prev slots are cleared. A part matching neither
                            // leaves changed false, so nothing is saved or deleted for it.
                            if (config.CurId == part.Id)
                            {
                                config.CurClear();
                                changed = true;
                            }

                            if (config.PrevId == part.Id)
                            {
                                config.PrevClear();
                                changed = true;
                            }

                            if (changed)
                            {
                                // The config is saved before the files are deleted. Every file in
                                // the database folder whose name contains the part id in "N"
                                // format (32 hex digits, no hyphens) is then removed. A failed
                                // delete is logged and the rest continue.
                                config.Serialize();
                                var filePaths = Directory.GetFiles(
                                    Path.Combine(config.ArchiveBaseDirectory,
                                        ArchiveManager.DbFolderName),
                                    "*" + part.Id.ToString("N") + "*");
                                foreach (var filePath in filePaths)
                                    try
                                    {
                                        File.Delete(filePath);
                                    }
                                    catch (Exception x)
                                    {
                                        LoggerFactory.LogException(x, "dfikfdgkgfdkdgf");
                                    }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        LoggerFactory.LogException(x, "jfdjfdjggdgfgdf");
                    }
        }
    }

    /// <summary>
    /// Deletes each drive's files folder, then calls CleanupEmptyParts(true), which clears every
    /// Cur and Prev slot that matches an old-format part and deletes the matching database files.
    /// This method does not change the in-memory file indexes.
    /// </summary>
    public void DeleteAllFiles()
    {
        lock (_lock)
        {
            foreach (var logicDriveConfig in _logicDrives)
                try
                {
                    var path = Path.Combine(logicDriveConfig.Value.Config.ArchiveBaseDirectory,
                        ArchiveManager.FilesFolderName);
                    if (Directory.Exists(path))
                        DirectoryHelper.TryDeleteDirectoryWithFiles(path);
                }
                catch (Exception x)
                {
                    LoggerFactory.LogException(x, "jfdjfdjggdgfgdf");
                }

            CleanupEmptyParts(true);
        }
    }

    /// <summary>
    /// Returns the id of the current new-archive part of type e, which is the last entry of the
    /// sorted new-archive section of GetLogicDriveParts. It creates one when none exists or when a
    /// rollover is needed. Returns Guid.Empty when a &lt;= MinDate or when no drive of type e
    /// exists to create on.
    /// </summary>
    public Guid CreateArchiveDrive(DateTime a, bool b, ArchiveTypes e)
    {
        lock (_lock)
        {
            if (a <= DateTimeUtils.MinDate)
                return Guid.Empty;

            // The new-archive section is sorted with NotInitialized parts first and then by
            // StartTime. The last entry is therefore the latest-starting initialized part, or the
            // latest NotInitialized part if none is initialized.
            var result = GetLogicDriveParts(e).Where(IsNewArchivePart).ToList();
            if (!result.Any())
            {
                if (e == ArchiveTypes.ArchiveIndex)
                    _dbLogger.LogDebug("CreateNextDb reason = newArchiveDbIdList is empty");

                // CreateNextDb adds nothing when no drive of type e is registered. In that case
                // the re-query stays empty and Guid.Empty is returned.
                CreateNextDb(a, b, e);
                result = GetLogicDriveParts(e).Where(IsNewArchivePart).ToList();
            }

            if (result.Any())
            {
                var last = result.Last();
                // b is passed on as the init flag. When it is true, ShouldSwitchToLocalDisk
                // returns false, and ShouldCreateNextDb only checks the database version.
                if (ShouldSwitchToLocalDisk(last.LogicDriveId, b)
                    || ShouldCreateNextDb(result, a, last, b))
                {
                    _dbLogger.LogDebug($"CreateNextDb reason = need nextDb, last db id = {last.Id}");
                    CreateNextDb(a, b, e);
                    result = GetLogicDriveParts(e).Where(IsNewArchivePart).ToList();
                    last = result.Last();
                    _dbLogger.LogDebug($"New Last Db Id = {last.Id}");
                }

                return last.Id;
            }

            return Guid.Empty;
        }
    }

    /// <summary>
    /// True only when b is false, drive `a` lives on a network drive, and some logical drive
    /// flagged IsReadOnly lives on a fixed drive. An unknown `a` throws KeyNotFoundException from
    /// the indexer, which is logged and gives false. This method takes no lock and relies on
    /// CreateArchiveDrive holding it.
    /// </summary>
    public bool ShouldSwitchToLocalDisk(Guid a, bool b)
    {
        if (b)
            return false;

        try
        {
            var mapping = _logicDrives[a];
            if (_drivesService.GetDriveInfo(mapping.Config
                .ArchiveBaseDirectory).DriveType != DriveType.Network)
                return false;

            // Takes a ToList snapshot of the read-only drives before probing each one's drive
            // info.
            foreach (var logicDriveConfig in _logicDrives.Values.Where(drive => drive.IsReadOnly).ToList())
                if (_drivesService.GetDriveInfo(logicDriveConfig.Config
                    .ArchiveBaseDirectory).DriveType == DriveType.Fixed)
                    return true;
        }
        catch (Exception x)
        {
            _dbLogger.LogException(x,
                "Не смогли определить необходимость переключения БД на локальный диск");
        }

        return false;
    }

    /// <summary>
    /// Drops new-archive database configs whose FinishTime is before `a`, and deletes database
    /// files no config refers to. Does nothing when a &lt;= MinDate. Cur and Prev parts are never
    /// dropped here.
    /// </summary>
    public void SetArchiveStart(DateTime a)
    {
        lock (_lock)
        {
            if (a <= DateTimeUtils.MinDate)
                return;

            // First orphan pass, over every drive, before any config changes.
            foreach (var logicDriveConfig in _logicDrives.Values)
                DeleteOrphanDbFiles(logicDriveConfig.Config);

            var list = new List<ArchiveLogicDriveConfig>();
            foreach (var part in GetLogicDriveParts())
            {
                ArchiveFileOptions mapping;
                if (_logicDrives.TryGetValue(part.LogicDriveId, out mapping))
                {
                    var config = mapping.Config;
                    // Base directories are deduplicated, so the second pass visits each directory
                    // once, using the first config seen for it.
                    if (!list.Any(a1 => a1.ArchiveBaseDirectory.Equals(config.ArchiveBaseDirectory)))
                        list.Add(config);

                    if (part.IsNewArchive)
                        if (part.FinishTime < a)
                            try
                            {
                                // The entry is removed from the live config list and the config is
                                // saved at once, so the next GetLogicDriveParts call no longer
                                // returns that part.
                                var dbList = config.ArchiveDbConfigList;
                                var dbConfig = dbList?.Find(db => db.DbId == part.Id);
                                if (dbConfig != null)
                                {
                                    dbList.Remove(dbConfig);
                                    config.Serialize();
                                }
                            }
                            catch (Exception x)
                            {
                                LoggerFactory.LogException(x, "fxkkgfkgfkfdgkdgf");
                            }
                }
            }

            // Second orphan pass, after removal. Files of the configs just dropped now count as
            // orphans, but DeleteOrphanDbFiles deletes them only once they are more than a day
            // old.
            foreach (var config in list)
                DeleteOrphanDbFiles(config);
        }
    }

    /// <summary>
    /// Returns the earliest file time of the first part of drive `a`, in GetLogicDriveParts order,
    /// for which GetLastArchiveTime has a value. New-archive parts always give null there, so only
    /// Cur and Prev parts can answer. b is DateTime.MinValue when the result is false.
    /// </summary>
    public bool TryGetArchiveStart(Guid a, out DateTime b)
    {
        b = DateTime.MinValue;

        lock (_lock)
        {
            var parts = GetLogicDriveParts();
            if (parts != null && parts.Count > 0)
                foreach (var part in parts)
                    if (part.LogicDriveId == a)
                    {
                        var firstDateTime = GetLastArchiveTime(part.Id);
                        if (firstDateTime.HasValue)
                        {
                            b = firstDateTime.Value;
                            return true;
                        }
                    }

            return false;
        }
    }

    /// <summary>
    /// A file in the database folder is an orphan when its name without extension contains neither
    /// CurId, nor PrevId, nor any DbId from ArchiveDbConfigList, in "N" format. Case is ignored by
    /// upper-casing both sides. An orphan is deleted only if its last write time is more than one
    /// day from now in either direction.
    /// </summary>
    private static void DeleteOrphanDbFiles(ArchiveLogicDriveConfig a)
    {
        try
        {
            var wordFolder = Path.Combine(a.ArchiveBaseDirectory, ArchiveManager.DbFolderName);
            if (Directory.Exists(wordFolder))
                foreach (var wordFileName in Directory.GetFiles(wordFolder))
                    try
                    {
                        var word = Path.GetFileNameWithoutExtension(wordFileName);

                        if (word != null)
                        {
                            var isOrphan = true;

                            var wordLower = word.ToUpperInvariant();
                            if (wordLower.Contains(a.CurId.ToString("N").ToUpperInvariant()))
                                isOrphan = false;

                            if (wordLower.Contains(a.PrevId.ToString("N").ToUpperInvariant()))
                                isOrphan = false;

                            if (a.ArchiveDbConfigList != null)
                                foreach (var dbConfig in a.ArchiveDbConfigList)
                                    if (wordLower.Contains(dbConfig.DbId.ToString("N").ToUpperInvariant()))
                                        isOrphan = false;

                            if (isOrphan)
                                if (Math.Abs((DateTime.UtcNow - File.GetLastWriteTimeUtc(wordFileName)).TotalDays) > 1)
                                {
                                    LoggerFactory.GetLogger("ArchiveActions")
                                        .LogInfo(
                                            $"Удаляем файл БД ({wordFileName}), т.к. у него неверный идентификатор (driveId = {a.ArchiveLogicDriveId}, archiveId = {a.ArchiveId})");
                                    File.Delete(wordFileName);
                                }
                        }
                    }
                    catch (Exception x)
                    {
                        LoggerFactory.LogException(x, "argfgffgfg");
                    }
        }
        catch (Exception x)
        {
            LoggerFactory.LogException(x, "ujdfuigjugdfmdfmdf");
        }
    }

    /// <summary>
    /// Checks run in a fixed order. A database version below CurrentDbVersion always returns true,
    /// even during init. Init, NotInitialized or a missing StartTime then return false. The size
    /// and age checks run only when the throttle interval in _sizeCheckTimestamp has passed. Any
    /// exception is logged and gives false.
    /// </summary>
    private bool ShouldCreateNextDb(List<ArchiveLogicDrivePart> a, DateTime b, ArchiveLogicDrivePart e, bool i)
    {
        var eventTime = b;

        try
        {
            if (e.DbVersion < ArchiveDbConfig.CurrentDbVersion)
            {
                _dbLogger.LogDebug(
                    $"ShouldCreateNextDb ret true, reason  ver1={e.DbVersion} < ver2={ArchiveDbConfig.CurrentDbVersion}");
                return true;
            }

            if (i || e.NotInitialized || !e.StartTime.HasValue)
                return false;

            if (TimeoutChecks.RestartIfElapsed(ref _sizeCheckTimestamp, 600000))
            {
                // GetDbFileSize sums the on-disk files of part e. A sum above int.MaxValue
                // (2,147,483,647 bytes) always forces a new database, whatever the age.
                var dbSize = GetDbFileSize(e);
                if (dbSize > int.MaxValue)
                {
                    _dbLogger.LogDebug(
                        $"ShouldCreateNextDb ret true, reason(bigfile){dbSize}>{int.MaxValue}");
                    return true;
                }

                // Every part in `a` with a StartTime must start more than 14 days from eventTime
                // in either direction, and `a` includes e itself. If no part has a StartTime, All
                // over the empty set is true.
                var all = a.Where(db => db.StartTime.HasValue).All(db => Math.Abs((eventTime - db.StartTime.Value).TotalDays) > 14);
                if (!all)
                    return false;

                var logicDriveConfig = _logicDrives[e.LogicDriveId];
                if (logicDriveConfig.Config.ArchiveBaseDirectory != null)
                {
                    var driveInfo = _drivesService.GetDriveInfo(logicDriveConfig.Config
                        .ArchiveBaseDirectory);
                    var size = driveInfo.TotalSize;
                    // The threshold check applies only when the drive is not completely free, that
                    // is, when TotalSize exceeds AvailableFreeSpace.
                    if (size > driveInfo.AvailableFreeSpace)
                    {
                        // The threshold is 20% of the smaller of drive size and MaxArchiveSize.
                        // Example: TotalSize 1000 and MaxArchiveSize 500 give th = 100, so a
                        // database of 120 triggers a new one and one of 90 does not.
                        var th = 0.2 * Math.Min(size, logicDriveConfig.MaxArchiveSize);
                        if (dbSize > th)
                        {
                            _dbLogger.LogDebug(
                                $"ShouldCreateNextDb ret true, reason(exceed th) {dbSize} > {th}");
                            return true;
                        }
                    }
                }
            }
        }
        catch (Exception x)
        {
            LoggerFactory.LogException(x, "kfkdkfgdkgfdkdfgkdf");
        }

        return false;
    }

    /// <summary>
    /// Picks a drive of type e for a new database config. Candidates are sorted read-only first,
    /// then by fewest existing configs. The first pass takes the first non-network drive with
    /// enough free space, the second pass allows network drives too, and as a last resort a random
    /// candidate is used regardless of space. With no candidates, nothing is added.
    /// </summary>
    private void CreateNextDb(DateTime a, bool b, ArchiveTypes e)
    {
        var eventTime = a;
        var isInit = b;
        var archiveType = e;
        if (archiveType == ArchiveTypes.ArchiveIndex)
            _dbLogger.LogDebug(
                $"CreatingNextDb evTime={eventTime} isInit={isInit} archiveType={archiveType}");

        var allCandidates = _logicDrives.Values
            .Where(logicDriveConfig => logicDriveConfig.ArchiveType == archiveType).ToList();

        allCandidates.Sort((drive, logicDrive) =>
        {
            try
            {
                //Пункт 1
                var diff = -drive.IsReadOnly.CompareTo(logicDrive.IsReadOnly);
                if (diff != 0)
                    return diff;

                //Пункт 2
                var dbConfigSize = 0;
                var logicDriveSize = 0;

                if (drive.Config.ArchiveDbConfigList != null)
                    dbConfigSize = drive.Config.ArchiveDbConfigList.Count;

                if (logicDrive.Config.ArchiveDbConfigList != null)
                    logicDriveSize = logicDrive.Config.ArchiveDbConfigList.Count;

                // Ascending count, so a drive with 2 configs is tried before one with 5.
                return dbConfigSize.CompareTo(logicDriveSize);
            }
            catch (Exception x)
            {
                LoggerFactory.LogException(x, "fkjfdkkgdfgdf");
            }

            // Reached only after an exception in the comparer. Returning 0 treats that pair as
            // equal, so the sort still completes.
            return 0;
        });

        //Пункт 3 - Пытаемся выбрать не-сетевой диск
        foreach (var logicDrive in allCandidates)
            if (TryCreateDbOnDrive(eventTime, logicDrive, false, isInit))
                return;

        //Пункт 5 - Пытаемся выбрать сетевой диск
        foreach (var logicDrive in allCandidates)
            if (TryCreateDbOnDrive(eventTime, logicDrive, true, isInit))
                return;

        //Пункт 6 - Пытаемся выбрать рандомный диск
        if (allCandidates.Count > 0)
        {
            // Reached only when every candidate failed both passes, because of too little free
            // space or a failing GetDriveInfo call. Random.Next(Count) yields an index from 0 to
            // Count - 1.
            var index = new Random().Next(allCandidates.Count);
            _dbLogger.LogDebug($"CreateDbOn random drive inde x= {index}");
            AddDbConfig(eventTime, allCandidates[index], isInit);
        }
    }

    /// <summary>
    /// e permits network drives. Non-network drives pass the type test in both passes, so the
    /// second pass re-checks their space as well. The free-space floor 512 * 1024 * 1024 is
    /// 536,870,912 bytes, which still fits in int arithmetic.
    /// </summary>
    private bool TryCreateDbOnDrive(DateTime a, ArchiveFileOptions b, bool e, bool i)
    {
        var eventTime = a;
        var logicDriveConfig = b;
        var needNetworkd = e;
        var isInit = i;
        try
        {
            var driveInfo = _drivesService.GetDriveInfo(logicDriveConfig.Config
                .ArchiveBaseDirectory);
            if (driveInfo.DriveType == DriveType.Network && !needNetworkd)
                return false;

            if (driveInfo.AvailableFreeSpace > 512 * 1024 * 1024)
            {
                AddDbConfig(eventTime, logicDriveConfig, isInit);
                return true;
            }
        }
        catch (Exception x)
        {
            LoggerFactory.LogException(x, "dfiggomdgfmlgdfdfg");
        }

        return false;
    }

    /// <summary>
    /// Appends a config with a fresh Guid, StartTime and FinishTime both set to eventTime,
    /// NotInitialized set to the init flag, and the current version, then saves the config.
    /// GetLogicDriveParts rebuilds from configs, so the new part shows up on its next call.
    /// </summary>
    private static void AddDbConfig(DateTime a, ArchiveFileOptions b, bool e)
    {
        var eventTime = a;
        var logicDriveConfig = b;
        var isInit = e;

        _dbLogger.LogDebug($"add file to list eventTime={eventTime}, isInit={isInit}");

        if (logicDriveConfig.Config.ArchiveDbConfigList == null)
            logicDriveConfig.Config.ArchiveDbConfigList = new List<ArchiveDbConfig>();

        logicDriveConfig.Config.ArchiveDbConfigList.Add(new ArchiveDbConfig
        {
            DbId = Guid.NewGuid(),
            StartTime = eventTime,
            FinishTime = eventTime,
            NotInitialized = isInit,
            DbVersion = ArchiveDbConfig.CurrentDbVersion
        });

        logicDriveConfig.Config.Serialize();
        _dbLogger.LogDebug(
            $"list size after adding {logicDriveConfig.Config.ArchiveDbConfigList.Count}");
    }

    public List<ArchiveLogicDrivePart> GetLogicDriveParts()
    {
        // A filter that accepts every drive, so parts of all archive types are returned.
        Func<ArchiveFileOptions, bool> logicDriveConfigFilter = archiveLogicDrive => true;

        return GetLogicDriveParts(logicDriveConfigFilter);
    }

    public List<ArchiveLogicDrivePart> GetLogicDriveParts(ArchiveTypes a)
    {
        var archiveType = a;

        // Local function that captures archiveType, keeping only drives of that type.
        bool logicDriveConfigFilter(ArchiveFileOptions logicDriveConfig)
        {
            return logicDriveConfig.ArchiveType == archiveType;
        }

        return GetLogicDriveParts(logicDriveConfigFilter);
    }

    /// <summary>
    /// Builds a new list on each call, so callers may reverse or edit it. Each drive's Cur and then
    /// Prev part is inserted into the front section in StartTime order, and then every new-archive
    /// config of the filtered drives is appended as one sorted block.
    /// </summary>
    private List<ArchiveLogicDrivePart>
        GetLogicDriveParts(Func<ArchiveFileOptions, bool> a)
    {
        lock (_lock)
        {
            var result = new List<ArchiveLogicDrivePart>();
            var logicDriveConfigList = _logicDrives.Values.Where(a).ToList();
            foreach (var logicDriveConfig in logicDriveConfigList)
            {
                if (logicDriveConfig.Config.CurId != Guid.Empty)
                {
                    // The insertion index ends one past the last entry that started strictly
                    // earlier, and entries with no StartTime are ignored in the comparison.
                    // Example: with [Jan 1, Mar 1], a Cur start of Feb 1 gives index 1, which
                    // yields [Jan 1, Feb 1, Mar 1]. An equal start time is placed before the
                    // existing entry.
                    var index = 0;
                    for (var i = 0; i < result.Count; i++)
                    {
                        var curStartTime = logicDriveConfig.Config.CurStartTime;
                        var startTime = result[i].StartTime;
                        if (startTime.HasValue && curStartTime > startTime.GetValueOrDefault())
                            index = i + 1;
                    }

                    result.Insert(index,
                        new ArchiveLogicDrivePart(logicDriveConfig.Config.CurId,
                            logicDriveConfig.Config.ArchiveLogicDriveId,
                            logicDriveConfig.Config.CurStartTime,
                            logicDriveConfig.Config.CurFinishTime));
                }

                if (logicDriveConfig.Config.PrevId != Guid.Empty)
                {
                    // Same insertion rule as for Cur, applied to the Prev part's start time.
                    var index = 0;
                    for (var i = 0; i < result.Count; i++)
                    {
                        var prevStartTime = logicDriveConfig.Config.PrevStartTime;
                        var startTime = result[i].StartTime;
                        if (startTime.HasValue && prevStartTime > startTime.GetValueOrDefault())
                            index = i + 1;
                    }

                    result.Insert(index,
                        new ArchiveLogicDrivePart(logicDriveConfig.Config.PrevId,
                            logicDriveConfig.Config.ArchiveLogicDriveId,
                            logicDriveConfig.Config.PrevStartTime,
                            logicDriveConfig.Config.PrevFinishTime));
                }
            }

            // Each new-archive config becomes a part that also carries the NotInitialized flag and
            // DbVersion, which ShouldCreateNextDb reads later.
            var randomSortResult = new List<ArchiveLogicDrivePart>();
            foreach (var logicDriveConfig in logicDriveConfigList)
                if (logicDriveConfig.Config.ArchiveDbConfigList != null)
                    foreach (var archiveDbConfig in logicDriveConfig.Config.ArchiveDbConfigList)
                        randomSortResult.Add(new ArchiveLogicDrivePart(archiveDbConfig.DbId,
                            logicDriveConfig.Config.ArchiveLogicDriveId,
                            archiveDbConfig.StartTime, archiveDbConfig.FinishTime, true,
                            archiveDbConfig.NotInitialized, archiveDbConfig.DbVersion));

            randomSortResult.Sort((first, second) =>
            {
                // Negating bool.CompareTo places NotInitialized parts before initialized ones.
                var diff = -first.NotInitialized.CompareTo(second.NotInitialized);
                if (diff != 0)
                    return diff;

                // A missing StartTime counts as DateTime.MinValue, so such parts sort first within
                // their NotInitialized group.
                var firstTime = first.StartTime ?? DateTime.MinValue;
                var secondTime = second.StartTime ?? DateTime.MinValue;
                return firstTime.CompareTo(secondTime);
            });

            result.AddRange(randomSortResult);
            return result;
        }
    }

    /// <summary>
    /// Returns a copy made under the lock, so callers can enumerate it while keys are being added.
    /// </summary>
    public List<Guid> KnownLogicDriveIds
    {
        get
        {
            lock (_lock)
            {
                return new List<Guid>(_logicDriveIds);
            }
        }
    }

    /// <summary>
    /// Records, for channel `a`, the file `e` that holds its latest frame of type `i` at time `b`.
    /// A frame that is older than or equal to the stored time is ignored. Example: a frame at 10:00
    /// in file X and then one at 09:59 in file Y leave X recorded. Frame types other than Video and
    /// Sound only update _lastFrameTime.
    /// </summary>
    public void RegisterFrame(Guid a, DateTime b, Guid e, FrameTypes i)
    {
        lock (_lock)
        {
            if (_lastFrameTime < b)
                _lastFrameTime = b;

            switch (i)
            {
                case FrameTypes.Video:
                    if (!_videoFileByChannel.ContainsKey(a))
                    {
                        _videoFileByChannel.Add(a, e);
                        _videoTimeByChannel.Add(a, b);
                    }
                    else if (_videoTimeByChannel[a] < b)
                    {
                        _videoFileByChannel[a] = e;
                        _videoTimeByChannel[a] = b;
                    }

                    break;
                case FrameTypes.Sound:
                    if (!_soundFileByChannel.ContainsKey(a))
                    {
                        _soundFileByChannel.Add(a, e);
                        _soundTimeByChannel.Add(a, b);
                    }
                    else if (_soundTimeByChannel[a] < b)
                    {
                        _soundFileByChannel[a] = e;
                        _soundTimeByChannel[a] = b;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Searches the files of source `a` in _orderedFiles order, which follows MinDateTime after
    /// SortFilesByTime and insertion order before it. Returns the first non-null header answer, or
    /// null when the source is unknown or no file answers.
    /// </summary>
    public DateTime? GetFirstIndependentFrameTime(Guid a, Guid b, FrameTypes e)
    {
        lock (_lock)
        {
            if (!_orderedFiles.ContainsKey(a))
                return null;

            for (var i = 0; i < _orderedFiles[a].Count; i++)
            {
                var dateTimeTemp =
                    _orderedFiles[a][i].Header.GetFirstIndependentFrameDateTime(b, e);
                if (dateTimeTemp != null)
                    return dateTimeTemp;
            }

            return null;
        }
    }

    /// <summary>
    /// Returns the file id recorded by RegisterFrame for the channel, or Guid.Empty when the
    /// channel is unknown or the frame type is not Video or Sound.
    /// </summary>
    public Guid GetLastFrameId(Guid a, FrameTypes b)
    {
        lock (_lock)
        {
            switch (b)
            {
                case FrameTypes.Video:
                    if (_videoFileByChannel.ContainsKey(a))
                        return _videoFileByChannel[a];
                    return Guid.Empty;
                case FrameTypes.Sound:
                    if (_soundFileByChannel.ContainsKey(a))
                        return _soundFileByChannel[a];
                    return Guid.Empty;
                default:
                    return Guid.Empty;
            }
        }
    }

    /// <summary>
    /// Resolves the recorded file through FindFileById. It asks the header for a position only when
    /// LastFramePosition (for video) or LastSoundFramePosition (for sound) has a value. Null is
    /// returned when the file is no longer registered or any step has no value.
    /// </summary>
    public ArchivePos GetLastFramePos(Guid a, FrameTypes b)
    {
        lock (_lock)
        {
            switch (b)
            {
                case FrameTypes.Video:
                    if (_videoFileByChannel.ContainsKey(a))
                    {
                        var dbConfigTemp = FindFileById(_videoFileByChannel[a]);
                        if (dbConfigTemp != null)
                            if (dbConfigTemp.Header != null)
                                if (dbConfigTemp.Header.LastFramePosition.HasValue)
                                {
                                    var position = dbConfigTemp.Header.GetLastFramePosition(a, b);
                                    if (position != null)
                                        return new ArchivePos(dbConfigTemp.Id, position.Value);
                                }
                    }

                    break;
                case FrameTypes.Sound:
                    if (_soundFileByChannel.ContainsKey(a))
                    {
                        var dbConfigTemp = FindFileById(_soundFileByChannel[a]);
                        if (dbConfigTemp != null)
                            if (dbConfigTemp.Header != null)
                                if (dbConfigTemp.Header.LastSoundFramePosition.HasValue)
                                {
                                    var position = dbConfigTemp.Header.GetLastFramePosition(a, b);
                                    if (position != null)
                                        return new ArchivePos(dbConfigTemp.Id, position.Value);
                                }
                    }

                    break;
            }

            return null;
        }
    }

    /// <summary>
    /// Comes from the times recorded by RegisterFrame, not from file headers, so it can outlive the
    /// file if that file is removed.
    /// </summary>
    public DateTime? GetLastFrameTime(Guid a, FrameTypes b)
    {
        lock (_lock)
        {
            switch (b)
            {
                case FrameTypes.Video:
                    if (_videoTimeByChannel.ContainsKey(a))
                        return _videoTimeByChannel[a];
                    break;
                case FrameTypes.Sound:
                    if (_soundTimeByChannel.ContainsKey(a))
                        return _soundTimeByChannel[a];
                    break;
            }

            return null;
        }
    }

    /// <summary>
    /// Any frame type other than Video or Sound throws ArgumentException.
    /// </summary>
    public List<Guid> GetFrameIds(FrameTypes a)
    {
        lock (_lock)
        {
            switch (a)
            {
                case FrameTypes.Video:
                    return new List<Guid>(_videoFileByChannel.Keys);
                case FrameTypes.Sound:
                    return new List<Guid>(_soundFileByChannel.Keys);
                default:
                    throw new ArgumentException();
            }
        }
    }

    /// <summary>
    /// The name is stored only on the first call for a channel, while types accumulate without
    /// duplicates. Example: ("Cam", Other) and then ("Cam2", ReservedForFuture) leave the name
    /// "Cam" and the types [Other, ReservedForFuture].
    /// </summary>
    public void AddChannel(Guid a, string b, ArchiveChannelType e)
    {
        lock (_lock)
        {
            if (!_channelNames.ContainsKey(a))
                _channelNames.Add(a, b);

            var channelList = new List<ArchiveChannelType>();
            // TryGetValue overwrites channelList, setting it to null when the channel is new, so a
            // list is created and registered here.
            if (!_channelTypes.TryGetValue(a, out channelList))
            {
                channelList = new List<ArchiveChannelType>();
                _channelTypes.Add(a, channelList);
            }

            if (!channelList.Contains(e))
                channelList.Add(e);
        }
    }

    public bool HasChannel(Guid a)
    {
        lock (_lock)
        {
            return _channelNames.ContainsKey(a);
        }
    }

    public string GetChannelName(Guid a)
    {
        lock (_lock)
        {
            if (!_channelNames.ContainsKey(a))
                return string.Empty;

            return _channelNames[a];
        }
    }

    /// <summary>
    /// Appends the reserved suffix before the Other suffix, each after a space, whatever order the
    /// types were registered in. An unknown channel gives an empty string.
    /// </summary>
    public string GetChannelDisplayName(Guid a)
    {
        lock (_lock)
        {
            if (!_channelNames.ContainsKey(a))
                return string.Empty;

            var result = _channelNames[a];
            if (_channelTypes.ContainsKey(a))
            {
                if (_channelTypes[a].Contains(ArchiveChannelType.ReservedForFuture))
                    result += " " + ArchiveFilesRepository.ArchiveChannelReservedType;
                if (_channelTypes[a].Contains(ArchiveChannelType.Other))
                    result += " " + ArchiveFilesRepository.ArchiveChannelOtherType;
            }

            return result;
        }
    }

    /// <summary>
    /// Makes sure a current new-archive part exists for both ArchiveIndex and Index, which may
    /// create and save database configs. It then updates the Cur times on each resolved part's
    /// drive config. When both types resolve to the same drive, that config is updated twice.
    /// </summary>
    public void UpdateArchiveTimes(DateTime a)
    {
        lock (_lock)
        {
            var parts = new List<Guid>();
            parts.Add(CreateArchiveDrive(a, false, ArchiveTypes.ArchiveIndex));
            parts.Add(CreateArchiveDrive(a, false, ArchiveTypes.Index));
            foreach (var partId in parts)
            {
                if (partId == Guid.Empty)
                    continue;
                // A part id of Guid.Empty is skipped above. Otherwise the part is looked up again
                // to find which drive config owns it.
                var part = GetLogicDriveParts().Find(x => x.Id == partId);
                ArchiveFileOptions mapping;
                if (part != null && _logicDrives.TryGetValue(part.LogicDriveId, out mapping))
                    mapping.Config.NewArchive_CurUpdateTimes(a);
            }
        }
    }

    /// <summary>
    /// A failure saving one drive is logged and does not stop the others, and the result is still
    /// true. False is returned only when something outside the per-drive try fails.
    /// </summary>
    public bool SerializeAll()
    {
        try
        {
            lock (_lock)
            {
                foreach (var mapping in _logicDrives.Values)
                    try
                    {
                        mapping.Config.Serialize();
                    }
                    catch (Exception x)
                    {
                        LoggerFactory.LogException(x, "");
                    }

                return true;
            }
        }
        catch (Exception x)
        {
            LoggerFactory.LogException(x, "");
            return false;
        }
    }

    /// <summary>
    /// Returns the first type registered for the channel, or Unknown when the channel has no type
    /// entry.
    /// </summary>
    public ArchiveChannelType GetFirstChannelType(Guid a)
    {
        lock (_lock)
        {
            if (!_channelTypes.ContainsKey(a))
                return ArchiveChannelType.Unknown;

            return _channelTypes[a].FirstOrDefault();
        }
    }

    public List<Guid> GetChannelIds()
    {
        lock (_lock)
        {
            return new List<Guid>(_channelNames.Keys);
        }
    }

    /// <summary>
    /// Linear scan over every channel's type list. The returned list is new.
    /// </summary>
    public List<Guid> GetChannelIds(ArchiveChannelType a)
    {
        lock (_lock)
        {
            var result = new List<Guid>();

            foreach (var archiveChannel in _channelTypes)
                if (archiveChannel.Value.Contains(a))
                    result.Add(archiveChannel.Key);

            return result;
        }
    }

    /// <summary>
    /// Idempotent. It creates the empty per-source indexes that AddFile, RemoveFile, ContainsFile
    /// and GetPartFiles index directly.
    /// </summary>
    public void AddLogicDrive(Guid a)
    {
        lock (_lock)
        {
            if (!_logicDriveIds.Contains(a))
                _logicDriveIds.Add(a);

            if (!_filesById.ContainsKey(a))
                _filesById.Add(a, new Dictionary<Guid, ArchiveFileBase>());

            if (!_orderedFiles.ContainsKey(a))
                _orderedFiles.Add(a, new List<ArchiveFileBase>());
        }
    }

    public bool HasLogicDrive(Guid a)
    {
        lock (_lock)
        {
            return _logicDriveIds.Contains(a);
        }
    }

    /// <summary>
    /// Throws when given null. A second entry with an existing ArchiveLogicDriveId is ignored, so
    /// the first registration is kept.
    /// </summary>
    public void AddLogicDriveEntry(ArchiveFileOptions a)
    {
        lock (_lock)
        {
            if (a == null)
                throw new ArgumentNullException();
            if (!_logicDrives.ContainsKey(a.Config.ArchiveLogicDriveId))
                _logicDrives.Add(a.Config.ArchiveLogicDriveId, a);
        }
    }

    /// <summary>
    /// Removes only the drive config. Files already indexed stay registered, and RemoveFile then
    /// skips the UsedSize update for them.
    /// </summary>
    public void RemoveLogicDrive(Guid a)
    {
        lock (_lock)
        {
            if (_logicDrives.ContainsKey(a))
                _logicDrives.Remove(a);
        }
    }

    public bool ContainsLogicDrive(Guid a)
    {
        lock (_lock)
        {
            return _logicDrives.ContainsKey(a);
        }
    }

    public bool TryGetLogicDrive(Guid a, out ArchiveFileOptions b)
    {
        lock (_lock)
        {
            return _logicDrives.TryGetValue(a, out b);
        }
    }

    /// <summary>
    /// Maps a part id to its drive config by searching the full part list. Returns null when the
    /// part or its drive is not registered.
    /// </summary>
    public ArchiveLogicDriveConfig GetDriveConfig(Guid a)
    {
        var dbId = a;

        lock (_lock)
        {
            var part = GetLogicDriveParts().Find(p => p.Id == dbId);
            if (part == null)
                return null;

            ArchiveFileOptions mapping;
            if (_logicDrives.TryGetValue(part.LogicDriveId, out mapping))
                return mapping.Config;

            return null;
        }
    }

    public List<ArchiveFileOptions> GetLogicDriveEntries()
    {
        lock (_lock)
        {
            return _logicDrives.Values.ToList();
        }
    }

    /// <summary>
    /// The file's header LogicDriveId must name a registered drive, or a GardalorException is
    /// thrown, and _filesById must already hold key `a`. A file id already present is ignored, so
    /// UsedSize is never counted twice. New files go to the end of the ordered list until
    /// SortFilesByTime runs.
    /// </summary>
    public void AddFile(Guid a, ArchiveFileBase b)
    {
        lock (_lock)
        {
            if (b == null)
                throw new ArgumentNullException();

            if (!_logicDrives.ContainsKey(b.Header.LogicDriveId))
                throw new GardalorException(
                    $"Не удалось добавить файл ({b.Id}), т.к. у добавляемого файла указан неверный лог.диск ({b.Header.LogicDriveId}).");

            if (!_filesById[a].ContainsKey(b.Id))
            {
                _filesById[a].Add(b.Id, b);
                _orderedFiles[a].Add(b);
                _logicDrives[b.Header.LogicDriveId].UsedSize +=
                    b.DataSize;

                // Grouping by Header.DbId lets retention and time queries find files by part id,
                // since parts and database configs share these ids.
                if (!_filesByDb.ContainsKey(b.Header.DbId))
                    _filesByDb.Add(b.Header.DbId,
                        new List<ArchiveFileBase>());
                _filesByDb[b.Header.DbId].Add(b);
            }
        }
    }

    public bool ContainsFile(Guid a, Guid b)
    {
        lock (_lock)
        {
            // Throws KeyNotFoundException when `a` was never passed to AddLogicDrive.
            return _filesById[a].ContainsKey(b);
        }
    }

    /// <summary>
    /// Lowers UsedSize only when the file's drive is still registered, then removes the file from
    /// both per-source indexes. Every database list is scanned, and the first entry with a matching
    /// id is dropped from each. An unknown file id does nothing, but an unknown `a` throws.
    /// </summary>
    public void RemoveFile(Guid a, Guid b)
    {
        lock (_lock)
        {
            if (_filesById[a].ContainsKey(b))
            {
                if (_logicDrives.ContainsKey(_filesById[a][b].Header
                        .LogicDriveId))
                    _logicDrives[_filesById[a][b].Header
                            .LogicDriveId].UsedSize -=
                        _filesById[a][b].DataSize;

                _orderedFiles[a].Remove(_filesById[a][b]);
                _filesById[a].Remove(b);
                foreach (var dbList in _filesByDb.Values)
                    for (var i = 0; i < dbList.Count; i++)
                        if (dbList[i].Id == b)
                        {
                            dbList.RemoveAt(i);
                            break;
                        }
            }
        }
    }

    /// <summary>
    /// Returns a copy, so callers may reverse or iterate it while RemoveFile changes the stored
    /// list. An unknown id gives an empty list, never null.
    /// </summary>
    public List<ArchiveFileBase> GetDbFiles(Guid a)
    {
        lock (_lock)
        {
            _filesByDb.TryGetValue(a, out var result);

            if (result == null)
                result = new List<ArchiveFileBase>();

            var list = new List<ArchiveFileBase>();
            foreach (var db in result)
                list.Add(db);

            return list;
        }
    }

    /// <summary>
    /// Returns an earliest time, not a latest one. It takes the first file, in _filesByDb order,
    /// whose header has MinDateTime or MinEventDateTime, and returns DateTimeUtils.Min of those two
    /// values. After SortFilesByTime that is the file with the smallest MinDateTime. New-archive
    /// and unknown parts give null.
    /// </summary>
    public DateTime? GetLastArchiveTime(Guid a)
    {
        var dbId = a;

        lock (_lock)
        {
            var part = GetLogicDriveParts().Find(p => p.Id == dbId);
            if (part != null && !part.IsNewArchive)
            {
                var dbList = GetDbFiles(dbId);
                if (dbList != null && dbList.Count > 0)
                    foreach (var db in dbList)
                        if (db.Header != null)
                        {
                            var dateTime = db.Header.MinDateTime;
                            if (dateTime == null)
                            {
                                dateTime = db.Header.MinEventDateTime;
                                if (dateTime == null)
                                    continue;
                            }

                            return DateTimeUtils.Min(db.Header.MinDateTime,
                                db.Header.MinEventDateTime);
                        }
            }

            return null;
        }
    }

    /// <summary>
    /// Part order puts the Cur and Prev parts by start time first, so the first part with a time
    /// gives the earliest time in the archive. New-archive parts always give null here.
    /// </summary>
    public DateTime? GetMinTime()
    {
        lock (_lock)
        {
            var parts = GetLogicDriveParts();
            if (parts != null && parts.Count > 0)
                foreach (var part in parts)
                {
                    var dateTimeTemp = GetLastArchiveTime(part.Id);
                    if (dateTimeTemp.HasValue)
                        return dateTimeTemp;
                }

            return null;
        }
    }

    /// <summary>
    /// Walks parts and then files in reverse and returns DateTimeUtils.Max of MaxDateTime and
    /// MaxEventDateTime from the last file that has either. Reversing is allowed because
    /// GetLogicDriveParts and GetDbFiles both return new lists.
    /// </summary>
    public DateTime? GetMaxTime()
    {
        lock (_lock)
        {
            var parts = GetLogicDriveParts();
            if (parts != null && parts.Count > 0)
            {
                parts.Reverse();
                foreach (var part in parts)
                    if (!part.IsNewArchive)
                    {
                        var dbList = GetDbFiles(part.Id);
                        if (dbList != null && dbList.Count > 0)
                        {
                            dbList.Reverse();
                            foreach (var db in dbList)
                                if (db.Header != null)
                                {
                                    var dateTime = db.Header.MaxDateTime;
                                    if (dateTime == null)
                                    {
                                        dateTime = db.Header.MaxEventDateTime;
                                        if (dateTime == null)
                                            continue;
                                    }

                                    return DateTimeUtils.Max(db.Header.MaxDateTime,
                                        db.Header.MaxEventDateTime);
                                }
                        }
                    }
            }

            return null;
        }
    }

    /// <summary>
    /// Searches source `a` from the newest file to the oldest for the file holding channel `b` at
    /// time `e`. A file whose first and last frame times bracket `e` is returned at once.
    /// Otherwise, the newest file with any frame for the channel becomes the result, and older
    /// files replace it while their last frame is still at or after `e`. An unknown source gives
    /// null.
    /// </summary>
    public ArchiveFileBase FindFrameFile(Guid a, Guid b, DateTime e, bool i, FrameTypes t)
    {
        lock (_lock)
        {
            if (!_orderedFiles.ContainsKey(a))
                return null;

            ArchiveFileBase result = null;

            switch (t)
            {
                case FrameTypes.Video:
                    if (i)
                    {
                        for (var index = _orderedFiles[a].Count - 1; index >= 0; index--)
                        {
                            var db = _orderedFiles[a][index];

                            var maxDateTime = db.Header.MaxDateTime;
                            if (!maxDateTime.HasValue)
                                continue;
                            // Stop once a file ends before `e` and a candidate already exists.
                            // Example: with F1 (08–09) and F2 (10–11) and e = 09:30, F2 becomes
                            // the result without bracketing `e`, then F1 ends before 09:30, so F2
                            // is returned.
                            if (maxDateTime.GetValueOrDefault() < e && result != null)
                                break;

                            var frameDateTimeTemp = db.Header.GetLastFrameDateTime(b, t);
                            // Files with no frame for this channel are skipped. Once a result
                            // exists, files whose last channel frame is before `e` are skipped
                            // too.
                            if (!frameDateTimeTemp.HasValue || (frameDateTimeTemp.GetValueOrDefault() < e && result != null))
                                continue;
                            result = db;
                            var firstFrameTime = db.Header.GetFirstFrameDateTime(b, t);
                            if (firstFrameTime != null && frameDateTimeTemp != null &&
                                frameDateTimeTemp >= e)
                                if (firstFrameTime <= e)
                                    return result;
                        }
                    }
                    else
                    {
                        for (var index = _orderedFiles[a].Count - 1; index >= 0; index--)
                        {
                            var db = _orderedFiles[a][index];

                            //Если дата-время последнего кадра, относящегося к БД больще искомого дата-времени, то продолжается поиск; иначе - БД найдена последняя на указанную дату.
                            var maxDateTime = db.Header.MaxDateTime;
                            if (!maxDateTime.HasValue)
                                continue;
                            // In this branch the stop also swaps the result for the file
                            // RegisterFrame recorded for the channel, when that file is registered
                            // under source `a`.
                            if (maxDateTime.GetValueOrDefault() < e && result != null)
                            {
                                var videoChannelId = GetLastFrameId(b, t);
                                if (videoChannelId != Guid.Empty && _filesById[a].ContainsKey(videoChannelId))
                                    result = _filesById[a][videoChannelId];
                                break;
                            }

                            var frameDateTimeTemp = db.Header.GetLastFrameDateTime(b, t);
                            if (!frameDateTimeTemp.HasValue || (frameDateTimeTemp.GetValueOrDefault() < e && result != null))
                                continue;

                            result = _orderedFiles[a][index];
                            var firstFrameTime = db.Header.GetFirstFrameDateTime(b, t);
                            if (firstFrameTime != null && frameDateTimeTemp != null &&
                                frameDateTimeTemp >= e)
                                if (firstFrameTime <= e)
                                    return result;
                        }
                    }

                    break;
                case FrameTypes.Sound:
                    if (i)
                    {
                        for (var index = _orderedFiles[a].Count - 1; index >= 0; index--)
                        {
                            var db = _orderedFiles[a][index];
                            // Same walk as the video branch, but using MaxSoundDateTime to decide
                            // when to stop.
                            var maxDateTime = db.Header.MaxSoundDateTime;
                            if (!maxDateTime.HasValue)
                                continue;
                            if (maxDateTime.GetValueOrDefault() < e && result != null)
                                break;

                            var frameDateTimeTemp = db.Header.GetLastFrameDateTime(b, t);
                            if (!frameDateTimeTemp.HasValue || (frameDateTimeTemp.GetValueOrDefault() < e && result != null))
                                continue;
                            result = db;
                            var firstFrameTime = db.Header.GetFirstFrameDateTime(b, t);
                            if (firstFrameTime != null && frameDateTimeTemp != null && frameDateTimeTemp >= e && firstFrameTime <= e)
                                return result;
                        }
                    }
                    else
                    {
                        for (var index = _orderedFiles[a].Count - 1; index >= 0; index--)
                        {
                            var db = _orderedFiles[a][index];
                            //Если дата-время последнего кадра, относящегося к БД больше искомого дата-времени, то продолжается поиск; иначе - БД найдена последняя на указанную дату.
                            var maxDateTime = db.Header.MaxSoundDateTime;
                            if (!maxDateTime.HasValue)
                                continue;
                            // As in the video branch, the stop prefers the file RegisterFrame
                            // recorded for the channel's sound, when it is registered under source
                            // `a`.
                            if (maxDateTime.GetValueOrDefault() < e && result != null)
                            {
                                var audioChannelId = GetLastFrameId(b, t);
                                if (audioChannelId != Guid.Empty && _filesById[a].ContainsKey(audioChannelId))
                                    result = _filesById[a][audioChannelId];
                                break;
                            }

                            var frameDateTimeTemp = db.Header.GetLastFrameDateTime(b, t);
                            if (!frameDateTimeTemp.HasValue || (frameDateTimeTemp.GetValueOrDefault() < e && result != null))
                                continue;

                            result = _orderedFiles[a][index];
                            var firstFrameTime = db.Header.GetFirstFrameDateTime(b, t);
                            if (firstFrameTime != null && frameDateTimeTemp != null && frameDateTimeTemp >= e && firstFrameTime <= e)
                                return result;
                        }
                    }

                    break;
            }

            return result;
        }
    }

    /// <summary>
    /// Orders files by header MinDateTime, ascending. A file with no header or no MinDateTime sorts
    /// after one that has it. Example: files with 09:00, null and 08:00 sort as 08:00, 09:00, null.
    /// </summary>
    private static int CompareFilesByMinTime(ArchiveFileBase a, ArchiveFileBase b)
    {
        var firstDbDescriptor = a;
        var secondDbDescriptor = b;
        if (firstDbDescriptor.Header == null ||
            firstDbDescriptor.Header.MinDateTime == null)
            return 1;

        if (secondDbDescriptor.Header == null ||
            secondDbDescriptor.Header.MinDateTime == null)
            return -1;

        if (firstDbDescriptor.Header.MinDateTime ==
            secondDbDescriptor.Header.MinDateTime)
            return 0;

        if (firstDbDescriptor.Header.MinDateTime <
            secondDbDescriptor.Header.MinDateTime)
            return -1;

        return 1;
    }

    /// <summary>
    /// Sorts every per-source ordered list and every database list in place. List.Sort is not
    /// stable, so files with equal MinDateTime may change places.
    /// </summary>
    public void SortFilesByTime()
    {
        lock (_lock)
        {
            foreach (var pair in _orderedFiles)
                pair.Value.Sort(CompareFilesByMinTime);
            foreach (var dbList in _filesByDb.Values)
                dbList.Sort(CompareFilesByMinTime);
        }
    }

    /// <summary>
    /// The interface's refresh only re-sorts files, which restores the time order that
    /// FindFrameFile and GetLastArchiveTime depend on.
    /// </summary>
    void IArchiveService.Refresh()
    {
        SortFilesByTime();
    }

    /// <summary>
    /// Returns a copy of the values in dictionary order, which is not a time order. Throws when `a`
    /// is unknown.
    /// </summary>
    public List<ArchiveFileBase> GetPartFiles(Guid a)
    {
        lock (_lock)
        {
            return new List<ArchiveFileBase>(_filesById[a].Values);
        }
    }

    /// <summary>
    /// Looks in every source's index and returns the first non-null match. Null is returned when no
    /// source holds the id.
    /// </summary>
    public ArchiveFileBase FindFileById(Guid a)
    {
        lock (_lock)
        {
            foreach (var dict in _filesById.Values)
                if (dict.TryGetValue(a, out var config))
                    if (config != null)
                        return config;
            return null;
        }
    }

    #region Утилиты

    /// <summary>
    /// Sums the lengths of the files in the part's drive database folder whose name without
    /// extension matches, ignoring case, the name FirebirdTable.GetDatabaseFilePath builds for the
    /// part id. Files with the same base name and different extensions are all counted. A missing
    /// folder or any error gives 0 or a partial sum.
    /// </summary>
    private long GetDbFileSize(ArchiveLogicDrivePart a)
    {
        long totalSize = 0;

        try
        {
            foreach (var pair in _logicDrives)
            {
                var mapping = pair.Value;
                var logicDriveId = pair.Key;
                var logicDriveConfig = mapping.Config;
                if (logicDriveId == a.LogicDriveId)
                {
                    var dataFolder = Path.Combine(logicDriveConfig.ArchiveBaseDirectory,
                        ArchiveManager.DbFolderName);
                    if (Directory.Exists(dataFolder))
                    {
                        var dbFilePaths = Directory.GetFiles(dataFolder);
                        foreach (var dbFilePath in dbFilePaths)
                            try
                            {
                                var dbFileName = Path.GetFileNameWithoutExtension(dbFilePath);
                                if (dbFileName != null)
                                {
                                    var dbNameRequired =
                                        FirebirdTable.GetDatabaseFilePath(dataFolder, a.Id,
                                            "ext");
                                    dbNameRequired = Path.GetFileNameWithoutExtension(dbNameRequired);
                                    if (string.Equals(dbFileName, dbNameRequired,
                                        StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        var fileInfo = new FileInfo(dbFilePath);
                                        totalSize += fileInfo.Length;
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                LoggerFactory.LogException(x,
                                    "Ошибка при запросе размера файла Базы данных 1.");
                            }
                    }
                }
            }
        }
        catch (Exception x)
        {
            LoggerFactory.LogException(x, "Ошибка при запросе размера файла Базы данных 2.");
        }

        return totalSize;
    }

    #endregion

    /// <summary>
    /// Used as a method-group predicate in CreateArchiveDrive to keep only new-archive parts.
    /// </summary>
    private bool IsNewArchivePart(ArchiveLogicDrivePart a)
    {
        var part = a;
        return part.IsNewArchive;
    }
}
