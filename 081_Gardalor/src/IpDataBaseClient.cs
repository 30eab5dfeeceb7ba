/*
 * Builds a snapshot of this server's identity, configuration, hardware, licensing and archive
 * statistics, and supplies frame sinks that push archive or live camera frames into a queue the
 * caller provides. The ServerInfoFactory extensions read ServerContext and platform providers into
 * one ServerInfoEx. ArchiveFramesProvider starts archive playback in its constructor and queues
 * frames as its callback receives them. LiveFramesProvider attaches the caller's queue to a live
 * channel's video and, optionally, sound streams, then detaches them on Dispose. SoundTranscoder
 * converts sound frames to one fixed output format and numbers the converted frames in its own
 * sequence.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames.Sound;
using Gardalor.IpDeviceBindings;
using Gardalor.IpDevices;
using Gardalor.NewArchive;
using Gardalor.PlatformDependent.PerfomanceCounters.Exceptions;
using Gardalor.PlatformDependent.SystemDeviceInfo.Exceptions;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Reflection;
using CommonTools.DataQueue;

public static partial class ServerInfoFactory
{
	public const string WebSegment = "Web";

	/// <summary>
	/// Creates a ServerInfoEx that carries the caller's IP address, then fills it through the same
	/// routine as GetServerInfo.
	/// </summary>
	public static ServerInfoEx GetServerInfoEx(this ISingleServerConfigReader serverConfigReader, IAvailabilityStatus serverStatusService, string clientIp)
	{
		ServerInfoEx info = new ServerInfoEx
		{
			ClientIp = clientIp
		};
		ServerInfoFactory.FillServerInfoRoutine(serverConfigReader, serverStatusService, info);
		return info;
	}

	/// <summary>
	/// Returns a ServerInfoEx typed as ServerInfo, so ClientIp stays unset.
	/// </summary>
	public static ServerInfo GetServerInfo(this ISingleServerConfigReader serverConfigReader, IAvailabilityStatus serverStatusService)
	{
		ServerInfoEx info = new ServerInfoEx();
		ServerInfoFactory.FillServerInfoRoutine(serverConfigReader, serverStatusService, info);
		return info;
	}

	/// <summary>
	/// Reads ServerContext and the platform providers in a fixed order. Each guarded section
	/// catches its failure, logs it and leaves its fields at their defaults while later sections
	/// still run. Exceptions from unguarded calls reach the caller.
	/// </summary>
	private static void FillServerInfoRoutine(ISingleServerConfigReader serverConfigReader, IAvailabilityStatus serverStatusService, ServerInfoEx info)
	{
		info.ServerId = ServerContext.GetServerId();
		// Port, replication flags, edition and auto-update are set only after server settings have
		// loaded. Otherwise they keep their defaults.
		if (ServerContext.ServerSettings != null)
		{
			info.ServerPort = serverConfigReader.GetServerPort();
			info.IsReplicationServer = ServerContext.IsReplicationServer();
			info.IsEnableManualReplication = ServerContext.IsEnableManualReplication();
			info.BrirarelEdition = ServerContext.ServerSettings.MacroscopEdition;
			info.IsClientAutoUpdateEnabled = ServerContext.ServerSettings.IsClientAutoUpdateEnabled;
		}
		// This field receives the inverted availability flag.
		info.UnavailableConfigSynchronization = !serverStatusService.IsAvailable;
		info.ServerInitTime = ServerContext.GetServerInitTime();
		info.ServerState = ServerContext.GetState();
		info.ServerArchiveProblemsDescription = ServerContext.GetServerArchiveProblemsDescription();
		info.ServerStateDescription = ServerContext.GetServerStateDescription();
		info.IncorrectConfigProblem = ServerContext.IncorrectConfigProblem();
		info.ServerProblem = ServerContext.GetServerProblem();
		info.SubSystemStates = ServerContext.GetSubsystemStates();
		info.LicenseParameters = ServerContext.LicenseParameters;
		info.HardDrivesSMART = ServerContext.GetAllSMARTData();
		info.ServerVersion = new VersionInfo().ProductVersion();
		info.Is64BitOperatingSystem = new bool?(Environment.Is64BitOperatingSystem);
		info.Is64BitProcess = new bool?(Environment.Is64BitProcess);
		try
		{
			// Only MemoryStatusReadException is caught here, and it leaves TotalRamBytes unset.
			// The provider chain is built inside the try, but other exception types still
			// propagate.
			PhysicalMemoryStatus physicalMemoryStatus = PluginFactory.CreateDaemonConnectionInfo().GetPerformanceCounterProvider().GetMemoryInfoProvider().GetMemoryStatus();
			info.TotalRamBytes = physicalMemoryStatus.TotalPhiysicalMemory;
		}
		catch (MemoryStatusReadException ex)
		{
			AppLog.LogException(ex, string.Empty);
		}
		info.CoreNumber = Environment.ProcessorCount;
		info.IpDevicePackVersion = new IpDevicePackInfo().Version?.ToString();
		// The CPU provider is obtained outside the try, so a failure while getting it propagates.
		// Only CpuInfoException from reading the clock rate is caught, and it leaves ClockRate
		// unset.
		CpuInfoProvider deviceInfoProvider = PluginFactory.CreateDaemonConnectionInfo().GetPhysicalDeviceInfoProvider().GetCpuInfoProvider();
		try
		{
			info.ClockRate = (uint)deviceInfoProvider.GetCpuClockRate();
		}
		catch (CpuInfoException ex)
		{
			AppLog.LogException(ex, string.Empty);
		}
		info.ClientUpdateVersion = UpdateInfoProvider.GetClientUpdateVersion().ToString();
		// Performance data is read only once the helper reports it is initialized. Otherwise the
		// field keeps its default.
		if (PerformanceInfoHelper.IsInitialized())
		{
			info.PerformServerInfo = PerformanceInfoHelper.GetPerformServerInfo();
		}
		// Config is read once into a local, so every config-derived field below comes from the
		// same object.
		CommonConfig configCache = ServerContext.Config;
		// A failure anywhere in this block is logged and ends the block. Fields assigned before
		// the failing call keep their values and later ones keep their defaults; for example,
		// IsDatabaseUnavailable is set false only if the lines above it succeed.
		try
		{
			info.UsedLicenses = Gardalor.Config.LicenseCheckHelper.GetUsedLicParams(configCache, ServerContext.GetServerId());
			info.ConfigId = configCache.Id;
			info.ConfigName = configCache.Name;
			info.ConfigRevId = configCache.RevId;
			info.ConfigTimeStamp = configCache.TimeStamp;
			info.IsReservedModeActivated = ServerContext.IsReservedModeActivated();
			info.IsDatabaseUnavailable = false;
			// ServerName is filled only when the config lists this server id and returns a
			// non-null server.
			if (configCache.HasServer(ServerContext.GetServerId()))
			{
				SecServer server = configCache.GetServer(ServerContext.GetServerId());
				if (server != null)
				{
					info.ServerName = configCache.GetServer(ServerContext.GetServerId()).Name;
				}
			}
			ArchiveReader archiveStatistics = ServerContext.GetArchiveReader();
			// With no archive reader, every archive statistic below keeps its default.
			if (archiveStatistics != null)
			{
				DateTime? latestRecordTime = archiveStatistics.GetLastRecordTime();
				if (latestRecordTime != null)
				{
					info.ServerLatestRecordTime = latestRecordTime.Value;
				}
				else
				{
					// DateTime.MinValue stands for "no record yet" when the archive reports no
					// last record time.
					info.ServerLatestRecordTime = DateTime.MinValue;
				}
				info.TotalArchiveSizeInMb = archiveStatistics.GetTotalArchiveSizeMb();
				info.ArchiveWriteBytesPerSecond = archiveStatistics.GetArchiveWriteBytesPerSecond();
				info.ArchiveWriteVideoFramesPerSecond = archiveStatistics.GetArchiveWriteVideoFramesPerSecond();
				info.ArchiveWriteSoundFramesPerSecond = archiveStatistics.GetArchiveWriteSoundFramesPerSecond();
				info.IsErrorInFramesSaving = archiveStatistics.HasErrorInFramesSaving();
				info.IsErrorInDbSaving = archiveStatistics.HasErrorInDbSaving();
				info.IsErrorInAllDrivesCorrupted = archiveStatistics.HasAllDrivesCorrupted();
				info.ArchiveWritingDriveTypes = archiveStatistics.GetArchiveWritingDriveTypes();
			}
		}
		catch (Exception ex)
		{
			AppLog.LogException(ex, "fdoidfodfkd");
		}
		try
		{
			ServerSettings serverSettings = ServerContext.ServerSettings;
			if (serverSettings != null)
			{
				List<ArchiveDriveSettings> archiveDrives = serverSettings.archiveDrivesList;
				if (archiveDrives != null)
				{
					// The result is cast with "as", so a clone of any other type leaves
					// CachedLogicDrives null instead of throwing.
					info.CachedLogicDrives = BinarySerializer.DeepClone(archiveDrives) as List<ArchiveDriveSettings>;
				}
			}
		}
		catch (Exception ex)
		{
			AppLog.LogException(ex, "fdifdidfiodfi");
		}
	}

	/// <summary>
	/// Returns the assembly that contains this code, through Assembly.GetExecutingAssembly.
	/// </summary>
	public static Assembly GetCurrentAssembly()
	{
		return Assembly.GetExecutingAssembly();
	}
}

/// <summary>
/// Playback starts as soon as the constructor runs, and received frames go to the queue from the
/// receiver's callback. Playback parameters are read only at construction.
/// </summary>
public class ArchiveFramesProvider : IDisposable, IFrameSink
{
	public IFramesProviderParams GetFramesParams()
	{
		return this._framesParams;
	}

	public ArchiveFramesProvider(ArchiveFramesReceiverFabric archiveFramesReceiverFabric, ArchiveFramesParams framesProviderParams, IQueueWriter<FrameRef> queue)
	{
		this._framesParams = framesProviderParams;
		this._queue = queue;
		this._receiver = new ArchiveFrameSource(archiveFramesReceiverFabric, framesProviderParams.ChannelId, framesProviderParams.CurrentUser, null, false);
		// The handler is subscribed before Play so that frames delivered after playback starts
		// reach the queue.
		this._receiver.SubscribeFramesReceived(new Action<Guid, FrameMessage>(this.OnFramesReceived));
		// Fast seek is used for backward playback or speeds of 2 and above, and key-frame seeking
		// is used only above 10. For example, forward at 1.0 uses neither, forward at 4.0 uses
		// fast seek only, and forward at 16.0 uses both.
		bool needFastSeek = !framesProviderParams.IsForward || framesProviderParams.ArchiveSpeed >= 2.0;
		bool seekToClosestKeyFrame = framesProviderParams.ArchiveSpeed > 10.0;
		int framesCount = FramesDefaults.DefaultFramesCount;
		this._receiver.Play(framesProviderParams.IsForward, framesProviderParams.ArchiveSpeed, true, framesProviderParams.IsSoundOn, framesCount, new DateTime?(framesProviderParams.ArchiveStartTime), needFastSeek, seekToClosestKeyFrame, false, framesProviderParams.SearchType);
	}

	/// <summary>
	/// Stops playback, then disposes the source. Exceptions from either call are logged and not
	/// rethrown.
	/// </summary>
	public void Dispose()
	{
		try
		{
			this._receiver.Stop();
			this._receiver.Dispose();
			this._receiver = null;
		}
		catch (Exception ex)
		{
			AppLog.LogException(ex, "ArchiveFramesProvider->Dispose");
		}
	}

	/// <summary>The archive has come to its end (in the playback's direction).</summary>
	public bool IsEndOfArchive()
	{
		return this._endOfArchive;
	}

	/// <summary>
	/// Set by any message that carries a time, including the end-of-archive message. It is never
	/// reset.
	/// </summary>
	public bool HasReceivedFrame
	{
		get
		{
			return this._hasReceivedFrame;
		}
	}

	/// <summary>
	/// Runs in the receiver's frame callback. Queue or copy failures are logged and that frame is
	/// dropped, so the exception does not propagate into the receiver.
	/// </summary>
	private void ProcessFrameMessage(FrameMessage packet)
	{
		try
		{
			if (packet.FrameTime != null)
			{
				this._hasReceivedFrame = true;
			}
			// The playback's end is a message with a time and no frame.
			if (packet.frame == null && packet.FrameTime != null)
			{
				this._endOfArchive = true;
			}
			if (packet.frame != null)
			{
				this._queue.Enqueue(packet.frame.GetCopy());
			}
		}
		catch (Exception ex)
		{
			AppLog.LogException(ex, "Exception in receiving frames from archive");
		}
	}

	private void OnFramesReceived(Guid channelId, FrameMessage packet)
	{
		this.ProcessFrameMessage(packet);
	}

	private ArchiveFrameSource _receiver;

	private bool _hasReceivedFrame;

	/// <summary>
	/// Volatile, so a read through IsEndOfArchive sees the latest value written by the frame
	/// callback.
	/// </summary>
	private volatile bool _endOfArchive;

	private readonly ArchiveFramesParams _framesParams;

	private readonly IQueueWriter<FrameRef> _queue;
}

/// <summary>
/// Channel, start time and user are fixed at construction. Speed, direction, sound and search type
/// stay settable, but ArchiveFramesProvider reads them only in its constructor, so changing them
/// later does not affect playback that has already started.
/// </summary>
public class ArchiveFramesParams : IFramesProviderParams
{
	public Guid ChannelId
	{
		get
		{
			return this._channelId;
		}
		private set
		{
			this._channelId = value;
		}
	}

	public DateTime ArchiveStartTime
	{
		get
		{
			return this._archiveStartTime;
		}
		private set
		{
			this._archiveStartTime = value;
		}
	}

	public User CurrentUser { get; private set; }

	public double ArchiveSpeed
	{
		get
		{
			return this._archiveSpeed;
		}
		set
		{
			this._archiveSpeed = value;
		}
	}

	public bool IsForward
	{
		get
		{
			return this._isForward;
		}
		set
		{
			this._isForward = value;
		}
	}

	public bool IsSoundOn
	{
		get
		{
			return this._isSoundOn;
		}
		set
		{
			this._isSoundOn = value;
		}
	}

	public SearchTypes SearchType
	{
		get
		{
			return this._searchType;
		}
		set
		{
			this._searchType = value;
		}
	}

	/// <summary>
	/// With the defaults (speed 1.0, forward, no sound), ArchiveFramesProvider uses neither fast
	/// seek nor key-frame seeking.
	/// </summary>
	public ArchiveFramesParams(Guid channelId, DateTime archiveStartTime, User currentUser, double archiveSpeed = 1.0, bool isForward = true, bool isSoundOn = false, SearchTypes searchType = default(SearchTypes))
	{
		this.ChannelId = channelId;
		this.ArchiveStartTime = archiveStartTime;
		this.CurrentUser = currentUser;
		this.ArchiveSpeed = archiveSpeed;
		this.IsForward = isForward;
		this.IsSoundOn = isSoundOn;
		this.SearchType = searchType;
	}

	private Guid _channelId;

	private DateTime _archiveStartTime;

	private double _archiveSpeed;

	private bool _isForward;

	private bool _isSoundOn;

	private SearchTypes _searchType;
}

/// <summary>
/// All values are fixed at construction. LiveFramesProvider.Dispose relies on this to detach the
/// same streams it attached.
/// </summary>
public class LiveFramesParams : IFramesProviderParams
{
	public Guid ChannelId
	{
		get
		{
			return this._channelId;
		}
		private set
		{
			this._channelId = value;
		}
	}

	public bool IsSoundOn
	{
		get
		{
			return this._isSoundOn;
		}
		private set
		{
			this._isSoundOn = value;
		}
	}

	public StreamTypes StreamType
	{
		get
		{
			return this._streamType;
		}
		private set
		{
			this._streamType = value;
		}
	}

	public LiveFramesParams(Guid channelId, bool isSoundOn, StreamTypes streamType)
	{
		this.ChannelId = channelId;
		this.IsSoundOn = isSoundOn;
		this.StreamType = streamType;
	}

	private Guid _channelId;

	private bool _isSoundOn;

	private StreamTypes _streamType;
}

public class LiveFramesProvider : IDisposable, IFrameSink
{
	public IFramesProviderParams GetFramesParams()
	{
		return this._framesParams;
	}

	/// <summary>
	/// Main maps to SubStreamA video and SoundMainStream audio; any other stream type maps to
	/// SubStreamB and SoundAltStream. Video and sound go into the same caller queue under separate
	/// ids, which Dispose uses to detach each one.
	/// </summary>
	public LiveFramesProvider(LiveFramesParams framesProviderParams, IQueueWriter<FrameRef> queue)
	{
		this._videoQueueId = Guid.NewGuid();
		this._soundQueueId = Guid.NewGuid();
		if (framesProviderParams == null)
		{
			throw new ArgumentNullException("framesProviderParams");
		}
		if (queue == null)
		{
			throw new ArgumentNullException("queue");
		}
		this._framesParams = framesProviderParams;
		this._channel = ServerContext.GetServerRealTimeCameraChannel(framesProviderParams.ChannelId);
		this._channel.AttachFrameQueue(this._framesParams.StreamType == StreamTypes.Main ? ChannelStreamTypes.SubStreamA : ChannelStreamTypes.SubStreamB, this._videoQueueId, queue);
		if (framesProviderParams.IsSoundOn)
		{
			this._channel.AttachFrameQueue(this._framesParams.StreamType == StreamTypes.Main ? ChannelStreamTypes.SoundMainStream : ChannelStreamTypes.SoundAltStream, this._soundQueueId, queue);
		}
	}

	/// <summary>
	/// A null channel means the provider is already disposed, so repeated calls return at once. If
	/// a detach throws, the channel stays set and a later Dispose tries again.
	/// </summary>
	public void Dispose()
	{
		if (this._channel == null)
		{
			return;
		}
		try
		{
			this._channel.DetachFrameQueue(this._framesParams.StreamType == StreamTypes.Main ? ChannelStreamTypes.SubStreamA : ChannelStreamTypes.SubStreamB, this._videoQueueId);
			if (this._framesParams.IsSoundOn)
			{
				this._channel.DetachFrameQueue(this._framesParams.StreamType == StreamTypes.Main ? ChannelStreamTypes.SoundMainStream : ChannelStreamTypes.SoundAltStream, this._soundQueueId);
			}
			this._channel = null;
		}
		catch (Exception ex)
		{
			AppLog.LogException(ex, "ArchiveFramesProvider->Dispose");
		}
	}

	private RealTimeCameraChannel _channel;

	private readonly Guid _videoQueueId;

	private readonly Guid _soundQueueId;

	private readonly LiveFramesParams _framesParams;
}

/// <summary>
/// Calls to CreateConvertedFrame are serialized by a lock, which guards the converter and the frame
/// counter.
/// </summary>
internal class SoundTranscoder : IDisposable
{
	public SoundTranscoder(FrameEncodingFormats f, FrameDecodingService t)
	{
		if (t == null)
		{
			throw new ArgumentNullException("frameDecodingService");
		}
		// Picture formats, video formats and the enum's default value are rejected, so only a real
		// sound format is accepted as output.
		if (FrameFormatHelper.IsPictureFormat(f) || FrameFormatHelper.IsVideoFormat(f) || f == default(FrameEncodingFormats))
		{
			throw new ArgumentOutOfRangeException("outputEncodingFormats");
		}
		this._converter = t.CreateSoundConverter();
		this._outputFormat = f;
	}

	public FrameRef CreateConvertedFrame(FrameRef frameRef)
	{
		FrameRef result;
		lock (this._syncRoot)
		{
			// A frame already in the output format is copied without conversion, keeps its own id
			// and takes no number from the counter.
			if (frameRef.FrameWrapper.EncodingFormat == this._outputFormat)
			{
				result = frameRef.GetCopy();
			}
			else
			{
				// A null conversion result throws before the counter advances, so a failed frame
				// leaves no gap in the numbering.
				IReferencedBytes referencedBytes = this._converter.ConvertSoundFragment(frameRef, this._outputFormat);
				if (referencedBytes == null)
				{
					throw new GardalorException("Error when transcoing Sound");
				}
				// Converted bytes are always wrapped as a RawG711UFrame, whatever the configured
				// output format is.
				RawG711UFrame frame = new RawG711UFrame(referencedBytes);
				RawFrameWrapper frameWrapper = RawFrameWrapper.CreateFromRawFrame(frame);
				// Converted frames share this instance's sequence id and are numbered from zero.
				// For example, the first three converted frames get 0, 1 and 2, even if
				// pass-through frames arrive between them.
				frameWrapper.Id = new FrameId
				{
					SeqId = this._sequenceId,
					NumInSeq = this._frameCounter++
				};
				result = new FrameRef(frameWrapper, frameRef.SrcId);
			}
		}
		return result;
	}

	/// <summary>
	/// The converter is disposed only if it implements IDisposable. Errors are logged and not
	/// rethrown.
	/// </summary>
	public void Dispose()
	{
		try
		{
			(this._converter as IDisposable)?.Dispose();
		}
		catch (Exception ex)
		{
			AppLog.LogException(ex, "SoundTranscoder->Dispose");
		}
	}

	private readonly FrameEncodingFormats _outputFormat;

	private readonly ISoundConverter _converter;

	private int _frameCounter;

	private readonly object _syncRoot = new object();

	private readonly Guid _sequenceId = Guid.NewGuid();
}
