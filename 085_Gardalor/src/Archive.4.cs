/*
 * Declares the contracts of an archive subsystem as interfaces, plus two constant holders. The
 * contracts cover index loading, catalog queries, file-link storage, record queries, file readers,
 * file navigation, storage, quotas and buffering. The signatures link the pieces: IIndexLoader
 * takes an IFileLinkSaver and returns an IArchiveWriter, IArchiveDatabase exposes an
 * IArchiveStorage, IReaderFactory produces IFileReader instances that yield an IRecordWriter, and
 * IDurationFactory produces an IRecorderSession that opens ITimeSpanScope instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Archive;
using Gardalor.NewArchive;

internal interface IIndexLoader
{
	/// <summary>
	/// Returns the writer and also hands back the handle list and segment locator through out
	/// parameters, so one call gives the caller all three results.
	/// </summary>
	IArchiveWriter LoadIndex(IFileLinkSaver linkSaver, out List<IntPtr> handles, out SegmentLocator locator);
}

internal interface ISequenceSource
{
	int NextValue();
	bool HasValue(int value);
	bool IsValueSkipped(int value);
}

public interface IArchiveCatalog
{
	bool HasArchives();
	/// <summary>
	/// Follows the Try pattern, so callers should read size only when the method returns true.
	/// </summary>
	bool TryGetArchiveFileSize(Guid id, out long size);
	void SetRetentionDays(double days);
	void ClearCatalog();
	/// <summary>
	/// The new archive is identified by the returned Guid, which the id-taking members such as
	/// TryGetArchiveStart and GetArchiveConfig accept.
	/// </summary>
	Guid CreateArchive(DateTime fragmentStart, bool isSlaveArchive, Gardalor.NewArchive.ArchiveTypes archiveType);
	void SetArchiveEnd(DateTime end);
	bool TryGetArchiveStart(Guid id, out DateTime start);
	List<Gardalor.Archiving.ArchiveLogicDrivePart> GetArchiveParts();
	/// <summary>
	/// This overload narrows the parts to one archive type, while the parameterless overload above
	/// takes no filter.
	/// </summary>
	List<Gardalor.Archiving.ArchiveLogicDrivePart> GetArchiveParts(Gardalor.NewArchive.ArchiveTypes archiveType);
	Gardalor.Archiving.ArchiveLogicDriveConfig GetArchiveConfig(Guid id);
	/// <summary>
	/// The nullable return type lets an archive report no end value, so callers must handle null.
	/// </summary>
	DateTime? GetArchiveEnd(Guid id);
}

internal interface IFileLinkStore
{
	void SaveFileLink(ArchiveChannel channel, FileLink link);
	bool TryGetFileLink(MediaDescription media, out FileLink link);
	/// <summary>
	/// Overloads the lookup by channel instead of by media description, and both use the Try
	/// pattern with an out FileLink.
	/// </summary>
	bool TryGetFileLink(ArchiveChannel channel, out FileLink link);
	List<ArchiveEntry> GetEntries(MediaDescription media);
	ArchiveCursor GetCurrentCursor();
	void SetCursor(ArchiveCursor cursor);
}

internal interface IArchiveWriter
{
	void RegisterFile(ArchiveFile file);
	void UnregisterFile(ArchiveFile file);
	bool TerminateAndWait(int waitMs);
	bool TrySaveArchiveIndex(ArchiveIndex index, FileLinkSet[] fileLinkses);
	bool TryGetSegment(MediaSource source, out MediaSegment segment);
	void FlushPending();
	/// <summary>
	/// Each file is paired with a time through ValueWithTime and is saved together with the link
	/// sets and the index in one call.
	/// </summary>
	void SaveSegments(List<Gardalor.NewArchive.ValueWithTime<ArchiveFile>> files, List<FileLinkSet> links, ArchiveIndex index);
}

internal interface IRecordQuery
{
	DateTime GetRecordTime(MediaSource source);
	ArchiveTimestamp GetRecordTimestamp(MediaSource source);
	ArchiveTimestamp GetRecordTimestamp(MediaSegment segment);
	/// <summary>
	/// All three OpenStream overloads return an IPositionalStream, which is IDisposable, so the
	/// caller owns each stream and must dispose it.
	/// </summary>
	IPositionalStream OpenStream(MediaSource source, long position, bool flag);
	IPositionalStream OpenStream(MediaSegment segment, long position);
	IPositionalStream OpenStream(MediaPacket packet, long position);
	bool TryGetRecordState(MediaSource source, out bool state);
	bool IsSegmentReady(MediaSegment segment);
	bool IsRecordReady(MediaPacket packet);
	bool TryGetMaxPosition(out long position);
	bool HasRecordFor(ArchiveChannel channel, Guid id);
	IEnumerable<Guid> GetRecordIds();
	IEnumerable<Gardalor.NewArchive.ArchiveTypes> GetArchiveTypes(Guid id);
	IEnumerable<ArchiveScope> GetScopes(Guid id, Gardalor.NewArchive.ArchiveTypes archiveType);
	IEnumerable<Guid> FindRecordIds(Guid id, Gardalor.NewArchive.ArchiveTypes archiveType, ArchiveScope scope);
	/// <summary>
	/// Takes the same filters as FindRecordIds plus a lastId, which gives callers a point to
	/// continue a search from.
	/// </summary>
	IEnumerable<Guid> FindRecordIdsInRange(Guid id, Gardalor.NewArchive.ArchiveTypes archiveType, ArchiveScope scope, Guid lastId);
	IEnumerable<Guid> GetAllRecordIds();
	IEnumerable<Guid> GetRecordIdsFor(Guid id);
}

/// <summary>
/// Readers are disposable, and SeekRecords hands out an IRecordWriter, which is disposable too, so
/// the caller must dispose both.
/// </summary>
internal interface IFileReader : IDisposable
{
	ArchiveFile CurrentFile { get; }
	IRecordWriter SeekRecords(DateTime time, Gardalor.NewArchive.SearchTypes searchType, bool flag);
	FileLinkSet GetFileLinks();
}

internal interface IReaderFactory
{
	IFileReader TryCreateReader(DateTime dateTime, Gardalor.NewArchive.SearchTypes searchType);
	IFileReader TryCreateReader(ArchiveFile file);
	IFileReader TryCreateNextReader(ArchiveFile file);
	IFileReader TryCreatePrevReader(ArchiveFile file);
}

internal interface IFileCursor
{
	ArchiveFile GetNextFile(ArchiveFile file);
	ArchiveFile GetPreviousFile(ArchiveFile file);
	void MarkFileAsUsed(ArchiveFile file);
	void Reset();
	void RemoveFile(ArchiveFile file);
	double GetFileAge(DateTime time);
	void SetFileSize(ArchiveFile file, long size);
	bool TryGetFileTime(Guid id, out DateTime time);
}

internal interface IEntryResolver
{
	ArchiveEntry ResolveEntry(ArchiveChannel channel);
}

internal interface IFileLinkLoader
{
	FileLinkSet LoadFileLinks(ArchiveFile file);
}

internal interface IFileLinkSaver
{
	void SaveFileLinks(ArchiveFile file, FileLinkSet links);
}

internal interface IFileStateTracker
{
	void MarkFileDirty(ArchiveFile file);
	void RemoveFile(ArchiveFile file);
	ArchiveFile GetNextFile(ArchiveFile file);
	ArchiveFile GetPreviousFile(ArchiveFile file);
	bool IsFileTracked(ArchiveFile file);
	void SetFileSize(ArchiveFile file, long size);
	bool TryGetFileTime(Guid id, out DateTime time);
}

/// <summary>
/// Takes no arguments and returns nothing, so any state a handler needs must come from its closure
/// or target.
/// </summary>
public delegate void ArchiveCallback();

internal interface IArchiveDatabase
{
	Guid ArchiveId { get; }
	/// <summary>
	/// Exposes the storage contract, so a database holder can reach file-level operations without a
	/// separate reference.
	/// </summary>
	IArchiveStorage Storage { get; }
	IFileReader CreateFileReader(ArchiveFile file);
	void ApplyChanges(ArchiveObserver observer);
	bool TryAcquireLock(Guid id, int timeoutMs);
	void LoadAchive();
	void Compact();
	void UpdateDescriptionsFiles();
	ArchiveStatus GetStatus();
}

internal interface IRecordSink
{
	void WriteRecord(ArchiveNotice notice);
}

internal interface ITimeSpanScope : IDisposable
{
	/// <summary>
	/// Accepts null, which the nullable parameter allows as a way to pass no time.
	/// </summary>
	void SetOptionalTime(DateTime? time);
}

internal interface IStringSink
{
	void AppendLog(string text);
	void AppendText(string text);
}

internal interface IFileMetadataWriter
{
	void MarkDeleted(Guid id);
	void SetFileSize(Guid id, long size);
	void SetFileTime(Guid id, DateTime time);
}

internal interface IDurationFactory
{
	/// <summary>
	/// Returns a disposable session whose StartScope in turn returns a disposable ITimeSpanScope,
	/// so the caller owns both objects.
	/// </summary>
	IRecorderSession CreateTimer(double interval);
}

internal interface IMediaRegistry
{
	void RegisterMedia(Guid id, MediaDescription media);
	void UnregisterMedia(Guid id, MediaDescription media);
	ReadOnlyCollection<MediaDescription> GetMedia(Guid id);
}

internal interface IArchiveStorage
{
	ArchiveFile GetFile(ArchiveChannel channel);
	/// <summary>
	/// This member and DeleteFile have the same signatures as the two members of IArchiveFileSaver.
	/// </summary>
	List<ArchiveFile> GetFilesFor(long size, List<IRecordQuery> queries);
	void DeleteFile(ArchiveFile file);
	void SaveFile(ArchiveFile file);
	void SetFileSize(ArchiveFile file, long size);
	ArchiveFile OpenFileReader(ArchiveChannel channel, DateTime time, Gardalor.NewArchive.SearchTypes searchType);
	ArchiveFile GetNextFile(ArchiveFile file);
	ArchiveFile GetPreviousFile(ArchiveFile file);
	IEnumerable<ArchiveItem> GetItems();
	List<ArchiveFile> GetAllFiles();
	List<Gardalor.NewArchive.RecordFragment> GetRecordFragments(ArchiveChannel channel, DateTime time);
	List<Gardalor.Archiving.ArchiveDateTimeInterval> GetTimeIntervals(ArchiveChannel channel, DateTime start, DateTime end);
	void CommitChanges();
	void Reset(ArchiveChannel channel);
	bool TryGetFileTime(Guid id, out DateTime time);
	bool TryGetChannelStart(ArchiveChannel channel, out DateTime start);
}

internal interface IQuotaTracker
{
	/// <summary>
	/// Allocation returns an ArchiveWriteResult, while AddUsage and ReleaseUsage adjust a per-Guid
	/// byte count directly.
	/// </summary>
	ArchiveWriteResult Allocate(IRecordQuery query, long size);
	void AddUsage(Guid id, long size);
	void ReleaseUsage(Guid id, long size);
}

internal interface IDriveSpaceProvider
{
	long GetDriveOccupiedBytes();
}

internal interface IBlockSelector
{
	bool TrySelectBlock(List<ArchiveBlock> blocks, DateTime time, double interval, out ArchiveBlock block);
}

internal interface IFlushable
{
	void Flush();
}

internal interface IArchiveFileSaver
{
	void DeleteFile(ArchiveFile file);
	List<ArchiveFile> GetFilesFor(long size, List<IRecordQuery> queries);
}

internal interface IFrameArchiveSaver
{
	void ProcessFrameForArchiveSave(Gardalor.RealTimeFrameProviding.RawFrameWrapper frame);
	/// <summary>
	/// Returns the frames through an out array alongside the bool result, and the flag passes
	/// whether the source has reached the end of the archive.
	/// </summary>
	bool QueryFrameForArchiveSave(out Gardalor.RealTimeFrameProviding.RawFrameWrapper[] frames, bool sourceReachEndOfArchive);
}

internal interface IArchiveSession
{
	void ApplyChanges(ArchiveObserver observer);
	bool TryAcquireLock(Guid id, int timeoutMs);
	Gardalor.NewArchive.IMediaReader<MediaDescription> CreateMediaReader(MediaDescription media, bool flag);
	void CancelPending();
	void Compact();
	IEnumerable<ArchiveItem> GetItems();
	void Close();
	ArchiveStatus GetStatus();
}

internal interface IRecorderSession : IDisposable
{
	ITimeSpanScope StartScope(int index, double interval);
}

internal interface IFileInfoProvider
{
	ArchiveFileDetails GetFileInfo(ArchiveRequest request);
}

internal interface IFileWriter
{
	void WriteFile(Guid id, ArchiveObserver observer);
}

internal interface IArchiveTypeProvider
{
	Gardalor.NewArchive.ArchiveTypes GetArchiveType();
}

internal interface IRangeCalculator
{
	long CalculateRange(ArchiveRange range, IRecordQuery query);
}

internal static class TimeoutConstants
{
	/// <summary>
	/// The values are doubles, 30000 ms being 30 s and 5000 ms being 5 s, so passing them to int
	/// timeout parameters such as TryAcquireLock's needs an explicit cast.
	/// </summary>
	public const double DefaultTimeoutMs = 30000d;
	public const double ShortTimeoutMs = 5000d;
}

internal interface IBufferProvider
{
	ArchiveSlot GetBuffer();
	ArchiveSlot GetBuffer(int size);
}

internal interface IIndexedCollection
{
	int GetCount();
	ArchiveFileInfo GetItemAt(MediaDescription media);
	bool Contains(MediaDescription media);
}

internal interface IPendingQueue
{
	bool TryDequeue(out ArchiveBlock block);
	void Enqueue(ArchiveBlock block);
}

internal interface IFileSizeRegistry
{
	long GetFileSize(Guid id);
	void SetFileSize(Guid id, long size);
	void ResetSizes();
}

internal interface IBufferedRecorder
{
	void SetStartTime(DateTime time);
	List<ArchiveBlock> GetBufferedFiles();
	void AddBufferedFile(ArchiveBlock block);
	/// <summary>
	/// GetStateBytes and SetStateBytes exchange the recorder state as a raw byte array.
	/// </summary>
	byte[] GetStateBytes();
	void SetStateBytes(byte[] state);
}

internal interface IRecordWriter : IDisposable
{
	void WriteDescriptor(RecordDescriptor descriptor);
}

internal interface IChannelModeProvider
{
	Gardalor.Config.ChannelArchiveModes GetChannelArchiveMode(MediaDescription mediaDescription);
}

internal interface IPositionalStream : IDisposable
{
	long Position { get; set; }
	long Length { get; }
	/// <summary>
	/// Read returns void, so callers get no count of bytes read and have to rely on Position and
	/// Length instead.
	/// </summary>
	void Read(byte[] buffer, int offset, int count);
	/// <summary>
	/// Offers a method for moving the position besides the settable Position property.
	/// </summary>
	void SeekTo(long position);
}

internal interface IHandleStore
{
	void StoreHandle(IntPtr handle, FileLinkSet links);
	/// <summary>
	/// GetHandle returns the FileLinkSet stored under the handle, not a handle, so StoreHandle and
	/// GetHandle form a map keyed by IntPtr.
	/// </summary>
	FileLinkSet GetHandle(IntPtr handle);
	void ReleaseHandle(IntPtr handle);
}

internal interface IFileNavigation
{
	ArchiveFile TryFindNextFile(ArchiveFile file);
	ArchiveFile TryFindPrevFile(ArchiveFile file);
}

internal static class StorageFileNames
{
	internal const string HeaderExtension = "hdr";
	internal const string HeaderCopyName = "copy.hdr";
	internal const string DatabaseExtension = "db3";
	internal const string JournalName = "db3 - journal";
	internal const string ReplicationFolder = "replication";
}
