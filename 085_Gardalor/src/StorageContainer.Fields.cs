using Gardalor;
using System;
using System.Collections.Generic;

/// <summary>
/// The storage container's fields, as its constructor sets them and its body reads them.
/// </summary>
internal partial class StorageContainer
{
    /// <summary>
    /// The name of the channel info file each drive holds in its root (nothing fixes it; the plainest name).
    /// </summary>
    private const string LastWorkInfoFileName = "LastWorkInfo";

    private readonly Dictionary<Guid, DriveCacheService> _driveManagers;
    private readonly List<DriveCacheService> _driveManagersCollection;
    private readonly object _addedFilesCriticalSection;
    private readonly IArchiveCleaner _externalArchiveFreeSpaceCleaner;
    private readonly Guid _containerId;
    private readonly long _deleteFilesPortionInBytes;
    private readonly double _archiveTailMaxFragmentationInMinutes;
    private readonly PendingDataWatcher _descriptionSaver;
    private readonly IArchiveFileIndex _filesCache;
    private readonly ULocker readLock;
    private readonly IBytesMemoryManager _locker;
    private readonly StorageSizeEstimator _sizeEstimator;
    private readonly int _maxParallelTasksForLoadArchive;
    private readonly ArchiveIndexPreloader _localLinksCache;
    private readonly NamedAsyncExecutor _asyncExecutor;
    private volatile bool _canWorking;
    private int _watchTimeForSaveLinks;
}
