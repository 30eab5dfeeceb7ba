// The server parts' name of the archive (ServerHost's watchdog, statistics logger and polling workers) is the archive
// manager itself (part arch25u).
global using ArchiveChannelManager = ArchiveManager2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;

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
/// The server's archive: the archive channels it keeps (main, reserved and replication channels with their thinning
/// plans), whether each channel's archive is on, and the worker that, once the check is started, keeps the archive
/// figures (bytes stored on the archive drives, storing speed) and saves the archive config. The channels' frames are
/// written into its files (ArchiveManager2.Writing.cs), the events into its database (ArchiveManager2.Storage.cs).
/// </summary>
public partial class ArchiveManager2 : ArchiveReader, ArchiveReaderBase, ArchiveWriter, ArchiveSynchronizer, IArchiveContext
{
	// The archive's worker as the server starts, stops and waits for it (named ArchiveChannelManager by the server's
	// parts), with the counts over all archives of the process (ActiveChannelCount: channels whose archive is on).
	/// <summary>The archive channel id a server holds before its archive is loaded.</summary>
	public static readonly Guid DefaultChannelId = Guid.Empty;

	private static int _activeChannelCount;

	private readonly object _workerLock = new object();
	private Thread _workerThread;
	private volatile bool _stopRequested;
	private int _workerPassCount;

	public static int ActiveChannelCount
	{
		get { return _activeChannelCount; }
	}

	protected static void ChangeActiveChannelCount(int delta)
	{
		Interlocked.Add(ref _activeChannelCount, delta);
	}

	protected bool StopRequested
	{
		get { return _stopRequested; }
	}

	/// <summary>The worker's passes so far: a count that stands still while the worker hangs (the server's archive watchdog).</summary>
	public int WorkerPassCount
	{
		get { return Volatile.Read(ref _workerPassCount); }
	}

	protected void CountWorkerPass()
	{
		Interlocked.Increment(ref _workerPassCount);
	}

	/// <summary>Starts the worker thread once; a later call while it runs does nothing.</summary>
	protected void StartWorker(string name)
	{
		lock (_workerLock)
		{
			if (_workerThread != null && _workerThread.IsAlive)
				return;
			_stopRequested = false;
			_workerThread = new Thread(WorkerLoop) { Name = name, IsBackground = true };
			_workerThread.Start();
		}
	}

	/// <summary>Asks the worker to stop; it ends after its current pass.</summary>
	public void RequestStop()
	{
		_stopRequested = true;
	}

	/// <summary>Waits up to waitStopMs for the worker to end; true when it has ended (or never ran).</summary>
	public bool WaitWorkerStop(int waitStopMs)
	{
		Thread workerThread;
		lock (_workerLock)
			workerThread = _workerThread;
		return workerThread == null || workerThread.Join(waitStopMs);
	}

	private const int WorkerPassMs = 1000;
	private const int ConfigSaveIntervalMs = 30100;

	private static int _droppedTotal;

	private readonly object _lockObject = new object();
	private readonly Dictionary<Guid, ArchiveChannel> _channels = new Dictionary<Guid, ArchiveChannel>();
	private readonly ArchiveConfig _config;
	private readonly bool _isUseDatabase;
	private readonly ArchiveDrivesService _drivesService;
	private readonly FrameDecodingService _frameDecodingService;
	private readonly ICommonConfigReader _commonConfigReader;
	private readonly List<string> _archivePaths = new List<string>();
	private ArchiveServerInfo _cachedServerInfo;
	private long _totalBytes;
	private long _bytesPerSecond;
	private int _shrinkedCount;
	private int _droppedCount;
	private volatile bool _configSaveFailed;
	private ArchiveSystemState _systemState = ArchiveSystemState.Uninitialized;

	/// <summary>Frames dropped by every archive of the process.</summary>
	public static int DroppedTotal
	{
		get { return _droppedTotal; }
	}

	public ArchiveManager2(ArchiveConfig archiveConfig, bool isUseDatabase, ArchiveDrivesService archiveDrivesService, FrameDecodingService frameDecodingService, ICommonConfigReader commonConfigReader)
	{
		if (commonConfigReader == null)
			throw new ArgumentNullException("commonConfigReader");
		_config = archiveConfig;
		_isUseDatabase = isUseDatabase;
		_drivesService = archiveDrivesService;
		_frameDecodingService = frameDecodingService;
		_commonConfigReader = commonConfigReader;
	}

	/// <summary>The archive's config (its archive id among it), as the archive was made with.</summary>
	public ArchiveConfig CurrentConfig
	{
		get { return _config; }
	}

	/// <summary>Adds the channel; false when the archive already keeps it.</summary>
	protected bool AddChannel(Guid channelId, Guid serverId, string name, ArchiveChannelType channelType, object thinningPlan)
	{
		lock (_lockObject)
		{
			if (_channels.ContainsKey(channelId))
				return false;
			_channels.Add(channelId, new ArchiveChannel(serverId, name, channelType, thinningPlan));
			return true;
		}
	}

	/// <summary>
	/// Turns the archive of a channel the archive keeps on or off; turning on an id that is no channel's (the server's
	/// archive id) adds that ring's archive, which its logic drives are loaded into.
	/// </summary>
	public void SetArchiveEnabled(Guid channelId, bool enabled)
	{
		bool isChannel;
		lock (_lockObject)
			isChannel = _channels.ContainsKey(channelId);
		if (!isChannel && enabled)
			AddChannelArchive(channelId, true);
		lock (_lockObject)
		{
			ArchiveChannel channel;
			if (!_channels.TryGetValue(channelId, out channel) || channel.IsEnabled == enabled)
				return;
			channel.IsEnabled = enabled;
			ChangeActiveChannelCount(enabled ? 1 : -1);
		}
	}

	/// <summary>True when some channel of the archive has its archive on.</summary>
	public bool HasStorageChannels()
	{
		lock (_lockObject)
			return _channels.Values.Any(c => c.IsEnabled);
	}

	/// <summary>A folder on an archive drive (as the archive's logic drives are loaded) whose stored bytes the worker counts.</summary>
	public void AddArchivePath(string path)
	{
		lock (_lockObject)
			if (!_archivePaths.Contains(path))
				_archivePaths.Add(path);
	}

	/// <summary>Starts the archive's worker (after the channels are added).</summary>
	public void Start()
	{
		StartWorker("ArchiveManager2");
	}

	/// <summary>Asks the worker to stop and takes the archive's channels out of the active count.</summary>
	public void Release()
	{
		RequestStop();
		lock (_lockObject)
		{
			var enabled = _channels.Values.Count(c => c.IsEnabled);
			foreach (var channel in _channels.Values)
				channel.IsEnabled = false;
			ChangeActiveChannelCount(-enabled);
		}
	}

	/// <summary>Uninitialized until Init; Run once started, Stop after Shutdown.</summary>
	public ArchiveSystemState GetSystemState()
	{
		lock (_lockObject)
			return _systemState;
	}

	/// <summary>Starts the archive: its worker runs (as Start starts it), its events and frames writers too, and the state is Run.</summary>
	public void Init()
	{
		Start();
		StartEventsWriter();
		StartFramesWriter();
		lock (_lockObject)
			_systemState = ArchiveSystemState.Run;
	}

	/// <summary>Stops the archive's worker and its frames and events writers and waits for them to end; the state is Stop.</summary>
	public void Shutdown()
	{
		RequestStop();
		StopFramesWriter();
		StopEventsWriter(30000);
		WaitWorkerStop(Timeout.Infinite);
		lock (_lockObject)
			_systemState = ArchiveSystemState.Stop;
	}

	/// <summary>
	/// The start-up task of an archive that has files on its drives already: the stored bytes are counted from them
	/// at once instead of on the worker's first pass.
	/// </summary>
	public IStartupTask StoredBytesScan
	{
		get { return new StoredBytesScanTask(this); }
	}

	public long GetTotalBytes()
	{
		return Interlocked.Read(ref _totalBytes);
	}

	public long GetWriteSpeed()
	{
		return Interlocked.Read(ref _bytesPerSecond);
	}

	public ArchiveStatsSnapshot GetStatsSnapshot()
	{
		return new ArchiveStatsSnapshot(Volatile.Read(ref _shrinkedCount), Volatile.Read(ref _droppedCount));
	}

	/// <summary>
	/// This archive's info for the servers asking for it: the cached one unless forceReload is set (the cache is
	/// filled on the first call).
	/// </summary>
	public bool TryGetArchiveServerInfo(bool forceReload, ArchiveChannelType channelType, out ArchiveServerInfo serverInfo)
	{
		lock (_lockObject)
		{
			if (forceReload || _cachedServerInfo == null)
				_cachedServerInfo = new ArchiveServerInfo();
			serverInfo = _cachedServerInfo;
			return true;
		}
	}

	protected void WorkerLoop()
	{
		var lastTick = Environment.TickCount;
		var lastConfigSaveTick = lastTick;
		var lastBytes = CountStoredBytes();
		Interlocked.Exchange(ref _totalBytes, lastBytes);
		while (!StopRequested)
		{
			Thread.Sleep(WorkerPassMs);
			CountWorkerPass();
			try
			{
				var tick = Environment.TickCount;
				var bytes = CountStoredBytes();
				var elapsedMs = tick - lastTick;
				if (elapsedMs > 0)
					Interlocked.Exchange(ref _bytesPerSecond, Math.Max(0, bytes - lastBytes) * 1000 / elapsedMs);
				CountWrittenFrames(elapsedMs);
				Interlocked.Exchange(ref _totalBytes, bytes);
				lastTick = tick;
				lastBytes = bytes;

				if (_config != null && TimeoutChecks.RestartIfElapsed(ref lastConfigSaveTick, ConfigSaveIntervalMs))
					_configSaveFailed = !_config.Serialize();

				DeleteFilesByChannelsDeepness();
				SaveWriteFileHeader();
				SaveQueuedEvents();
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, "Ошибка в потоке архива");
			}
		}
	}

	private long CountStoredBytes()
	{
		string[] paths;
		lock (_lockObject)
			paths = _archivePaths.ToArray();
		long total = 0;
		foreach (var path in paths.Where(Directory.Exists))
			total += new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
		return total;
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
			Interlocked.Exchange(ref _archive._totalBytes, _archive.CountStoredBytes());
		}
	}

	private sealed class ArchiveChannel
	{
		public readonly Guid ServerId;
		public readonly string Name;
		public readonly ArchiveChannelType ChannelType;
		public readonly object ThinningPlan;
		public bool IsEnabled;

		public ArchiveChannel(Guid serverId, string name, ArchiveChannelType channelType, object thinningPlan)
		{
			ServerId = serverId;
			Name = name;
			ChannelType = channelType;
			ThinningPlan = thinningPlan;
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
