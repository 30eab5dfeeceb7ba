/*
 * Declares the internal contracts of an archive subsystem: caching and looking up media frames,
 * indexing blocks and files, ordering archive files in time, registering media per channel, and
 * reading and writing archive streams, plus two static classes of constants. Each interface fixes
 * only member signatures, so components talk through shared types such as ArchiveFile,
 * MediaDescription, MediaFrame and ITimeInterval rather than concrete classes. Many lookups follow
 * the Try pattern, returning a bool and handing the value back through an out parameter. Five
 * interfaces extend IDisposable, so whoever obtains one of them owns its cleanup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Acme.Config;
using Acme.NewArchive;
using Acme.RealTimeFrameProviding;

/// <summary>
/// Frames go in with a handle attached, and the two TryGetFrame overloads find a handle either by
/// its MediaDescription or by the MediaFrame itself; ReleaseCursor takes the FrameCursor type that
/// CreateCursor returns.
/// </summary>
internal interface IFrameCache
{
	void Enqueue(MediaFrame frame, MediaFrameHandle handle);

	bool TryGetFrame(MediaDescription description, out MediaFrameHandle handle);

	bool TryGetFrame(MediaFrame frame, out MediaFrameHandle handle);

	List<MediaRecord> GetRecords(MediaDescription description);

	FrameCursor CreateCursor();

	void ReleaseCursor(FrameCursor cursor);
}
internal interface IBlockIndex
{
	ReadResult FindBlock(BlockLocation location, long offset);

	void SetBlockOffset(Guid blockId, long offset);

	void RemoveBlock(Guid blockId, long offset);
}
internal interface IDurationCalculator
{
	ArchiveDuration GetDuration(double seconds);
}
internal interface IArchiveFrameQueue
{
	void Add(ArchiveFrame frame);

	/// <summary>
	/// One call yields both a single frame and a list of frames through two out parameters, with
	/// the bool reporting whether anything was taken.
	/// </summary>
	bool TryTakeFrames(out ArchiveFrame frame, out List<ArchiveFrame> frames);

	void Remove(ArchiveFrame frame);
}
internal interface IArchiveFileList
{
	void Add(ArchiveFile file);

	void Remove(ArchiveFile file);

	ArchiveFile GetNextFile(ArchiveFile file);

	ArchiveFile GetPreviousFile(ArchiveFile file);

	bool Contains(ArchiveFile file);

	void UpdateOffset(ArchiveFile file, long offset);

	bool TryGetFileTime(Guid fileId, out DateTime time);
}
internal interface IArchive
{
	Guid ArchiveId
	{
		get;
	}

	ArchiveInfo Info
	{
		get;
	}

	IArchiveFileReader CreateFileReader(ArchiveFile file);

	void AddChangeListener(ArchiveChangeListener listener);

	bool HasRecord(Guid channelId, int index);

	void LoadAchive();

	void ReloadIndex();

	void UpdateDescriptionsFiles();

	ArchiveStatus GetStatus();
}
internal interface IArchivePathCollection
{
	void AddPath(string path);

	void RemovePath(string path);
}
internal interface IArchiveFileReader : IDisposable
{
	ArchiveFile CurrentFile
	{
		get;
	}

	IArchiveEntryWriter Search(DateTime time, SearchTypes searchType, bool forward);

	FileLinkCollection GetFileLinks();
}
internal interface IIndexSet
{
	int GetCount();

	bool ContainsIndex(int index);

	bool HasIndex(int index);
}
internal interface IArchiveFileTimeline
{
	ArchiveFile GetNextFile(ArchiveFile file);

	ArchiveFile GetPreviousFile(ArchiveFile file);

	void Insert(ArchiveFile file);

	void Reset();

	void Remove(ArchiveFile file);

	/// <summary>
	/// GetOffset returns a double for a time, while UpdateOffset takes a long, so an offset read
	/// back need not be a whole number.
	/// </summary>
	double GetOffset(DateTime time);

	void UpdateOffset(ArchiveFile file, long offset);

	bool TryGetFileTime(Guid fileId, out DateTime time);
}
internal interface IMediaRegistry
{
	void AddMedia(Guid channelId, MediaDescription description);

	void RemoveMedia(Guid channelId, MediaDescription description);

	ReadOnlyCollection<MediaDescription> GetMedia(Guid channelId);
}
internal interface IMediaRecordResolver
{
	MediaRecord Resolve(MediaFrame frame);
}
internal interface IIntervalFinder
{
	/// <summary>
	/// Searches the given intervals for the one nearest to time within a double tolerance,
	/// returning success as a bool and the match through nearest.
	/// </summary>
	bool FindNearest(List<ITimeInterval> intervals, DateTime time, double tolerance, out ITimeInterval nearest);
}
internal interface IAdjacentFileFinder
{
	ArchiveFile TryFindNextFile(ArchiveFile file);

	ArchiveFile TryFindPrevFile(ArchiveFile file);
}
internal interface IIntervalQueue
{
	bool TryDequeue(out ITimeInterval interval);

	void Enqueue(ITimeInterval interval);
}
internal interface IArchiveEntryWriter : IDisposable
{
	void WriteEntry(ArchiveEntry entry);
}
internal interface IQueryFilter
{
	bool Matches(ArchiveQuery query);

	bool Accepts(ArchiveQuery query);
}
internal interface ITimeInterval
{
	DateTime StartTime
	{
		get;
	}

	DateTime EndTime
	{
		get;
	}
}
internal interface IHandleSearcher
{
	/// <summary>
	/// Returns a SearchResult and also hands back native-sized nint handles and statistics through
	/// out parameters.
	/// </summary>
	SearchResult SearchHandles(SearchRequest request, out List<nint> handles, out SearchStatistics statistics);
}
internal static class ArchiveTimeouts
{
	/// <summary>
	/// Both values are doubles; 30000 is six times 5000, so six retry intervals fit inside one
	/// connection timeout.
	/// </summary>
	public const double ConnectionTimeoutMs = 30000.0;

	public const double RetryIntervalMs = 5000.0;
}
internal interface IChannelArchiveModeProvider
{
	ChannelArchiveModes GetChannelArchiveMode(MediaDescription mediaDescription);
}
internal interface IArchiveSaveQueue
{
	void ProcessFrameForArchiveSave(RawFrameWrapper frame);

	/// <summary>
	/// The bool argument passes in whether the source reached the end of the archive, and any
	/// frames come back as an array through the out parameter.
	/// </summary>
	bool QueryFrameForArchiveSave(out RawFrameWrapper[] frames, bool sourceReachEndOfArchive);
}
internal interface IFileLinkStore
{
	/// <summary>
	/// Links are keyed by nint, the same handle type that IHandleSearcher returns.
	/// </summary>
	void Set(nint handle, FileLinkCollection links);

	FileLinkCollection Get(nint handle);

	void Remove(nint handle);
}
internal interface IVideoTimestampSource
{
	DateTime GetTimestamp();

	void ProcessVideoFrame(RawFrameWrapper fr);
}
internal interface IArchiveStorage
{
	void AddChangeListener(ArchiveChangeListener listener);

	bool HasRecord(Guid channelId, int index);

	IMediaReader<MediaDescription> OpenReader(MediaDescription description, bool forward);

	void Compact();

	void ReloadIndex();

	IEnumerable<ArchiveSegment> EnumerateSegments();

	void Rebuild();

	ArchiveStatus GetStatus();
}
internal interface IArchiveReadStream : IDisposable
{
	/// <summary>
	/// Position has a setter, so a reader can jump anywhere in the stream, while Length is
	/// read-only.
	/// </summary>
	long Position
	{
		get;
		set;
	}

	long Length
	{
		get;
	}

	byte[] ReadBytes(int count);
}
internal interface IArchiveChangeNotifier
{
	void Subscribe(Guid archiveId, ArchiveChangeListener listener);
}
internal interface IBlockFileIndex
{
	void RegisterFile(ArchiveFile file);

	List<ArchiveFile> FindBlocks(long offset, List<BlockLocation> locations);
}
internal interface IFrameIteratorFactory
{
	FrameIterator GetFrame();

	FrameIterator GetFrame(int index);
}
internal interface IRecordLookup
{
	ArchiveRecord LookupRecord(RecordKey key);
}
internal static class ArchiveFileExtensions
{
	/// <summary>
	/// The extensions carry no leading dot, so code that builds file names has to add the separator
	/// itself.
	/// </summary>
	internal const string Header = "hdr";

	/// <summary>
	/// This value ends with the Header value, so a plain suffix test for "hdr" also matches header
	/// copies.
	/// </summary>
	internal const string HeaderCopy = "copy.hdr";

	internal const string Database = "db3";

	/// <summary>
	/// The value contains spaces around the hyphen, and any name built from it keeps them.
	/// </summary>
	internal const string DatabaseJournal = "db3 - journal";

	internal const string Replication = "replication";
}
internal interface IArchiveWriteStream : IDisposable
{
	long Position
	{
		get;
		set;
	}

	long Length
	{
		get;
	}

	void Write(byte[] buffer, int offset, int count);

	/// <summary>
	/// A writer can be positioned either through the Position setter or through Seek, both taking a
	/// long.
	/// </summary>
	void Seek(long position);
}
internal interface IPageStore : IDisposable
{
	PageResult ReadPage(PageRequest request);

	bool HasPendingChanges();

	/// <summary>
	/// The number of bytes removed comes back through the out parameter instead of a return value.
	/// </summary>
	void ShrinkFile(out long shrinkedBytes);
}
internal interface IIndexEntryCollection
{
	int Count();

	IndexEntry GetEntry(MediaDescription description);

	bool Exists(MediaDescription description);
}
