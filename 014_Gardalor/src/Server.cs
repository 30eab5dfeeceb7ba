/*
 * ServerHost keeps the server's shared state: volatile lifecycle flags, separate lock objects for
 * each area, lists of channel definitions and references to the services it works with. Small
 * accessors read or set this state, each under the lock that guards it. The ServerChanged event
 * adds and removes handlers without a lock, using a compare-and-swap loop. The static constructor
 * runs once and fills two arrays of 1000 random offsets. The instance constructor checks for
 * administrator rights, switches the path provider into server mode and reads the debug
 * parameters.
 */
using System.Linq;

public partial class ServerHost : global::IIntArrayPair, global::IChannelHost, global::IServerLifecycle, global::IConfigHost {
  /// <summary>
  /// Reads the volatile flag directly, so no lock is needed and the latest value written by any
  /// thread is seen.
  /// </summary>
  public bool IsRunning()
   {
    return this.isRunning;
  }
  
  public void SetRunning(bool value)
   {
    this.isRunning = value;
  }
  const int ExpiredProblemCode = 10;
  const int DefaultRetryLimit = 5;
  
  /// <summary>
  /// These flags are volatile so that other threads see writes at once, but that does not make a
  /// read-then-write sequence on one flag atomic.
  /// </summary>
  volatile bool isRunning;
  
  volatile bool isInitializing;
  
  volatile bool isShutdownRequested;
  
  volatile bool isRestartRequested;
  
  volatile bool channelsConfigChanged;
  
  volatile bool isServerReady;
  volatile bool isReloadPending;

  const int SecondaryRetryLimit = 5;
  int port;

  volatile bool stopRequested;

  global::ILicenseStore licenseChecker;

  global::FallbackSettingsReader fallbackSettingsReader;
  bool isConfigValid;
  int retryCount2;
  int retryCount;
  string serverName;

  public event global::System.EventHandler ServerChanged
  {
    // Lock-free add: it builds the combined delegate from a snapshot, and CompareExchange installs
    // it only if the field still holds that snapshot. Otherwise the loop retries with the delegate
    // that another thread installed, so no concurrent subscription is lost.
    add
     {
      global::System.EventHandler a = serverChanged;
      global::System.EventHandler f;
      do {
        f = a;
        global::System.EventHandler n = (global::System.EventHandler)global::System.Delegate.Combine(f, value);
        a = global::System.Threading.Interlocked.CompareExchange(ref serverChanged, n, f);
      } while ((object)a != (object)f);
    }
    // Same retry loop as add. Delegate.Remove returns the list unchanged if the handler is absent,
    // and returns null once the last handler is removed.
    remove
     {
      global::System.EventHandler a = serverChanged;
      global::System.EventHandler f;
      do {
        f = a;
        global::System.EventHandler n = (global::System.EventHandler)global::System.Delegate.Remove(f, value);
        a = global::System.Threading.Interlocked.CompareExchange(ref serverChanged, n, f);
      } while ((object)a != (object)f);
    }
  }
  private global::System.EventHandler serverChanged;

  private readonly global::System.Guid defaultArchiveId = global::ArchiveManager2.ServerSourceId;

  volatile int lastConfigRevision = -1;

  global::Gardalor.Config.ServerSettings _serverSettings;
  
  /// <summary>
  /// Each area has its own private lock so that unrelated operations do not block each other.
  /// ChannelsSyncRoot exposes only channelsLock to outside callers.
  /// </summary>
  readonly object stateLock = new object();

  readonly object channelsLock = new object();
  
  readonly object configLock = new object();
  
  readonly object startLock = new object();
  
  readonly object eventLock = new object();

  readonly object replicationLock = new object();

  readonly object ServerCacheLock = new object();
  
  readonly object driveSmartLock = new object();
  
  readonly object ReplicationMapLock = new object();
  /// <summary>
  /// Not readonly, so the list can be replaced as a whole. AnyChannelEnabled reads it under
  /// configLock.
  /// </summary>
  System.Collections.Generic.List<global::Gardalor.Config.SecChannel> _myChannelsDefs = new global::System.Collections.Generic.List<global::Gardalor.Config.SecChannel>();
  System.Collections.Generic.List<global::Gardalor.Config.SecChannel> _myChannelsDefsOld = new global::System.Collections.Generic.List<global::Gardalor.Config.SecChannel>();
  
  readonly System.Collections.Generic.List<global::Gardalor.Config.SecChannel> _myDisabledChannelsDefs = new global::System.Collections.Generic.List<global::Gardalor.Config.SecChannel>();
  
  readonly System.Collections.Generic.List<global::Gardalor.Config.SecChannel> _changeChannels = new global::System.Collections.Generic.List<global::Gardalor.Config.SecChannel>();
  global::Gardalor.Archiving.ArchiveReplicationConfig archiveReplicationConfig = new global::Gardalor.Archiving.ArchiveReplicationConfig();

  readonly global::HeapPressureMonitor heapPressureMonitor = new global::HeapPressureMonitor();

  readonly global::Gardalor.IMcLogger configLogger = CreateLogger(Module.ab<string>(261330984u));

  readonly global::Gardalor.IMcLogger statisticsLogger = CreateLogger(Module.aa<string>(2267547698u));

  readonly global::SessionTracker sessionTracker = new global::SessionTracker();
  
  public void SetManualReplicationEnabled(bool value)
   {
    // Serialises callers so that the compare and the replacement below cannot interleave.
    lock(this.replicationLock)
    {
      // Acts only when no config exists or the flag actually changes. For example, asking for true
      // while it is already true writes nothing.
      if (((this.archiveReplicationConfig == null) || (this.archiveReplicationConfig.IsEnableManualReplication != value)))
      {
        try
        {
          // Builds a new config carrying the current archive id instead of changing the existing
          // instance in place.
          global::Gardalor.Archiving.ArchiveReplicationConfig config = new global::Gardalor.Archiving.ArchiveReplicationConfig();
          config.ArchiveId = this.archiveManager.CurrentConfig.ArchiveId;
          config.IsEnableManualReplication = value;
          this.archiveReplicationConfig = config;
          // The field is assigned before serialization, so if serialization throws, the in-memory
          // value keeps the new setting while the exception is only logged.
          SerializeArchiveReplicationConfig(this.archiveReplicationConfig, LoadResourceText());
          return;
        }
        catch (global::System.Exception ex)
        {
          LogException(ex, "");
          return;
        }
      }
    }
  }

  global::ArchiveManager2 archiveManager;
  global::Gardalor.ServerProblems problemReports;
  global::ConfigSnapshot refreshTask;
  global::ConfigSnapshot frameStatsTask;
  global::AuthSession authSession;
  global::MulticastServer multicastListener;
  global::PushAgentManager serverThread;
  global::FrameChannel ownerContext;
  global::ReservingService reservedChannelsManager;
  global::RtspServerHost licenseMonitor;
  global::ServerStatusMonitor statusMonitor;
  global::Gardalor.RealTimeFrameProviding.Statistics.StreamStatisticsUpdater _streamStatisticsUpdater;
  global::ApplicationTerminator serverProblemLog;
  global::ReplicationWorker replicationWorker;
  global::Gardalor.MobilePush.IMobilePushService archiveTracker;
  global::IArchiveServerInfoSource archiveServerInfoSource;
  global::IDisposableService cleanupTask;
  global::NetworkMonitor networkMonitor;
  global::ArchiveQueue archiveQueue;
  global::ConfigStoragePlugin channelCollection;
  global::FrameBuffer frameBuffer;
  global::IAnalyserHost serviceHost;
  global::Gardalor.Config.ICommonConfigController _commonConfigController;
  global::Gardalor.Config.IGeneralConfigParamsReader _generalConfigParamsReader;
  global::ServerInfoProvider channelStateTracker;
  global::ArchiveInfoSender archiveInfoSender;
  global::ILicenseAware licenseOwner;
  global::ConfigCache serverCache;
  global::FlagHolder flagHolder;
  global::IChannelBindingSource channelBindingSource;
  global::ArchiveScheduler licenseEventSink;
  global::ServerStateHolder serverStateHolder;
  global::RealTimeChannelManager RealTimeChannelRegistry;
  global::ConfigWatcher configWatcher;
  readonly global::ConfigSnapshot statisticsTask;
  readonly global::Gardalor.DebugServerParams debugParams;
  global::ConfigSnapshot checkTimer;

  /// <summary>
  /// Returns true only when settings exist, the push-agent flag is set and true, and both the push
  /// server address and the login are non-empty. An unset flag counts as false.
  /// </summary>
  public bool HasSecChannelsEnabled {
    get {
      if (((this.ServerSettings != null) 
            && GetPushAgentEnabled(this.ServerSettings).HasValue)) {
        if ((GetPushAgentEnabled(this.ServerSettings).Value 
              && !IsNullOrEmptyText(GetPushServerAddress(this.ServerSettings)))) {
          return !IsNullOrEmptyText(GetPushServerLogin(this.ServerSettings));
        }
      }
      return false;
    }
  }

  public bool AnyChannelEnabled {
    get {
      // Holds configLock so that the settings and the definition list are read together.
      lock(this.configLock)
      {
        // The nullable comparison with true treats an unset multicast setting as not allowed.
        if (((this.ServerSettings != null) 
              && (GetMulticastAllowed(this.ServerSettings) == true))) {
          // Any returns false for an empty list, so the server reports no enabled channel when
          // there are no definitions.
          return this._myChannelsDefs.Any(x => DelegateCache.IsMulticastEnabled(x));
        }
        return false;
      }
    }
  }

  global::Guardant.Handle guardantHandle;
  global::Aladdin.HASP.Hasp haspDevice;
  global::System.Guid ownServerId;
  bool isRegistered;
  global::Gardalor.Config.CommonConfig _oldCommonConfig;
  volatile bool isServerStopping;

  int[] noiseSamples;
  int[] noiseSamplesSecondary;
  bool hasLicenseFile;
  bool hasSecondaryLicenseFile;
  byte[] licenseKeyBytes;

  /// <summary>
  /// Read under channelsLock, the same object ChannelsSyncRoot hands out, so callers holding that
  /// lock see a consistent id.
  /// </summary>
  public global::System.Guid ServerGuid()
   {
    lock(this.channelsLock)
    {
      return this.ownServerId;
    }
  }

  public int ServerPort()
   {
    return this.port;
  }

  /// <summary>
  /// Stores the given list reference under driveSmartLock.
  /// </summary>
  public void SetDriveSmartInfos(global::System.Collections.Generic.List<global::Gardalor.DriveHardwareSmartInfo> value)
   {
    lock(this.driveSmartLock)
    {
      this.driveSmartInfos = value;
    }
  }

  /// <summary>
  /// ToList builds a new list on each call, so callers get a snapshot they can modify. LINQ throws
  /// ArgumentNullException if the source has not been set.
  /// </summary>
  public System.Collections.Generic.List<global::ConnectionHandler> DriveSmartItems()
   {
    return this.driveSmartItemSource.ToList();
  }
  System.Collections.Generic.IEnumerable<global::ConnectionHandler> driveSmartItemSource;

  /// <summary>
  /// Lets external code lock the same object that guards the server id.
  /// </summary>
  public object ChannelsSyncRoot()
   {
    return this.channelsLock;
  }
  global::System.DateTime startedAtUtc;

  const int DefaultIntervalMs = 1000;

  global::DaemonConnectionInfo daemonConnection;

  static readonly global::Gardalor.IMcLogger staticLogger;

  static global::Gardalor.IMcLogger staticErrorLogger;

  static global::ServerHost Instance;

  const double DropRatioThreshold = 0.3;
  const int RatioCheckCount = 5;
  const double DelayRatioThreshold = 0.3;
  const int RandomOffsetCount = 1000;

  static int[] randomOffsetsA;
  static int[] randomOffsetsB;
  static bool hasStarted;
  static global::System.DateTime licenseDate;
  static byte[] keyBytes;
  static global::ConfigSnapshot staticCheckTimer;
  static global::ConfigSnapshot housekeepingTask;

  public object GetServerHandle()
   {
    return this.guardantHandle;
  }

  public object GetHaspHandle()
   {
    // With no device, the method returns null and calls nothing.
    if ((this.haspDevice == null)) {
      return null;
    }
    // The field is replaced by the wrapped object, so each call wraps whatever the field currently
    // holds.
    this.haspDevice = WrapHasp(this.haspDevice);
    return this.haspDevice;
  }

  public bool IsServerReady()
   {
    return this.isServerReady;
  }

  /// <summary>
  /// Explicit interface implementation, reachable only through an IChannelHost reference; it reads
  /// the state from serverStateHolder.
  /// </summary>
  global::Gardalor.ServerStates global::IChannelHost.GetState()
   {
    return GetServerState(this.serverStateHolder);
  }

  /// <summary>
  /// Runs once, before the type is first used.
  /// </summary>
  static ServerHost()
   {
    // The arrays are sized 1000, the same value as RandomOffsetCount, though the loop uses the
    // literal.
    randomOffsetsA = new int[1000];
    randomOffsetsB = new int[1000];
    hasStarted = false;
    staticLogger = CreateLogger(Module.ab<string>(3174253659u));
    WriteLogEntry(Module.ab<string>(2763183263u), Module.ab<string>(672401380u));
    staticErrorLogger = CreateLogger(Module.z<string>(782432817u));
    // Seeded from the current time, so every process run gets different offsets.
    global::System.Random random = new global::System.Random(ToTimeStamp(global::System.DateTime.Now));
    for (int i = 0; i < 1000; i++) {
      // Next(10000) returns 0 to 9999, so each offset falls in -5000 to 4999. For example, 0 gives
      // -5000 and 9999 gives 4999.
      randomOffsetsA[i] = random.Next(10000) - 5000;
      randomOffsetsB[i] = random.Next(10000) - 5000;
    }
  }

  public ServerHost()
   {
    // The rights check comes first, so the global mode flag is not changed if the check stops
    // construction.
    EnsureAdministratorRights();
    global::AppPathProvider.IsServerMode = true;
    // debugParams is readonly, so the constructor is the only place it can be assigned.
    this.debugParams = GetDebugServerParams(GetDebugParamsInstance());
  }

}
