/*
 * Groups small archive helpers, each keeping its own state behind its own lock or with none. They
 * cover a size budget for preloading index data, and a service that loads one folder snapshot from
 * an on-drive index and hands out one limiter per layer key. A monitor turns submitted media
 * chunks into per-second rates and a summary of recently written drive types. The rest are a
 * sortable drive status and a per-drive running total. None of these types calls another, and the
 * monitor's GetArchiveType reports nothing until SetDrives has supplied drives whose ids match
 * submitted chunks.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Gardalor;
using Gardalor.NewArchive;
using DataType = ArchiveMediaDescriptionKey; // StorageContainer hands GetOrAddLimiter the stream's layer key
using Gardalor.Util;
using Archive;

using MacroscopSDK;

/// <summary>
/// Keeps a running total of reserved sizes against a fixed ceiling; CanAccept only tests the
/// budget, and only ApplyReservation moves the total.
/// </summary>
class ArchiveIndexPreloader : QueuedFlushScheduler
  {
  private long _CurrentValue;
  private readonly long _MaxValue;

  public ArchiveIndexPreloader(ILinkTable linkTable, long maxValue)
    : base(linkTable)
    {
    _MaxValue = maxValue;
    }

  protected override bool CanAccept(FileAccessEvent section, FolderSnapshot archiveWithIndex)
    {
    // A size that lands exactly on the ceiling is accepted: with a ceiling of 100 and 70 reserved,
    // size 30 passes (100 ≤ 100) and size 31 is refused.
    return _CurrentValue + archiveWithIndex.Size <= _MaxValue;
    }

  protected override void ApplyReservation(int currentArchSize, bool addToProgressBar)
    {
    // True adds and false subtracts, so a release has to pass the same size as its reservation to
    // bring the total back to where it was.
    if (addToProgressBar)
      _CurrentValue += currentArchSize;
    else
      _CurrentValue -= currentArchSize;
    }
  }

/// <summary>
/// Holds four collaborators that the constructor requires to be non-null, plus a map of limiters
/// filled on first request.
/// </summary>
class DriveCacheService
  {
  private readonly DriveArchiveStore _StorageDrive;
  private readonly IArchiveWriter _ArchiveIndexGenerator;
  private readonly ISequenceFilter _FolderIndexGenerator;
  private readonly IFileLinkUpdater _CachedManager;

  public DriveArchiveStore StorageDrive
    {
    get { return _StorageDrive; }
    }

  public IArchiveWriter ArchiveIndexGenerator
    {
    get { return _ArchiveIndexGenerator; }
    }

  public IFileLinkUpdater CachedManager
    {
    get { return _CachedManager; }
    }

  public ISequenceFilter FolderIndexGenerator
    {
    get { return _FolderIndexGenerator; }
    }

  private readonly Dictionary<DataType, RotatingSessionId> _DataTypeProgressCounterDictionary = new Dictionary<DataType, RotatingSessionId>();
  private readonly Object progressDictionaryMonitor = new Object();

  /// <summary>
  /// Возвращает объект для типа данных, создавая его при первом обращении
  /// </summary>
  /// <param name="dataType">Тип данных</param>
  public RotatingSessionId GetOrAddLimiter(DataType dataType)
    {
    // The check and the add run under one lock, so two threads asking for the same new key receive
    // one shared instance, not two.
    lock (progressDictionaryMonitor)
      {
      if (!_DataTypeProgressCounterDictionary.ContainsKey(dataType))
        {
        // Each key gets one instance with fixed arguments; later calls return that same object,
        // and nothing here ever removes an entry.
        _DataTypeProgressCounterDictionary.Add(dataType, new RotatingSessionId(24, 300));
        }

      return _DataTypeProgressCounterDictionary[dataType];
      }
    }

  public DriveCacheService(DriveArchiveStore storageDrive,
    IArchiveWriter archiveIndexGenerator, IFileLinkUpdater cachedManager,
    ISequenceFilter folderIndexGenerator)
    {
    if (storageDrive == null)
      throw new ArgumentNullException("storageDrive");
    if (archiveIndexGenerator == null)
      throw new ArgumentNullException("archiveIndexGenerator");
    if (cachedManager == null)
      throw new ArgumentNullException("cachedManager");
    if (folderIndexGenerator == null)
      throw new ArgumentNullException("folderIndexGenerator");

    _StorageDrive = storageDrive;
    _ArchiveIndexGenerator = archiveIndexGenerator;
    _CachedManager = cachedManager;
    _FolderIndexGenerator = folderIndexGenerator;
    }

  public FolderSnapshot LoadFolderIndex(FileAccessEvent fileEvent, ICursorProvider cursorProvider)
    {
    FolderSnapshot pos = null;
    ServerIdName frame;
    // When no frame matches the record header, nothing is read and the method returns null.
    if (_ArchiveIndexGenerator.TryGetFrame(fileEvent.Record.GetHeader(), out frame))
      {
      ArchiveIndex fileIndexSection = null;
      try
        {
        FolderSnapshot[] blocks;
        // The timing bracket covers only the disk read and deserialization; if either throws,
        // UnregisterPath is not reached.
        IPathRegistry tr = new ExecutionTimeLogger(ArchiveLogs.InfoLogger, true);
        tr.RegisterPath("Начало загрузки индекса с диска");

        using (IFrameStream file = _StorageDrive.OpenStream(frame))
          {
          // The whole stream is read in one call, with its length cast to int, and is split into
          // the index section and the snapshot array.
          BinarySerializer.ReadFileCollection(file.ReadBytes((int)file.Length), 0,
            _StorageDrive.StorageDrive.DriveId, out fileIndexSection, out blocks);
          }

        tr.UnregisterPath("Конец загрузки индекса с диска");

        // Each stored handle and the event pointer are converted with FromNative and compared with
        // Equals; the index found then selects from blocks, so Handles and blocks are used as
        // same-length, same-order arrays.
        int i = Array.FindIndex(fileIndexSection.Handles,
          h => ArchiveRecord.FromNative(h).Equals(ArchiveRecord.FromNative(fileEvent.Pointer)));

        // A pointer with no matching handle leaves the result null, the same result as a read
        // failure.
        if (i >= 0)
          {
          pos = blocks[i];
          }
        }
      catch (Exception ex)
        {
        // Every exception is logged and swallowed, so callers learn of a failure only through a
        // null result.
        ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли загрузить фрагменты с диска.");
        }
      finally
        {
        // Handles are freed whether or not a match was found; if deserialization never produced a
        // section, there is nothing to free.
        if (fileIndexSection != null)
          foreach (var item in fileIndexSection.Handles)
            ArchiveRecord.FreeNative(item);
        }
      }

    return pos;
    }

  public void StopAndWait(int channel)
    {
    _ArchiveIndexGenerator.TerminateAndWait(channel);
    }
  }

/// <summary>
/// Computes rates from chunks passed to Submit over windows longer than 5000 ms; each reader
/// returns 0 once its own timestamp is older than 10000 ms.
/// </summary>
class TransferRateMonitor : IChannelSink, IArchiveTypeProvider
  {
  private long _TotalUsedSpaceBytes;

  private long _TotalArchivedBytes;
  private int _InsideTickCount;
  private long _TotalVideoArchivedBytes;
  private long _TotalAudioArchivedBytes;
  /// <summary>
  /// These two counters grow by one per chunk, not by chunk size, so the per-type rates are chunks
  /// per second while TotalRate is size per second.
  /// </summary>
  private long _TotalVideoArchivedBytesInside;
  private long _TotalAudioArchivedBytesInside;
  private int _IndexDownloadTime;
  private int _AudioDownloadTime;
  /// <summary>
  /// Snapshot of the running size total at the start of the current window; the next total rate
  /// uses the difference from it.
  /// </summary>
  private long _InsideArchivedBytes;
  private long _TotalVideoInsideArchivedBytes;
  private long _TotalAudioInsideArchivedBytes;
  private static int _MinUpdateInfoIntervalMs = 5000;

  public long TotalRate()
    {
    lock (_Monitor)
      {
      // A stale window reads as zero rather than as the last computed value.
      if (TimeoutChecks.IsTimedOut(_InsideTickCount, _MinUpdateInfoIntervalMs * 2))
        return 0;
      return _TotalUsedSpaceBytes;
      }
    }

  public long FirstFrameTypeRate()
    {
    lock (_Monitor)
      {
      if (TimeoutChecks.IsTimedOut(_IndexDownloadTime, _MinUpdateInfoIntervalMs * 2))
        return 0;
      return _TotalVideoArchivedBytes;
      }
    }

  public long SecondFrameTypeRate()
    {
    lock (_Monitor)
      {
      if (TimeoutChecks.IsTimedOut(_AudioDownloadTime, _MinUpdateInfoIntervalMs * 2))
        return 0;
      return _TotalAudioArchivedBytes;
      }
    }

  public void Submit(Guid driveId, MediaChunk archSect)
    {
    lock (_Monitor)
      {
      // The per-drive write time is what GetArchiveType later filters on.
      _MaintenanceTime[driveId] = DateTime.UtcNow;

      int approximateLength = archSect.GetSize();

      _TotalArchivedBytes += approximateLength;

      // Учитываем записанные видео и аудио
      FrameTypes currentFrameType = archSect.Description.MediaType == Gardalor.NewArchive.MediaTypes.Video ? FrameTypes.Video : FrameTypes.Audio;
      if (currentFrameType == FrameTypes.Video)
        {
        ++_TotalVideoArchivedBytesInside;
        }
      else if (currentFrameType == FrameTypes.Audio)
        {
        ++_TotalAudioArchivedBytesInside;
        }

      int currentTickCount = Environment.TickCount;

      // Сбрасываем, если в первый раз или переполнили тик каунт
      if (_InsideTickCount == 0 || currentTickCount - _InsideTickCount < 0)
        {
        _InsideTickCount = currentTickCount;

        _IndexDownloadTime = currentTickCount;
        _AudioDownloadTime = currentTickCount;

        return;
        }

      if (currentTickCount - _InsideTickCount > _MinUpdateInfoIntervalMs)
        {
        // Division is by whole seconds: 7300 ms elapsed gives 7, so 14000 over that window gives
        // 2000. This branch needs more than 5000 ms, and the per-type timestamps are never later
        // than the window start, so every divisor here is at least 5.
        _TotalUsedSpaceBytes = (_TotalArchivedBytes - _InsideArchivedBytes) / ((currentTickCount - _InsideTickCount) / 1000);

        // Only the type of the chunk that closes the window is recomputed.
        if (currentFrameType == FrameTypes.Video)
          {
          _TotalVideoArchivedBytes = (_TotalVideoArchivedBytesInside - _TotalVideoInsideArchivedBytes) / ((currentTickCount - _IndexDownloadTime) / 1000);

          _IndexDownloadTime = currentTickCount;

          _TotalVideoInsideArchivedBytes = _TotalVideoArchivedBytesInside;
          }
        else if (currentFrameType == FrameTypes.Audio)
          {
          _TotalAudioArchivedBytes = (_TotalAudioArchivedBytesInside - _TotalAudioInsideArchivedBytes) / ((currentTickCount - _AudioDownloadTime) / 1000);

          _AudioDownloadTime = currentTickCount;

          _TotalAudioInsideArchivedBytes = _TotalAudioArchivedBytesInside;
          }

        // The shared window restarts; each type's rate spans the time since its own last update,
        // and a type that had no chunk in it keeps its previous rate until its own timestamp
        // expires.
        _InsideTickCount = currentTickCount;
        _InsideArchivedBytes = _TotalArchivedBytes;
        }
      }
    }

  /// <summary>
  /// _Monitor guards every mutable field of the class. Entries in _MaintenanceTime are added per
  /// drive and never removed.
  /// </summary>
  private readonly Dictionary<Guid, DateTime> _MaintenanceTime = new Dictionary<Guid, DateTime>();
  private readonly Object _Monitor = new Object();
  private List<DriveArchiveStore> _Drives = new List<DriveArchiveStore>();

  /// <summary>
  /// Возвращает объединённые типы драйвов, на которые недавно велась запись
  /// </summary>
  public ArchiveTypes GetArchiveType()
    {
    lock (_Monitor)
      {
      ArchiveTypes driveType=ArchiveTypes.None;

      foreach (var item in _MaintenanceTime)
        {
        // Drives that had no chunk in the last 10 seconds contribute nothing.
        if ((DateTime.UtcNow - item.Value).TotalSeconds > 10)
          continue;

        // The lookup uses the list given to SetDrives, so a drive id missing from that list is
        // ignored.
        DriveArchiveStore current = _Drives.Find((d) => d.StorageDrive.DriveId.Equals(item.Key));

        if (current != null)
          driveType |= CalculateDriveType(current);
        }

      return driveType;
      }
    }

  private static ArchiveTypes CalculateDriveType(DriveArchiveStore current)
    {
    // Duplicate takes priority when a drive is also marked Emergency, and a drive with neither
    // flag counts as Primary.
    if (current.StorageDrive.DuplicateDrive)
      return ArchiveTypes.Duplicate;
    else if (current.StorageDrive.EmergencyDrive)
      return ArchiveTypes.Emergency;
    else
      return ArchiveTypes.Primary;
    }

  /// <summary>
  /// Сохраняет локальный список драйвов для дальнейшего использования
  /// </summary>
  /// <param name="storageDrives">Список драйвов для сохранения</param>
  public void SetDrives(List<DriveArchiveStore> storageDrives)
    {
    lock (_Monitor)
      {
      // The caller's list is kept by reference, not copied, so later changes the caller makes to
      // that list reach GetArchiveType without going through this lock.
      _Drives = storageDrives;
      }
    }
  }

/// <summary>
/// Описывает драйв.
/// </summary>
class DriveStatus : IComparable<DriveStatus>
  {
  /// <summary>
  /// The drive.
  /// </summary>
  private DriveArchiveStore _Drive;
  /// <summary>
  /// The start.
  /// </summary>
  private double _Start;
  /// <summary>
  /// The end.
  /// </summary>
  private double _End;
  /// <summary>
  /// The offline.
  /// </summary>
  private bool _Offline;
  /// <summary>
  /// The pinned.
  /// </summary>
  private bool _IsPinned;
  /// <summary>
  /// Gets the drive.
  /// </summary>
  public DriveArchiveStore Drive
    {
    get { return _Drive; }
    private set { _Drive = value; }
    }
  /// <summary>
  /// Gets the start.
  /// </summary>
  public double Start
    {
    get { return _Start; }
    private set { _Start = value; }
    }
  /// <summary>
  /// Gets the end.
  /// </summary>
  public double End
    {
    get { return _End; }
    private set { _End = value; }
    }
  /// <summary>
  /// Gets a value indicating whether offline.
  /// </summary>
  public bool Offline
    {
    get { return _Offline; }
    private set { _Offline = value; }
    }
  /// <summary>
  /// Gets a value indicating whether pinned.
  /// </summary>
  public bool IsPinned
    {
    get { return _IsPinned; }
    private set { _IsPinned = value; }
    }
  /// <summary>
  /// Initializes a new instance of the <see cref="DriveStatus"/> class.
  /// </summary>
  /// <param name="drive">The drive.</param>
  /// <param name="offline">The offline.</param>
  /// <param name="start">The start.</param>
  /// <param name="end">The end.</param>
  /// <param name="isPinned">The pinned.</param>
  public DriveStatus(DriveArchiveStore drive, bool offline, double start, double end, bool isPinned)
    {
    IsPinned = isPinned;
    Offline = offline;
    Drive = drive;
    Start = start;
    End = end;
    }
  /// <summary>
  /// Compares to.
  /// </summary>
  /// <param name="other">The other.</param>
  /// <returns>The System.Int32.</returns>
  public int CompareTo(DriveStatus other)
    {
    // Booleans order false before true, so online drives come before offline ones, then unpinned
    // before pinned, then the shorter End − Start span. For example, two online unpinned drives
    // spanning 10 and 30 sort with the 10 first. The other argument must not be null.
    int offlineCompare = Offline.CompareTo(other.Offline);

    if (offlineCompare != 0)
      return offlineCompare;

    int pinnedCompare = IsPinned.CompareTo(other.IsPinned);

    if (pinnedCompare != 0)
      return pinnedCompare;

    double current = End - Start;
    double other1 = other.End - other.Start;

    return current.CompareTo(other1);
    }
  }

/// <summary>
/// Keeps a running total per drive id under one lock.
/// </summary>
class DriveUsageTracker : IPositionStore
  {
  public long GetPosition(Guid driveId)
    {
    lock (_Monitor)
      {
      long position;
      // An unknown drive reads as 0, and reading adds no entry.
      if (!_Positions.TryGetValue(driveId, out position))
        position = 0;
      return position;
      }
    }

  public void SetPosition(Guid driveId, long delta)
    {
    lock (_Monitor)
      {
      long position;
      if (!_Positions.TryGetValue(driveId, out position))
        position = 0;
      // Despite the name, this adds delta to the total: two calls with 5 give 10, and a negative
      // delta lowers it.
      _Positions[driveId] = position + delta;
      }
    }

  public void Flush()
    {
    lock (_Monitor)
      {
      // After Flush every drive reads 0 until its next SetPosition.
      _Positions.Clear();
      }
    }

  private readonly Dictionary<Guid, long> _Positions = new Dictionary<Guid, long>();
  private readonly Object _Monitor = new Object();
  }

/// <summary>
/// Fixes the base executor's other two constructor arguments at 1 and 128 and leaves only the name
/// to the caller.
/// </summary>
class NamedAsyncExecutor : AsyncExecutor
  {
  /// <summary>
  /// Инициализирует новый экземпляр класса <see cref="NamedAsyncExecutor"/>.
  /// </summary>
  /// <param name="name">
  /// Имя исполнителя
  /// </param>
  public NamedAsyncExecutor(string name)
    : base(name, 1, 128)
    {
    }
  }
