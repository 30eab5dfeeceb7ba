// The server parts' name of the archive (ServerHost's watchdog, statistics logger and polling workers) is the archive
// manager itself.
global using ArchiveChannelManager = ArchiveManager2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;

/// <summary>
/// The archive as the server's parts see it: how fast it stores (bytes a second).
/// </summary>
public interface IArchiveContext
{
	long GetWriteSpeed();
}

/// <summary>
/// Takes an event for the archive's events database; it is saved later, on the archive's own thread (as the archive
/// engine, ArchiveManager2, queues it).
/// </summary>
public interface IWriteEventAsync
{
	void WriteEventAsync(Gardalor.RealTimeFrameProviding.CoreEvent coreEvent);
}

/// <summary>
/// The archive handed to the channel analysers for writing their frames and events.
/// </summary>
public interface ArchiveWriter : IWriteEventAsync
{
	/// <summary>The stream a channel's frames are written into the archive by (one a channel and archive type).</summary>
	ArchiveFramesWriter CreateFramesWriterStream(Gardalor.NewArchive.ArchiveTypes archiveType, Guid chanelId);
}

/// <summary>
/// The archive handed to the channel analysers for keeping their channel archives in step.
/// </summary>
public interface ArchiveSynchronizer
{
}

/// <summary>
/// The archive the server reads its own archive figures and its frames (ArchiveAccess) from.
/// </summary>
public interface ArchiveReader : ArchiveAccess, ArchiveLimits
{
	/// <summary>The reader of one stream of the archive, as GetMediaReader gives it.</summary>
	Gardalor.NewArchive.IMediaReader<MediaRequest> CreateMediaReader(MediaRequest request);

	/// <summary>Where the fragments the archive failed to record are kept.</summary>
	IErrorFragmentsSource GetErrorFragmentsSource();

	/// <summary>The time of the newest record on the archive drives; null when the archive holds none.</summary>
	DateTime? GetLastRecordTime();

	long GetTotalArchiveSizeMb();

	long GetArchiveWriteBytesPerSecond();

	/// <summary>True when the archive has drives but none of them can be reached.</summary>
	bool HasAllDrivesCorrupted();

	/// <summary>The kinds of the drives the archive writes to (fixed, network, removable).</summary>
	List<DriveType> GetArchiveWritingDriveTypes();

	double GetArchiveWriteVideoFramesPerSecond();

	double GetArchiveWriteSoundFramesPerSecond();

	/// <summary>True while the archive fails to store the frames handed to it.</summary>
	bool HasErrorInFramesSaving();

	/// <summary>True when the archive's last save of its own data (its config) failed.</summary>
	bool HasErrorInDbSaving();

	/// <summary>The reader of one stream of the archive (an empty one when the archive holds none of it).</summary>
	Gardalor.NewArchive.IMediaReader<MediaRequest> GetMediaReader(MediaRequest request);

	/// <summary>The saved events of one event type a client's search asks for (as ArchiveManager2: its events database's query).</summary>
	int FindSpecialEvents(FindSpecialEventsOptions options, out List<Gardalor.RealTimeFrameProviding.IArchiveEvent> events);

	/// <summary>The saved events of the unified log (journal) a client's search asks for (as ArchiveManager2: its events database's query).</summary>
	int FindUnifiedLogEvents(FindUnifiedLogEventsOptions options, out List<Gardalor.RealTimeFrameProviding.IArchiveEventWithInitiator> events);
}

/// <summary>
/// The server's archive as its callers name it beside the engine (085 ArchiveManager2.cs): the reader interfaces the
/// server hands out over the engine's own members, the state the server's start and stop check, and the figures its
/// statistics read.
/// </summary>
public partial class ArchiveManager2 : ArchiveReader, IArchiveContext, IErrorFragmentsSource
{
	/// <summary>The archive channel id a server holds before its archive is loaded.</summary>
	public static readonly Guid DefaultChannelId = Guid.Empty;

	private static int _droppedTotal;

	private ArchiveSystemState _systemState = ArchiveSystemState.Uninitialized;

	/// <summary>Frames dropped by every archive of the process.</summary>
	public static int DroppedTotal
	{
		get { return _droppedTotal; }
	}

	/// <summary>The common configuration the archive was made with (the channels' archive depth is read from it).</summary>
	public ICommonConfigReader CommonConfigReader
	{
		get { return _commonConfigReader; }
	}

	/// <summary>The archive's events database (null until the archive writer is started).</summary>
	public ArchiveQueryService QueryService
	{
		get { return _queryService; }
	}

	/// <summary>The archive's frame-link reader as the engine made it.</summary>
	ArchiveReaderProxy ReaderProxy
	{
		get { return (ArchiveReaderProxy)_archiveReader; }
	}

	/// <summary>Events go into the main archive's database only (nothing sets a preview database apart).</summary>
	bool IsUseMainAndPreviewDbArchive
	{
		get { return false; }
	}

	/// <summary>Turning on an id that is no ring's archive yet (the server's archive id) adds that ring's archive, which its logic drives are loaded into.</summary>
	public void SetArchiveEnabled(Guid channelId, bool enabled)
	{
		if (enabled && !ChannelArchives.ContainsKey(channelId))
			AddChannelArchive(channelId, true);
	}

	/// <summary>True when the archive keeps some channel.</summary>
	public bool HasStorageChannels()
	{
		return DriveCollection.GetChannelIds().Count > 0;
	}

	/// <summary>Asks the archive's worker to stop.</summary>
	public void Release()
	{
		RequestStop();
	}

	/// <summary>Uninitialized until Init; Run once started, Stop after Shutdown.</summary>
	public ArchiveSystemState GetSystemState()
	{
		return _systemState;
	}

	/// <summary>Starts the archive: its events database when the archive uses it (once), then its worker (again after a stop); the state is Run.</summary>
	public void Init()
	{
		_stopRequested = false;
		if (_isUseDatabase && _queryService == null)
			StartArchiveWriter();
		Start();
		_systemState = ArchiveSystemState.Run;
	}

	/// <summary>Stops the archive's worker and waits for it to end; the state is Stop.</summary>
	public void Shutdown()
	{
		RequestStop();
		WaitWorkerStop(Timeout.Infinite);
		_systemState = ArchiveSystemState.Stop;
	}

	/// <summary>The start-up task of an archive that has files on its drives already: the drives' fragment sizes are counted at once.</summary>
	public IStartupTask StoredBytesScan
	{
		get { return new StoredBytesScanTask(this); }
	}

	public long GetTotalBytes()
	{
		return GetArchiveSizeInMb() * 1048576L;
	}

	public ArchiveStatsSnapshot GetStatsSnapshot()
	{
		return new ArchiveStatsSnapshot(0, (int)GetDroppedFrameCount());
	}

	public ArchiveReaderBase GetReadFramesMethods()
	{
		return ArchiveInfoProvider;
	}

	public ArchiveReaderBase GetReader()
	{
		return ArchiveInfoProvider;
	}

	public bool IsOutsideIFramesCache(Guid channelId, DateTime time)
	{
		return true;
	}

	public IMediaReader<MediaRequest> CreateStreamReader(MediaRequest request)
	{
		return CreateMediaReader(request);
	}

	public IMediaReader<MediaRequest> GetMediaReader(MediaRequest request)
	{
		return CreateMediaReader(request);
	}

	public DependencyStream CreateSyncStreamReader(MediaStream stream, MediaRequest request)
	{
		return CreateFrameReader((IArchiveReaderSource)stream, request);
	}

	/// <summary>The archive itself: it keeps no record of fragments it failed to store.</summary>
	public IErrorFragmentsSource GetErrorFragmentsSource()
	{
		return this;
	}

	/// <summary>None: the archive's writing keeps no record of the stretches it failed to store.</summary>
	public int GetChannelErrorFragments(Guid channelId, DateTime fromTimeUtc, DateTime toTimeUtc, int maxFragments, out VideoFragment[] errorFragments)
	{
		errorFragments = new VideoFragment[0];
		return 0;
	}

	public bool IsDepthLimited()
	{
		return false;
	}

	public DateTime GetLimitTimeUtc()
	{
		return DateTime.MinValue;
	}

	/// <summary>The time of the archive's newest record (DateTime.MinValue when it holds none).</summary>
	public DateTime GetSpaceMaxEndTimestampUtc()
	{
		return GetLastRecordTime() ?? DateTime.MinValue;
	}

	public DateTime? GetLastRecordTime()
	{
		return GetLastArchiveTime();
	}

	public long GetTotalArchiveSizeMb()
	{
		return GetArchiveSizeInMb();
	}

	public long GetArchiveWriteBytesPerSecond()
	{
		return GetWriteSpeed();
	}

	public bool HasAllDrivesCorrupted()
	{
		return AllDrivesCorruptedError == true;
	}

	/// <summary>The kinds of the drives the archive writes to (fixed, network, removable).</summary>
	public List<DriveType> GetArchiveWritingDriveTypes()
	{
		return DriveCollection.GetLogicDriveEntries()
			.Select(drive => drive.Config.ArchiveBaseDirectory)
			.Where(Directory.Exists)
			.Select(path => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).DriveType)
			.Distinct()
			.ToList();
	}

	public double GetArchiveWriteVideoFramesPerSecond()
	{
		return GetFramesWrittenCount();
	}

	public double GetArchiveWriteSoundFramesPerSecond()
	{
		return GetDroppedFrameCount();
	}

	public bool HasErrorInFramesSaving()
	{
		return FramesSaveError == true;
	}

	public bool HasErrorInDbSaving()
	{
		return DbSaveError == true;
	}

	private sealed class StoredBytesScanTask : IStartupTask
	{
		private readonly ArchiveManager2 _archive;

		public StoredBytesScanTask(ArchiveManager2 archive)
		{
			_archive = archive;
		}

		public void Run()
		{
			_archive.UpdateDrivesFragmentSize();
		}
	}
}

/// <summary>
/// The archive's lost-frame counts at one moment: frames thinned out (shrinked) and frames dropped.
/// </summary>
public class ArchiveStatsSnapshot
{
	private readonly int _shrinkedCount;
	private readonly int _droppedCount;

	public ArchiveStatsSnapshot(int shrinkedCount, int droppedCount)
	{
		_shrinkedCount = shrinkedCount;
		_droppedCount = droppedCount;
	}

	public int GetShrinkedCount()
	{
		return _shrinkedCount;
	}

	public int GetDroppedCount()
	{
		return _droppedCount;
	}
}
