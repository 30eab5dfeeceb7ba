/*
 * Declares the contracts the archive code is written against: storage drives, file indexes,
 * readers and writers, database backup, and plain value holders, plus one delegate and three
 * constant classes. The types depend on one another mostly by return type. An IArchiveDrive makes
 * an IArchiveFileReader, which opens an IArchiveReadSession. An IWriterFactory makes an
 * IArchiveWriterFactory, which opens an IArchiveWriter. An IIndexWorkerFactory takes an
 * IFileLinkRegistry and yields an IArchiveIndexWorker. Readers, sessions, writers, both
 * writer-level factories, streams and the compactor are disposable, so each object obtained down
 * these chains carries its own Dispose obligation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Disposable, and handed out by both IArchiveDrive.CreateFileReader and every IReaderFactory
/// method, so a caller gets the same contract whichever way the reader was obtained.
/// </summary>
internal interface IArchiveFileReader : IDisposable {
    FileHandleRecord CurrentFile {
        get;
    }
    /// <summary>
    /// The session returned here is itself IDisposable, separate from the reader that opened it.
    /// </summary>
    IArchiveReadSession OpenSession(DateTime time, Gardalor.NewArchive.SearchTypes searchType, bool exact);
    FileLinks GetFileLinks();
}

internal interface IDriveSpaceInfo {
    long GetDriveOccupiedBytes();
}

internal interface IChannelModeProvider {
    Gardalor.Config.ChannelArchiveModes GetChannelArchiveMode(MediaDescription mediaDescription);
}

internal interface IFileLinkStore {
    void SetFileLinks(IntPtr handle, FileLinks links);
    FileLinks ReadFileLinks(IntPtr handle);
    void RemoveFileLinks(IntPtr handle);
}

/// <summary>
/// These are const fields, so their string values are copied into every compiled use within the
/// assembly. DeleteBackupTaskName is spelled out as its own literal rather than built from
/// BackupTaskName plus "_Delete", so renaming one leaves the other unchanged.
/// </summary>
internal static class BackupTaskNames {
    public const string BackupTaskName = "DatabaseBackup";
    public const string DeleteBackupTaskName = "DatabaseBackup_Delete";
}

internal interface IDriveAvailability {
    bool IsDriveAvailable(Guid drive, bool needAdditionalCheck);
    void SetDriveAsUnavailable(Guid drive);
    void SetDriveAsAvailable(Guid drive);
}

/// <summary>
/// A disposable factory that is itself returned by IWriterFactory.OpenWriter, so opening a writer
/// takes two steps: first OpenWriter(duration), then OpenWriterSession(channelId, duration).
/// </summary>
internal interface IArchiveWriterFactory : IDisposable {
    IArchiveWriter OpenWriterSession(int channelId, double duration);
}

/// <summary>
/// Shares ApplyDriveConfig, TryLockDrive, StopAll and GetManagerState with IArchiveDrive, with
/// identical signatures but no inheritance. A class implementing both interfaces satisfies these
/// four with one method each.
/// </summary>
internal interface IArchiveManager {
    void ApplyDriveConfig(DriveConfig config);
    bool TryLockDrive(Guid driveId, int timeoutMs);
    Gardalor.NewArchive.IMediaReader<MediaDescription> CreateMediaReader(MediaDescription media, bool forward);
    void StartAll();
    void StopAll();
    IEnumerable<ArchiveEntry> GetArchiveEntries();
    void ReloadDrives();
    ArchiveState GetManagerState();
}

internal interface IFolderRegistry {
    void AddFolder(string path);
    void RemoveFolder(string path);
}

internal interface IArchiveRecordStore {
    RecordReference FindRecord(IArchiveRepository repository, long position);
    void UpdateDriveLength(Guid driveId, long length);
    void ReserveDriveSpace(Guid driveId, long bytes);
}

internal interface IMediaEntryRegistry {
    void AddEntry(ArchiveContainer container, MediaEntry entry);
    bool TryGetEntryByMedia(MediaDescription media, out MediaEntry entry);
    bool TryGetEntryByDrive(ArchiveContainer container, out MediaEntry entry);
    List<MediaEntryInfo> GetEntriesFor(MediaDescription media);
    MediaEntryRegistryState CaptureState();
    void RestoreState(MediaEntryRegistryState state);
}

internal interface IRecordProcessor {
    void ProcessRecord(RecordItem item);
}

internal interface IMediaLinkRegistry {
    void LinkMedia(Guid driveId, MediaDescription media);
    void UnlinkMedia(Guid driveId, MediaDescription media);
    ReadOnlyCollection<MediaDescription> GetLinkedMedia(Guid driveId);
}

/// <summary>
/// Exposes its index through ArchiveIndex, whose RegisterFile and GetFilesInRange have the same
/// signatures as the two IFileRegistry members.
/// </summary>
internal interface IArchiveDrive {
    Guid DriveId {
        get;
    }
    IArchiveIndex ArchiveIndex {
        get;
    }
    /// <summary>
    /// The @ prefix lets the contextual keyword file serve as an ordinary parameter name; named
    /// arguments are still written as file:.
    /// </summary>
    IArchiveFileReader CreateFileReader(FileHandleRecord @file);
    void ApplyDriveConfig(DriveConfig config);
    bool TryLockDrive(Guid driveId, int timeoutMs);
    void LoadAchive();
    void StopAll();
    void UpdateDescriptionsFiles();
    ArchiveState GetManagerState();
}

internal interface IFileLinkLoader {
    FileLinks LoadFileLinks(FileHandleRecord @file);
}

/// <summary>
/// FindNextFile, FindPrevFile, SetFileSize and TryGetDriveTime are declared here and again in
/// ISearchableFileIndex, with identical signatures but no shared base interface.
/// </summary>
internal interface IArchiveFileIndex {
    void AddFile(FileHandleRecord file);
    void RemoveFile(FileHandleRecord file);
    FileHandleRecord FindNextFile(FileHandleRecord file);
    FileHandleRecord FindPrevFile(FileHandleRecord file);
    bool ContainsFile(FileHandleRecord file);
    void SetFileSize(FileHandleRecord file, long size);
    bool TryGetDriveTime(Guid driveId, out DateTime time);
}

internal interface IArchiveWriter : IDisposable {
    void SetEndTime(DateTime? endTime);
}

/// <summary>
/// Overloads are told apart by their first argument: a DateTime with a search type, or an existing
/// FileHandleRecord. Every method returns the same reader type.
/// </summary>
internal interface IReaderFactory {
    IArchiveFileReader TryCreateReader(DateTime dateTime, Gardalor.NewArchive.SearchTypes searchType);
    IArchiveFileReader TryCreateReader(FileHandleRecord @file);
    IArchiveFileReader TryCreateNextReader(FileHandleRecord @file);
    IArchiveFileReader TryCreatePrevReader(FileHandleRecord @file);
}

/// <summary>
/// Public, so every type in its signatures, IDatabaseFile included, must also be public or the
/// interface will not compile. Each void operation has a bool query taking the same file:
/// BackupFile with CanBackup, RestoreFile with CanRestore, UnlockFile with CanUnlock, FixateFile
/// with CanFixate.
/// </summary>
public interface IDatabaseBackupService {
    /// <summary>
    /// The default timeoutMs of 0 is compiled into each caller, so changing it affects only callers
    /// that are recompiled.
    /// </summary>
    void BackupFile(IDatabaseFile dbFile, int timeoutMs = 0);
    void RestoreFile(IDatabaseFile dbFile, int timeoutMs = 0);
    void UnlockFile(IDatabaseFile dbFile, int timeoutMs = 0);
    void FixateFile(IDatabaseFile dbFile, int timeoutMs = 0);
    bool CanBackup(IDatabaseFile dbFile);
    bool CanRestore(IDatabaseFile dbFile);
    void CancelOperation(IDatabaseFile dbFile);
    bool FinalizeFileRestore(IDatabaseFile dbFile);
    string GetBackupPath(string dbPath);
    bool CanFixate(IDatabaseFile dbFile);
    bool CanUnlock(IDatabaseFile dbFile);
}

internal interface IArchiveIndexWriter {
    void AddIndex(ArchiveIndexInfo index);
    bool TryGetIndex(out ArchiveIndexInfo index, out List<ArchiveIndexInfo> indexes);
    void RemoveIndex(ArchiveIndexInfo index);
}

/// <summary>
/// Public, so its signatures may only use types that are at least as accessible as the interface
/// itself.
/// </summary>
public interface IArchiveService {
    bool IsRunning();
    bool TryGetDriveSize(Guid driveId, out long size);
    void DeleteOlderThan(double days);
    void StopService();
    Guid RegisterDrive(DateTime startTime, bool isActive, Gardalor.NewArchive.ArchiveTypes archiveType);
    void SetStartTime(DateTime startTime);
    bool TryGetDriveMinTime(Guid driveId, out DateTime minTime);
    List<Gardalor.Archiving.ArchiveLogicDrivePart> GetAllDriveParts();
    List<Gardalor.Archiving.ArchiveLogicDrivePart> GetDrivePartsByType(Gardalor.NewArchive.ArchiveTypes archiveType);
    Gardalor.Archiving.ArchiveLogicDriveConfig GetDriveConfig(Guid driveId);
    DateTime? GetDriveLastTime(Guid driveId);
}

/// <summary>
/// Takes no arguments and returns nothing, so handlers receive no sender or event data. When
/// several handlers are combined into one delegate instance, invoking it runs each of them in turn.
/// </summary>
public delegate void ArchiveCompletedHandler();

internal interface IFreeSpaceManager {
    bool CanFreeSpace();
    bool TryFreeSpace(Guid driveId, out long deletedBytes);
    void DeleteFilesByMaxDeepness(double maxDeepnessInDays);
    bool TryGetMinArchiveTime(Guid driveId, out DateTime result);
}

/// <summary>
/// The duration given here is asked for again by IArchiveWriterFactory.OpenWriterSession, so the
/// caller supplies it at both steps.
/// </summary>
internal interface IWriterFactory {
    IArchiveWriterFactory OpenWriter(double duration);
}

internal interface IDriveIdProvider {
    int GetNextDriveId();
    bool IsDriveIdUsed(int driveId);
    bool TryLockDriveId(int driveId);
}

internal interface ISearchableFileIndex {
    FileHandleRecord FindNextFile(FileHandleRecord file);
    FileHandleRecord FindPrevFile(FileHandleRecord file);
    void AddFileLink(FileHandleRecord file);
    void FlushIndex();
    void RemoveFile(FileHandleRecord file);
    double GetArchiveDepth(DateTime time);
    void SetFileSize(FileHandleRecord file, long size);
    bool TryGetDriveTime(Guid driveId, out DateTime time);
}

internal interface IFileLinkRegistry {
    void RegisterFileLinks(FileHandleRecord file, FileLinks links);
}

/// <summary>
/// Of its three bool methods, the two Try methods also return data through an out parameter.
/// TerminateAndWait reports its result only through the bool, given a wait budget in milliseconds.
/// </summary>
internal interface IArchiveIndexWorker {
    void AddFileToIndex(FileHandleRecord file);
    void RemoveFileFromIndex(FileHandleRecord file);
    bool TerminateAndWait(int waitMs);
    bool TrySaveArchiveIndex(ArchiveIndexInfo index, FileLinks[] fileLinkses);
    bool TryGetIndexInfo(IndexRequest request, out ArchiveIndexState state);
    void FlushIndexes();
    void MergeIndexEntries(List<Gardalor.NewArchive.ValueWithTime<FileHandleRecord>> files, List<FileLinks> links, ArchiveIndexInfo index);
}

internal interface IArchiveIndex {
    FileHandleRecord FindFileByKey(ArchiveContainer container);
    List<FileHandleRecord> GetFilesInRange(long bytes, List<IArchiveRepository> repositories);
    void RegisterFile(FileHandleRecord file);
    void AddFileLink(FileHandleRecord file);
    void SetFileSize(FileHandleRecord file, long size);
    FileHandleRecord FindFile(ArchiveContainer container, DateTime time, Gardalor.NewArchive.SearchTypes searchType);
    FileHandleRecord FindNextFileInIndex(FileHandleRecord file);
    FileHandleRecord FindPrevFileInIndex(FileHandleRecord file);
    IEnumerable<ArchiveEntry> GetArchiveEntries();
    List<FileHandleRecord> GetAllFiles();
    List<Gardalor.NewArchive.RecordFragment> GetRecordFragments(ArchiveContainer container, DateTime time);
    List<Gardalor.Archiving.ArchiveDateTimeInterval> GetArchiveIntervals(ArchiveContainer container, DateTime from, DateTime to);
    void ClearIndex();
    void FlushFile(ArchiveContainer container);
    bool TryGetDriveTime(Guid driveId, out DateTime time);
    bool TryGetFileTime(ArchiveContainer container, out DateTime time);
}

internal interface IFileRecordProvider {
    MediaEntryInfo GetMediaEntryInfo(ArchiveContainer container);
}

internal interface ITimeRange {
    DateTime StartTime {
        get;
    }
    DateTime EndTime {
        get;
    }
}

internal interface ISegmentAccessPolicy {
    bool SaveIndex(ArchiveIndexEntry entry);
    bool ContainsArchive(ArchiveIndexEntry entry);
}

internal interface IIndexWorkerFactory {
    /// <summary>
    /// Returns the worker and, through two out parameters, a handle list and a state object. The
    /// language requires both to be assigned whenever the method returns normally.
    /// </summary>
    IArchiveIndexWorker CreateWorker(IFileLinkRegistry registry, out List<IntPtr> handles, out IndexWorkerState state);
}

/// <summary>
/// Two overloads, one of them taking a timeout in milliseconds. Both hand back a SemaphoreLease.
/// </summary>
internal interface IArchiveCursorSource {
    SemaphoreLease AcquireLease();
    SemaphoreLease AcquireLease(int timeoutMs);
}

internal interface IFileNavigator {
    FileHandleRecord TryFindNextFile(FileHandleRecord @file);
    FileHandleRecord TryFindPrevFile(FileHandleRecord @file);
}

internal interface ITimeSeriesSearcher {
    bool TryFindInterval(List<ITimeRange> ranges, DateTime time, double tolerance, out ITimeRange range);
}

/// <summary>
/// Shares Position (get and set) and Length with IReadableStream, but offers writing and SetLength
/// where that one offers only ReadBytes.
/// </summary>
internal interface IRandomAccessStream : IDisposable {
    long Position {
        get;
        set;
    }
    long Length {
        get;
    }
    void Write(byte[] buffer, int offset, int count);
    void SetLength(long length);
}

internal interface IRecordSizeCalculator {
    long EstimateFileSize(ChannelDescriptor channel, IArchiveRepository repository);
}

internal interface IArchiveReadSession : IDisposable {
    void AttachFile(ArchiveSessionTarget target);
}

internal interface IFrameArchiveSink {
    void ProcessFrameForArchiveSave(Gardalor.RealTimeFrameProviding.RawFrameWrapper frame);
    bool QueryFrameForArchiveSave(out Gardalor.RealTimeFrameProviding.RawFrameWrapper[] frames, bool sourceReachEndOfArchive);
}

internal interface IVideoFrameProcessor {
    DateTime GetLastFrameTime();
    void ProcessVideoFrame(Gardalor.RealTimeFrameProviding.RawFrameWrapper fr);
}

/// <summary>
/// The values are doubles in milliseconds: 30000 is 30 seconds and 5000 is 5 seconds. Being const,
/// they are fixed at compile time for each use.
/// </summary>
internal static class ArchiveTimings {
    public const double ArchiveCheckIntervalMs = 30000d;
    public const double ArchiveRetryDelayMs = 5000d;
}

internal interface IRecordLookup {
    RecordLookupResult Lookup(RecordQuery query);
}

/// <summary>
/// Holds its ranges as ITimeRange, the same type that ITimeSeriesSearcher searches and
/// IArchiveQueue carries.
/// </summary>
internal interface ITimeRangeRecord {
    void SetLastTime(DateTime time);
    List<ITimeRange> GetTimeRanges();
    void AddTimeRange(ITimeRange range);
    byte[] GetPayload();
    void SetPayload(byte[] payload);
}

/// <summary>
/// Read-only counterpart of IRandomAccessStream: ReadBytes takes an int count, while Position and
/// Length are longs.
/// </summary>
internal interface IReadableStream : IDisposable {
    long Position {
        get;
        set;
    }
    long Length {
        get;
    }
    byte[] ReadBytes(int count);
}

internal interface IDriveConfigApplier {
    void ApplyConfig(Guid driveId, DriveConfig config);
}

internal interface IDriveSizeStore {
    long GetDriveSize(Guid driveId);
    void SetDriveSize(Guid driveId, long size);
    void ResetDriveSizes();
}

/// <summary>
/// Both members match IArchiveIndex in name and signature, so an IArchiveIndex implementation can
/// satisfy this interface without new methods.
/// </summary>
internal interface IFileRegistry {
    void RegisterFile(FileHandleRecord file);
    List<FileHandleRecord> GetFilesInRange(long bytes, List<IArchiveRepository> repositories);
}

/// <summary>
/// HeaderCopyFileName holds the text "copy." followed by HeaderFileName, and JournalFileName holds
/// DatabaseFileName's text followed by " - journal". All are separate literals, so editing one does
/// not update the others.
/// </summary>
internal static class ArchiveFileNames {
    internal const string HeaderFileName = "hdr";
    internal const string HeaderCopyFileName = "copy.hdr";
    internal const string DatabaseFileName = "db3";
    internal const string JournalFileName = "db3 - journal";
    internal const string ReplicationFolderName = "replication";
}

internal interface IArchiveQueue {
    bool TryDequeue(out ITimeRange range);
    void Enqueue(ITimeRange range);
}

internal interface IArchiveTypeProvider {
    Gardalor.NewArchive.ArchiveTypes GetArchiveType();
}

/// <summary>
/// Reports how much ShrinkFile removed only through its out parameter, since the method returns
/// void.
/// </summary>
internal interface IArchiveCompactor : IDisposable {
    CompactionResult CompactFile(CompactionRequest request);
    bool IsCompactionNeeded();
    void ShrinkFile(out long shrinkedBytes);
}

internal interface IChannelScanner {
    int GetChannelCount();
    ChannelState GetChannelState(MediaDescription media);
    bool HasChannel(MediaDescription media);
}

/// <summary>
/// Public, because the public IDatabaseBackupService takes it as a parameter. Its Try methods
/// return bool, and each has an optional millisecond timeout that defaults to 0.
/// </summary>
public interface IDatabaseFile {
    bool IsOpen();
    bool TryLock(int timeoutMs = 0);
    bool TryRelease(int timeoutMs = 0);
    bool TryAcquireExclusive(int timeoutMs = 0);
    bool TryCommit(int timeoutMs = 0);
    bool TryRollback(int timeoutMs = 0);
    string GetPath();
    List<string> GetPendingFiles();
    int GetPageSize();
    int GetPageCount();
    DateTime GetLastModified();
    long GetFileSize();
    string GetChecksum();
    long GetFreeBytes();
    bool HasJournal();
    bool IsReadOnly();
}
