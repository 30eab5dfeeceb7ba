/*
 * Runs the server host's background housekeeping and holds its shared state: channel definitions,
 * analyser dictionaries, licence data and the lock objects that guard them.
 * UpdateDriveTelemetryLoop collects SMART data for the archive, telemetry and system drives and
 * publishes it through DriveSmartInfos under driveInfoLocker. RunServiceLoop runs about once a
 * second until IsReleased is set. Each pass it writes configuration backups, then the serialized
 * server state, then ticks the resource and status monitors. configLocker guards the server id,
 * the licence parameters and the init-counter file, and SyncRoot exposes that same lock to
 * callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Gardalor.ConfigProviding;

public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent {

private volatile Boolean isShutdownDone;
public	Boolean IsReplicationServer {
	get { return isReplicationServer; }
	set { isReplicationServer = value; }
}

/// <summary>
/// Reports every new configuration as a client change, whatever it contains.
/// </summary>
public Boolean IsClientConfigChange(CommonConfig newConfig) {
	return true;
}

/// <summary>
/// Guards serverId, licenseParameters and the init-counter file; SyncRoot hands out this same
/// object, so outside callers can hold the lock these members use.
/// </summary>
private Object configLocker = new Object();
public Guid ChannelId {
	get { lock (configLocker) { return serverId; } }
}

private Object channelsLock2 = new Object();
public Boolean IsReady {
	get { return isReady; }
}
private List<SecChannel> _myReplicationChannelsDefs = new List<SecChannel>();

private List<SecChannel> myChannelsDefs = new List<SecChannel>();

private List<SecChannel> myMulticastChannelsDefs = new List<SecChannel>();

private List<SecChannel> myDisabledChannelsDefs = new List<SecChannel>();

private List<SecChannel> myChannelsDefsOld = new List<SecChannel>();

private List<SecChannel> _myReplicationChannelsDefsOld = new List<SecChannel>();

private List<SecChannel> changeChannels = new List<SecChannel>();

private List<SecChannel> _changeReplicationChannels = new List<SecChannel>();

private LicParams licenseParameters;
public LicParams LicenseParameters {
	get { lock (configLocker) { return licenseParameters; } }
	set { lock (configLocker) { licenseParameters = value; } }
}

private LicParams usedLicenses;
public LicParams UsedLicenses {
	get { return usedLicenses; }
	set { usedLicenses = value; }
}

public Object SyncRoot {
	get { return configLocker; }
}

private ServerStateAccess serverStateAccess;

private Object realTimeLocker = new Object();
private Object analysersLocker = new Object();

private Dictionary<Guid, RealTimeCameraChannel> rtChannels = new Dictionary<Guid, RealTimeCameraChannel>();
private Dictionary<Guid, ChannelAnalyser> activeChannelStreams = new Dictionary<Guid, ChannelAnalyser>();
private Dictionary<Guid, ChannelAnalyser> replicationChannelsById = new Dictionary<Guid, ChannelAnalyser>();
private Dictionary<Guid, ChannelAnalyser> disabledChannelsById = new Dictionary<Guid, ChannelAnalyser>();
private Dictionary<Guid, RealTimeCameraChannel> proxyRTchannels = new Dictionary<Guid, RealTimeCameraChannel>();
/// <summary>
/// Builds a new list holding the active, then the replication, then the disabled analysers. Callers
/// can change the returned list without touching the three dictionaries.
/// </summary>
private List<ChannelAnalyser> GetAllAnalysers() {
	List<ChannelAnalyser> result = new List<ChannelAnalyser>(activeChannelStreams.Values);
	result.AddRange(replicationChannelsById.Values);
	result.AddRange(disabledChannelsById.Values);
	return result;
}
private ServerRealTimeSystemEventsChannel _serverRealTimeSystemEventsChannel;

private Guid archiveChannelId = ArchiveChannelManager.DefaultChannelId;

private ServerStates serverState;

private ServerStateSaveable serverStateSaveable = new ServerStateSaveable();

private int lastStateSaveTick = Environment.TickCount;

private Boolean isFirstStart = true;

/// <summary>
/// Throws when the process is not running as a Windows Administrator. If the role check itself
/// throws, the exception is logged and the process is treated as an administrator, so startup
/// continues.
/// </summary>
private static void EnsureAdministrator() {
	Boolean isAdministrator;
	try {
		using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
			isAdministrator = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
		}
	} catch (Exception ex) {
		LogException(ex, Module.w<String>(3688577572u));
		isAdministrator = true;
	}
	if (!isAdministrator) {
		throw CreateGardalorException(Module.z<String>(554196269u));
	}
}

/// <summary>
/// Sets LoggerFactory.IsTerminating before NotifyError runs, so the flag is already visible while
/// the exit code is reported.
/// </summary>
private static void Terminate(Int32 exitCode) {
	LoggerFactory.IsTerminating = true;
	NotifyError(exitCode);
}

/// <summary>
/// Polls every 6000 ms but gathers drive data only when more than 6000.0 * 60 = 360000 ms (six
/// minutes) have passed. Because lastTick starts at the current tick, the first collection happens
/// about six minutes after the loop starts. The loop exits once IsStopping becomes true.
/// </summary>
private void UpdateDriveTelemetryLoop() {
	Int32 lastTick = Environment.TickCount;
	Double interval = 6000.0 * 60;
	
	while (!IsStopping) {
		if ((Environment.TickCount - lastTick) > interval) {
			lastTick = Environment.TickCount;
			
			List<ArchiveDriveSettings> archiveDrives = ServerSettings.archiveDrivesList;
			List<String> drives = new List<String>();
			List<DriveHardwareSmartInfo> temp = new List<DriveHardwareSmartInfo>();
			
			if (archiveDrives != null) {
				foreach(ArchiveDriveSettings archiveDrive in archiveDrives)
				{
					// Only fixed archive drives are kept; other drive types are left out of the
					// SMART query.
					if (GetDriveType(archiveDrive) == DriveType.Fixed) {
						drives.Add(archiveDrive.DriveName);
					}
				}
			}
			
			// List.Contains is case-sensitive, so the telemetry path is uppercased before it is
			// compared and added. That way the same drive is not listed twice.
			String telemetryDrive = archiveSession.TelemetryPath.ToUpper();
			if (!drives.Contains(telemetryDrive))
			{
				drives.Add(telemetryDrive);
			}
			
			String systemDirectory = Environment.SystemDirectory;
			
			// Finds the drive root that prefixes Environment.SystemDirectory, for example "C:\"
			// for "C:\Windows\system32". It adds that root if it is not already listed, then stops
			// scanning after the first match.
			foreach(DriveInfo driveInfo in DriveInfo.GetDrives().OrderByDescending(x => x.Name)) {
				if (systemDirectory.StartsWith(driveInfo.Name, StringComparison.InvariantCulture)) {
					if (drives.Contains(driveInfo.Name)) {
						break;
					} else {
						drives.Add(driveInfo.Name);
						break;
					}
				}
			}
			
			DriveHardwareReader driveSearch = archiveSession.GetDriveHardwareReader();
			
			foreach(String driveName in drives)
			{
				// Drives that return no SMART data are skipped rather than stored as null entries.
				DriveHardwareSmartInfo smartInfo = driveSearch.Read(driveName);
				if (smartInfo != null) {
					temp.Add(smartInfo);
				}
			}
			// The whole list is replaced in one assignment under driveInfoLocker, so readers of
			// DriveSmartInfos get a completed list, never one that is still being filled.
			DriveSmartInfos = temp;
		}
		System.Threading.Thread.Sleep(6000);
	}
}
public List<DriveHardwareSmartInfo> DriveSmartInfos {
	get { lock (driveInfoLocker) { return driveSmartInfos; } }
	set { lock(driveInfoLocker) { driveSmartInfos = value; } }
}
private List<DriveHardwareSmartInfo> driveSmartInfos;

public void StartWorkerThread() {
	try {
		// The thread is a background thread, so it does not keep the process alive on exit. A
		// failure to create or start it is logged and not rethrown.
		Thread workerThread = new Thread(new ThreadStart(RunStartupSafely), ThreadHelper.DefaultStackSize);
		workerThread.Name = Module.y<String>(129752429u);
		workerThread.IsBackground = true;
		workerThread.Start();
	} catch (Exception ex) {
		LogException(ex, "");
	}
}

/// <summary>
/// Runs UpnpDeviceStarter.Start on its own background thread. The index argument becomes the
/// starter's Port and path becomes its DeviceName; start failures are only logged.
/// </summary>
public void StartDeviceTask(Int32 index, String path) {
	UpnpDeviceStarter starter = new UpnpDeviceStarter();
	starter.Host = this;
	starter.Port = index;
	starter.DeviceName = path;
	try {
		Thread deviceThread = new Thread(new ThreadStart(starter.Start), ThreadHelper.DefaultStackSize);
		deviceThread.Name = Module.z<String>(981211857u);
		deviceThread.IsBackground = true;
		deviceThread.Start();
	} catch (Exception ex) {
		LogException(ex, "");
	}
}

/// <summary>
/// Управляет сохранением служебных файлов и не только
/// </summary>
private void RunServiceLoop() {
	int tick_count = Environment.TickCount;
	while(!IsReleased) {
		try {
			// Backups are written when isBackupRequested is set or after more than 4.32e+7 ms (12
			// hours). Both the flag and the timer are reset before saving.
			if (isBackupRequested || (Environment.TickCount - tick_count) > 4.32e+7) {
				isBackupRequested = false;
				tick_count = Environment.TickCount;
				SaveConfigBackups();
			}

			byte[] buff = null;
			// The state is serialized while serverStateSaveable is locked, and isStateChanged is
			// cleared in the same step. The file write then happens after the lock is released, so
			// disk I/O does not block threads that update the state.
			lock (serverStateSaveable) {
				// The state is saved only if it has changed and more than 1000 ms have passed
				// since lastStateSaveTick.
				if (isStateChanged && (Environment.TickCount - lastStateSaveTick) > 1000.0) {
					buff = BinarySerializer.Serialize(serverStateSaveable);
					isStateChanged = false;
				}
			}

			if (buff != null) {
				SaveServerState(buff);
			}

			resourceMonitor.Tick();
			serverStatusMonitor.UpdateStatus();

			Thread.Sleep(1000);
		} catch (Exception ex) {
			// Exceptions are logged and the loop keeps running; it ends only when IsReleased is
			// set.
			LogException(ex, Module.y<String>(1090760300u));
		}
	}
}

private void SaveConfigBackups() {
	configBackupSaver.SaveBackupsInProgramDataAndInLogicDrives(ChannelId, ServerSettings);
}

private Int32 initCounter;

private readonly Object statisticsLocker = new Object();

/// <summary>
/// Counts server starts in AppPaths2.InitCounterFile under configLocker. A missing file counts as
/// 0; for example, a file holding "4" is rewritten as "5".
/// </summary>
private void IncrementInitCounter() {
	lock (configLocker) {
		if (File.Exists(AppPaths2.InitCounterFile)) {
			try {
				using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(AppPaths2.InitCounterFile))) {
					using(StreamReader reader = new StreamReader(ms)) {
						initCounter = Int32.Parse(reader.ReadLine());
					}
				}
			} catch (Exception ex) {
				LogException(ex, "Ошибка чтения файла с данными о запусках сервера");
				File.Delete(AppPaths2.InitCounterFile);
				throw;
			}
		} else {
			initCounter = 0;
		}
		initCounter++;
		using (MemoryStream ms = new MemoryStream())
		{
			// The writer is disposed before ms.ToArray(), so its buffered text is flushed into the
			// stream first. MemoryStream.ToArray still works after the stream is closed.
			using (StreamWriter writer = new StreamWriter(ms)) {
				writer.WriteLine(initCounter);
			}
			File.WriteAllBytes(AppPaths2.InitCounterFile, ms.ToArray());
		}
	}
}
/// <summary>
/// Deletes the init-counter file under configLocker, so the next IncrementInitCounter starts from 0
/// and writes 1. Delete errors are logged and swallowed.
/// </summary>
public void ResetInitCounter() {
	lock (configLocker) {
		try {
			File.Delete(AppPaths2.InitCounterFile);
		} catch (Exception ex) {
			LogException(ex, "");
		}
	}
}

private Object driveInfoLocker = new Object();

/// <summary>
/// Always false, so no demo restriction applies.
/// </summary>
protected Boolean IsDemoRestricted {
	get { return false; }
}

/// <summary>
/// Writes the serialized state bytes to AppPaths2.ServerStateFile, overwriting the previous file.
/// Write errors are logged and not passed to RunServiceLoop.
/// </summary>
private static void SaveServerState(Byte[] data) {
	try {
		File.WriteAllBytes(AppPaths2.ServerStateFile, data);
	} catch (Exception ex) {
		LogException(ex, String.Empty);
	}
}

private IMcLogger logger;
private Boolean hasChannelChanges;
private readonly IMcLogger channelsLog = CreateLogger(Module.y<String>(1265762477u));
private readonly IMcLogger archiveLog = CreateLogger(Module.w<String>(139797206u));
private Guid serverId;
private CommonConfig _initialCmnConf;
private CommonConfig _cmnConf;
private ServerSettings serverSettings;
private ConfigBackupManager configBackupSaver = new ConfigBackupManager();
private readonly HeapPressureMonitor resourceMonitor = new HeapPressureMonitor();
private readonly Object startLocker = new Object();
private readonly Object stopLocker = new Object();
private ArchiveReplicationConfig replicationConfig = CreateReplicationConfig();
private Boolean isFirstRun = true;
private volatile Int32 lastLoadPercent = -1;
private Object loadLocker = new Object();

private ArchiveDatabaseSession archiveSession;
private Boolean isArchiveStarted;
private volatile Boolean isReplicationServer;
private const Int32 MaxRetryCount = 10;
// Seconds in a minute of the timer periods, and the 60-byte stride of the licence state blocks.
private const Int32 ArchiveIntervalMinutes = 60;
private const Int32 RetryDelay = 5;
private ArchiveChannelManager ArchiveDescriptor;
private String statusText;
private IncorrectConfigProblem incorrectConfigProblem;
private ServerProblems serverProblems;
private DateTime startTime;
private RefreshableComponent workerLoop;
private RefreshableComponent statsTask;
private RefreshableComponent cleanupLoop;
private RefreshableComponent healthCheckTask;
private const Int32 EntrySize = 60;
private Boolean isStarted;
private AuthSession frameServer;
private OnvifServer onvifServer;
private MulticastServer multicastSender;
private ServerComponent serverComponent;
private IEnumerable<ConnectionHandler> channelDefinitions;
private Thread workerThread;
private Boolean needsRestart;
private ScopeHandle serverChannelSender;
private Boolean isRecordingEnabled;
private Guardant.Handle recordingChannel;
private Aladdin.HASP.Hasp hasp;
private const Int32 BufferLength = 1000;
private Int32[] checkValues;
private Int32[] checkResults;
private Boolean isLicenseKeyFound;
private Boolean isLicenseKeyChecked;
private ReservedChannelsManager ChannelRegistry;
private DispatcherTimer maintenanceTimer;
private RtspServerHost pendingConfigSender;
/// <summary>
/// Set when the saveable state changes; RunServiceLoop clears it once it has serialized the state.
/// </summary>
private volatile Boolean isStateChanged;
private ServerStatusMonitor serverStatusMonitor;
private StreamStatisticsUpdater streamStatisticsUpdater;
private CommandLineArgs commandLineArgs;
private ConnectionManager connectionManager;
private ApplicationTerminator alarmReporter;
private EventDispatcher eventDispatcher;
private EventDispatcher pendingArchiveSender;
private ArchiveCleaner cleanupSender;
private ShutdownTask shutdownTask;
private ScheduledWork scheduledWork;
private ReservedChannelsManager channelRegistry2;
private ChannelArchiveContext channelContext;
private LicenseStore licenseStore;
private RemoteServerManager remoteServerManager;
private IGatewayClient gatewayController;
private DebugServerParams debugServerParams;
private ServerStatusService serverStatusService;
private const Int32 ReconnectAttempts = 5;
private ICommonConfigReader _commonConfigReader;
private IAuthorizator _authorizator;
private IChannelsConfigReader _channelsConfigReader;
private ArchiveInfoToStorageSender _archiveInfoToStorageSender;
private volatile Boolean isReady;
private static IMcLogger configLog;
private volatile Boolean IsReleased;
/// <summary>
/// Makes RunServiceLoop write configuration backups on its next pass, without waiting for the
/// 12-hour interval.
/// </summary>
private volatile Boolean isBackupRequested;
private volatile Boolean isInitialized;
private static ServerHost ServerConfigHolder;
private volatile Boolean IsStopping;
private Boolean isConfigApplied;
private EventHandler stateChanged;
private ArchiveWriterFactory frameProviderFactory;
private ConnectionSource connectionSource;
private Int32 connectionCount;
private ISingleServerConfigReader _singleServerConfigReader;
private ILicenseStore channelOptions;
private ISingleServerConfigWriter _singleServerConfigWriter;
private String configText;
private const Double LoadThreshold = 0.3;
private Int32 overloadCount;
private const Int32 IntervalMinutes = 5;
private const Double WarningThreshold = 0.3;
private static IMcLogger statisticsLog;
private volatile Boolean isStatisticsEnabled;
private RefreshableComponent watchdogTimer;
private const Int32 StatisticsSize = 1000;
/// <summary>
/// Both offset tables hold 1000 entries, the same count as StatisticsSize.
/// </summary>
private static Int32[] randomOffsetsX = new Int32[1000];
private static Int32[] randomOffsetsY = new Int32[1000];
private static Boolean randomOffsetsApplied = false;
private static DateTime lastCheckTime;
private static Byte[] sharedBuffer;
private static RefreshableComponent secondaryTimer;
private static RefreshableComponent staticRefresher2;
private Byte[] ChannelTimeBuffer;
}
