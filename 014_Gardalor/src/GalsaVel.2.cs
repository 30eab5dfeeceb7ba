/*
 * Provides small internal static forwarders to config, server, user, thread and state-holder
 * members, plus private nested helpers. ProductLimitChecker decides whether a license product fits
 * the set of loaded camera brand plugins. ArchiveInfoStarter, ServiceCommandState and
 * ConfigChangeState carry owner fields into methods that start archive-info requests, start a UPnP
 * device and validate a new config. FrameStatistics keeps totals across timer ticks, and each tick
 * queues a StatisticsWorker on the thread pool that computes deltas against those totals, logs one
 * line and then stores the new totals.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.Server.ArchiveInfo;
using Gardalor.IpDevices.Registration;
using Gardalor.Upnp;
using Gardalor.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

public partial class ServerHost :
  IIntArrayPair, IChannelHost, IServerLifecycle,
  IConfigHost
{
  /// <summary>
  /// Each static method from here to GetSecServerId returns one property or makes one call on its
  /// argument with no checks of its own, so a null argument fails at the member access.
  /// </summary>
  internal static Guid GetCommonConfigId(CommonConfig config)
  {
    return config.Id;
  }

  internal static Guid GetCriticalRevisionId(CommonConfig config)
  {
    return config.CriticalRevId;
  }

  internal static string GetCommonConfigName(CommonConfig config)
  {
    return config.Name;
  }

  internal static int GetSecServerPort(SecServer server)
  {
    return server.Port;
  }

  /// <summary>
  /// Unlike the neighbouring getters this calls GetServerUrl, so the result is whatever that method
  /// builds rather than a stored field.
  /// </summary>
  internal static string GetSecServerUrl(SecServer server)
  {
    return server.GetServerUrl();
  }

  internal static string GetSecServerName(SecServer server)
  {
    return server.Name;
  }

  internal static bool IsSecServerReplication(SecServer server)
  {
    return server.IsReplicationServer;
  }

  internal static bool UsesSecServerFastReservation(SecServer server)
  {
    return server.UseFastReservation;
  }

  internal static Guid GetChannelReservedServerId(ChannelBindings bindings)
  {
    return bindings.ReservedServerId;
  }

  internal static Guid GetChannelReplicationServerId(ChannelBindings bindings)
  {
    return bindings.ReplicationServerId;
  }

  internal static IEnumerable<User> GetCommonConfigUsers(CommonConfig config)
  {
    return config.Users;
  }

  internal static UserGroup GetUserGroup(User user)
  {
    return user.Group;
  }

  internal static bool CanUserGroupConfigure(UserGroup group)
  {
    return group.CanConfigure;
  }

  internal static string GetUserName(User user)
  {
    return user.Name;
  }

  /// <summary>
  /// Thread.CurrentThread is the calling thread, so passing its result to GetThreadManagedId
  /// identifies the caller.
  /// </summary>
  internal static Thread GetCurrentThread()
  {
    return Thread.CurrentThread;
  }

  internal static int GetThreadManagedId(Thread thread)
  {
    return thread.ManagedThreadId;
  }

  internal static void SendStatusMessage(IConfigHost host, string message)
  {
    ErrorLogWriter.SendStatus(host, message);
  }

  /// <summary>
  /// Calls AcquireAccess on the holder; FlushServerState below makes the opposite call,
  /// ReleaseAccess.
  /// </summary>
  internal static void ApplyServerStateAccess(ServerStateHolder holder, ServerStateAccess access)
  {
    holder.AcquireAccess(access);
  }

  internal static ServerStateSaveable CreateServerStateSaveable(ServerStateHolder holder)
  {
    return holder.GetSaveableState();
  }

  internal static void FlushServerState(ServerStateHolder holder)
  {
    holder.ReleaseAccess();
  }

  internal static Random CreateRandom()
  {
    return new Random();
  }

  /// <summary>
  /// Returns an unstarted thread that runs nothing until StartThread is called, and setting it to
  /// background lets the process exit without waiting for it.
  /// </summary>
  internal static Thread CreateThread(ThreadStart start)
  {
    return new Thread(start);
  }

  internal static void SetThreadBackground(Thread thread, bool isBackground)
  {
    thread.IsBackground = isBackground;
  }

  internal static void StartThread(Thread thread)
  {
    thread.Start();
  }

  /// <summary>
  /// Returns true if the thread ended within timeout milliseconds and false if the wait ran out;
  /// Timeout.Infinite (-1) waits without limit.
  /// </summary>
  internal static bool JoinThread(Thread thread, int timeout)
  {
    return thread.Join(timeout);
  }

  internal static IEnumerable<SecServer> GetCommonConfigServers(CommonConfig config)
  {
    return config.Servers;
  }

  /// <summary>
  /// Returns the DaemonConnectionInfo produced by PluginFactory.
  /// </summary>
  internal static DaemonConnectionInfo CreateConfigReaderHandle()
  {
    return PluginFactory.CreateDaemonConnectionInfo();
  }

  internal static Guid GetSecServerId(SecServer server)
  {
    return server.Id;
  }

  private class ProductLimitChecker
  {
    private readonly ProductTypes _allowedProduct;
    /// <summary>
    /// Brand names of the loaded camera plugins; must hold at least one entry when a limited
    /// product is checked, since HasDuplicateCameraBrand throws on an empty list.
    /// </summary>
    private readonly List<string> cameraBrandNames;
    private readonly bool brirarelBrandRunning;

    public ProductLimitChecker(ProductTypes allowedProduct, List<string> loadedCameraBrandNames,
      bool brirarelBrandRuning)
    {
      _allowedProduct = allowedProduct;
      // The list is kept by reference, so changes the caller makes to it later are seen by later
      // checks.
      cameraBrandNames = loadedCameraBrandNames;
      brirarelBrandRunning = brirarelBrandRuning;
    }

    public bool IsProductAllowed()
    {
      // A Brirarel license is refused whenever a Brirarel brand plugin is running. A product
      // listed in the limited table is accepted only if every loaded brand matches the brand
      // mapped to it. Products not in the table are always accepted.
      if (brirarelBrandRunning && _allowedProduct == ProductTypes.Brirarel)
      { return false; }
      // The && keeps the brand check, and its exception on an empty brand list, from running for
      // products outside LicensedDevTypeMatch.
      if (LimitedCameraVersion(_allowedProduct) && !LimitedVersionMathedToLoadedCameraPlugin(_allowedProduct))
      { return false; }
      return true;
    }

    /// <summary>
    /// True when the product is a key of LicensedDevTypeMatch; Any over the keys gives the same
    /// answer as ContainsKey.
    /// </summary>
    private bool LimitedCameraVersion(ProductTypes type)
    {
      return
        LicensedDevTypeMatch.Keys.Any(key => key == type);
    }

    /// <summary>
    /// Requires all loaded brands to be one brand, then compares that brand with the one mapped to
    /// the product. Example: brands [X, X] with the product mapped to X gives true, while [X, Y]
    /// gives false before any lookup. The indexer cannot throw here because IsProductAllowed only
    /// calls this after LimitedCameraVersion found the key.
    /// </summary>
    private bool LimitedVersionMathedToLoadedCameraPlugin(ProductTypes type)
    {
      if (HasDuplicateCameraBrand())
      { return false; }
      string firstBrand = cameraBrandNames[0];
      return IsSameBrand(LicensedDevTypeMatch[type], firstBrand);
    }

    /// <summary>
    /// Maps each limited product to the single camera brand it may run with; products absent from
    /// this map get no brand check.
    /// </summary>
    private static readonly Dictionary<ProductTypes, string> LicensedDevTypeMatch = new Dictionary<ProductTypes, string>
      {
        { ProductTypes.OnvifALL, Module.z<string>(3579022723) },
        { ProductTypes.Crocus, Module.ac<string>(90091243) },
        { ProductTypes.OnvifBase, Module.ab<string>(2288923690) },
        { ProductTypes.Eglet, Module.aa<string>(1931080797) }
      };

    /// <summary>
    /// Returns true as soon as any name differs from the first, so a single name or a list of
    /// identical names yields false. An empty list throws ApplicationException instead of
    /// returning.
    /// </summary>
    private bool HasDuplicateCameraBrand()
    {
      if (cameraBrandNames.Count == 0)
      { throw CreateApplicationException(Module.ac<string>(240302939)); }
      string firstBrand = cameraBrandNames[0];
      for (int index = 1; index < cameraBrandNames.Count; index++)
      {
        if (IsDifferentBrand(cameraBrandNames[index], firstBrand))
        { return true; }
      }
      return false;
    }

    /// <summary>
    /// Ordinal comparison through ==, so names must match exactly, including case; two nulls
    /// compare equal.
    /// </summary>
    internal static bool IsSameBrand(string left, string right)
    {
      return left == right;
    }

    internal static ApplicationException CreateApplicationException(string message)
    {
      return new ApplicationException(message);
    }

    internal static bool IsDifferentBrand(string left, string right)
    {
      return left != right;
    }
  }

  /// <summary>
  /// Holds a shared Instance and static delegate fields for channel, drive, archive drive and
  /// registration-info lambdas; the fields stay null until assigned.
  /// </summary>
  [Serializable]
  private sealed class DelegateCache
  {
    public static readonly DelegateCache Instance = new DelegateCache();
    public static Func<SecChannel, bool> MulticastFilter;
    public static Func<DriveInfo, string> DriveNameSelector;
    public static Func<ArchiveDriveSettings, bool> ArchiveDriveTypeSelector;
    public static Func<SecChannel, bool> PushToCloudFilter;
    public static Func<DevType_RegInfo, string> RegInfoNameSelector;

    /// <summary>
    /// Instance wrappers that forward to the static GetDriveInfoName and IsPushToCloud, so they can
    /// be bound as delegates on Instance.
    /// </summary>
    internal string GetDriveName(DriveInfo drive)
    {
      return GetDriveInfoName(drive);
    }

    internal bool IsChannelPushToCloud(SecChannel channel)
    {
      return IsPushToCloud(channel);
    }

    internal static bool IsMulticastEnabled(SecChannel channel)
    {
      return channel.MulticastEnabled;
    }

    internal static string GetDriveInfoName(DriveInfo drive)
    {
      return drive.Name;
    }

    internal static DriveType GetArchiveDriveType(ArchiveDriveSettings settings)
    {
      return settings.DriveType;
    }

    internal static bool IsPushToCloud(SecChannel channel)
    {
      return channel.PushToCloud;
    }
  }

  private sealed class ArchiveInfoStarter
  {
    /// <summary>
    /// Receives code 1 and a message when startup fails, rather than a retry being made.
    /// </summary>
    public ApplicationTerminator logger;
    public ServerHost owner;

    /// <summary>
    /// Initializes owner services, then starts the archive info source for owner.ChannelId only
    /// when the server state is not Connected. The config is passed as a delegate to
    /// owner.GetCommonConfig, so the source gets the config current at each invocation rather than
    /// one fixed now. Any exception from these steps is logged and then passed to the terminator
    /// with code 1.
    /// </summary>
    internal void Run2()
    {
      try
      {
        owner.InitializeServices();
        IArchiveInfoRequestCreator requestCreator =
          CreateArchiveInfoRequestCreator(owner._singleServerConfigReader);
        if (GetServerState(owner.serverStateHolder) !=
            ServerStates.Connected)
        {
          StartArchiveInfoRequest(owner.archiveServerInfoSource,
            owner.ChannelId,
            new Func<CommonConfig>(owner.GetCommonConfig),
            requestCreator);
        }
      }
      catch (Exception ex)
      {
        LogException(ex,
          Module.ab<string>(3819801744));
        LogError(logger, 1,
          Module.ac<string>(1824492727));
      }
    }

    internal static ServerAppArchiveInfoRequestCreator CreateArchiveInfoRequestCreator(ISingleServerConfigReader configReader)
    {
      return new
        ServerAppArchiveInfoRequestCreator(configReader);
    }

    internal static ServerStates GetServerState(ServerStateHolder holder)
    {
      return holder.GetServerState();
    }

    internal static void StartArchiveInfoRequest(IArchiveServerInfoSource source, Guid serverId,
      Func<CommonConfig> configProvider, IArchiveInfoRequestCreator requestCreator)
    {
      source.Start(serverId, configProvider, requestCreator);
    }

    internal static void LogException(Exception ex, string message)
    {
      ErrorLogger.LogException(ex, message);
    }

    internal static void LogError(ApplicationTerminator terminator, int code,
      string message)
    {
      terminator.Terminate(code, message);
    }
  }

  private sealed class ServiceCommandState
  {
    public int devicePort;
    public string deviceName;
    public ServerHost owner;

    /// <summary>
    /// Builds the UPnP device from the owner's daemon connection, problem log, general config
    /// reader and authorizator plus the port and name held here, then starts it. A failure is
    /// logged with an empty message and not rethrown, so the caller sees no exception.
    /// </summary>
    internal void StartUpnpDevice()
    {
      try
      {
        McUpnpDevice device = new McUpnpDevice(owner.daemonConnection, devicePort,
          deviceName, owner.serverProblemLog, owner._generalConfigParamsReader,
          owner._authorizator);
        device.Start();
      }
      catch (Exception ex)
      {
        LogUpnpException(ex, "");
      }
    }

    internal static void LogUpnpException(Exception ex, string message)
    {
      ErrorLogger.LogException(ex, message);
    }
  }

  private sealed class ConfigChangeState
  {
    public CommonConfig newConfig;
    public ServerHost owner;

    /// <summary>
    /// When newConfig is null, the common config file path goes to IsValidIdentifier, whose result
    /// is ignored, the terminator is called with code 12, and the method returns before the server
    /// id check. With a non-null config, an empty ownServerId throws GardalorException.
    /// </summary>
    internal void ValidateNewConfig()
    {
      if (newConfig == null)
      {
        IsValidIdentifier(AppPaths.
                      GetCommonConfigFilePath());
        LogConfigError(owner.serverProblemLog,
          12,
          Module.aa<string>(3310143365));
        return;
      }
      if (owner.ownServerId == Guid.Empty)
      { throw CreateGardalorException(Module.y<string>(2980129180)); }
    }

    /// <summary>
    /// Passes the path to FileOps.TryDeleteFile and returns its result.
    /// </summary>
    internal static bool IsValidIdentifier(string path)
    {
      return FileOps.
             TryDeleteFile(path);
    }

    internal static void LogConfigError(ApplicationTerminator terminator, int code,
      string message)
    {
      terminator.Terminate(code, message);
    }

    internal static GardalorException CreateGardalorException(string message)
    {
      return new GardalorException(message);
    }
  }

  private sealed class StatisticsWorker
  {
    /// <summary>
    /// Archive manager read when the worker was queued; may be null.
    /// </summary>
    public ArchiveManager2 source;
    public FrameStatistics state;

    /// <summary>
    /// Runs on a thread-pool thread. Reads global totals, computes deltas against the totals saved
    /// in state by the previous run, logs them in one formatted line and then saves the new totals.
    /// A null archive manager makes the shrinked, dropped and size figures 0. If anything throws,
    /// the exception is logged and the saved totals stay as they were, so the next run's deltas
    /// cover both intervals.
    /// </summary>
    internal void CalculateStatistics(object workItemState)
    {
      try
      {
        int frames = ChannelAnalyser.
                TotalFrames;
        int events = ChannelAnalyser.
                TotalEvents;
        int counter = GetFrameCounter();
        ArchiveStatsSnapshot snapshot =
          source !=
          null
            ? GetStatsSnapshot(
              source)
            : null;
        int shrinked = snapshot != null
                    ? GetShrinkedCount(snapshot) : 0;
        int dropped = snapshot != null
                   ? GetDroppedCount(snapshot) : 0;
        // Previous shrinked count minus current shrinked count, plus frames added since the last
        // run. Example: last shrinked 10 and now 4, last frames 100 and now 150, gives 10 - 4 + 50
        // = 56.
        int lostFrames = state.
                  lastShrinkedCount -
                  shrinked + (frames -
                         state.
                         lastFrameCount);
        int droppedTotal = ArchiveManager2.
                 DroppedTotal;
        // Bytes become mebibytes by dividing by 1048576 (1024 * 1024): 5242880 bytes gives 5.0.
        double sizeMb = source !=
                     null
                       ? GetTotalBytes(
                         source) /
                         1048576d : 0;
        // Growth in ChannelAnalyser.TotalEvents since the last run; the same delta feeds both the
        // 5-second and 30-second flow averages.
        int shrinkedDelta = events -
                  state.
                  lastEventCount;
        AddSizeSample(state.
             shrinkedSizeCounter,
          sizeMb);
        AddFlowValue(
          state.
          avgShrinkedFramesSpeedIn5Sec,
          shrinkedDelta);
        AddFlowValue(
          state.
          avgShrinkedFramesSpeedIn30Sec, shrinkedDelta);
        double speed5Sec, speed30Sec;
        // FlowPerSecond is nullable, and a null value is logged as 0.
        double? flow = GetFlowPerSecond(state.
                             avgShrinkedFramesSpeedIn5Sec);
        speed5Sec = flow.HasValue ? flow.GetValueOrDefault() : 0;
        flow = GetFlowPerSecond(
          state.
          avgShrinkedFramesSpeedIn30Sec);
        speed30Sec = flow.HasValue ? flow.GetValueOrDefault() : 0;
        // The four ProcessingCounters values are logged as current readings, while the counter,
        // frame and dropped figures are logged as differences from the last run.
        state.logger.LogInfo(
          string.Format(
            Module.ac<string>(364810086),
            DateTime.Now.ToString(
              Module.ab<string>(1885384721)),
            counter -
            state.
            lastCounter,
            frames -
            state.
            lastFrameCount, shrinkedDelta,
            shrinked, dropped, lostFrames,
            droppedTotal - state.
            lastDroppedCount,
            ProcessingCounters.
            Counter1,
            ProcessingCounters.
            Counter2,
            ProcessingCounters.
            Counter3,
            ProcessingCounters.
            Counter4, speed5Sec,
            speed30Sec, sizeMb,
            state.
            shrinkedSizeCounter.
            GetAverage()));
        // Saving the totals only after the log call leaves them unchanged whenever any step above
        // throws.
        state.
          lastFrameCount = frames;
        state.
          lastEventCount = events;
        state.
          lastCounter = counter;
        state.
          lastShrinkedCount = shrinked;
        state.
          lastDroppedCount = droppedTotal;
        if (state.
              owner.
              hasSecondaryLicenseFile)
        { _ = state.
              owner.
              ServerSubSystemStates; }
      }
      catch (Exception ex)
      {
        ErrorLogger.LogException(ex,
          Module.aa<string>(1432954906));
      }
    }

    internal static int GetFrameCounter()
    {
      return ChannelAnalyser.
             ReadFrameCounter();
    }

    internal static ArchiveStatsSnapshot GetStatsSnapshot(ArchiveManager2 channelSet)
    {
      return channelSet.GetStatsSnapshot();
    }

    internal static int GetShrinkedCount(ArchiveStatsSnapshot snapshot)
    {
      return snapshot.GetShrinkedCount();
    }

    internal static int GetDroppedCount(ArchiveStatsSnapshot snapshot)
    {
      return snapshot.GetDroppedCount();
    }

    internal static long GetTotalBytes(ArchiveManager2 channelSet)
    {
      return channelSet.GetTotalBytes();
    }

    internal static void AddSizeSample(FrameSpeedStatistics statistics,
      double value)
    {
      statistics.AddSample(value);
    }

    internal static void AddFlowValue(FlowPerSecondStatistics statistics,
      double value)
    {
      statistics.AddValueToFlow(value);
    }

    internal static double? GetFlowPerSecond(FlowPerSecondStatistics statistics)
    {
      return statistics.FlowPerSecond;
    }
  }

  /// <summary>
  /// State shared by every StatisticsWorker queued from this object: the totals seen at the last
  /// run plus the rolling statistics objects, which workers read and write directly.
  /// </summary>
  private sealed class FrameStatistics
  {
    public int lastShrinkedCount;
    public int lastFrameCount;
    public int lastEventCount;
    public FrameSpeedStatistics shrinkedSizeCounter;
    public FlowPerSecondStatistics avgShrinkedFramesSpeedIn5Sec;
    public FlowPerSecondStatistics avgShrinkedFramesSpeedIn30Sec;
    public IMcLogger logger;
    public int lastCounter;
    public int lastDroppedCount;
    public ServerHost owner;

    /// <summary>
    /// Each tick queues a fresh StatisticsWorker that reads owner.archiveManager at that moment, so
    /// a null or replaced manager takes effect from the next tick; the bool from QueueWorkItem is
    /// ignored.
    /// </summary>
    internal void OnTimerElapsed(object sender, EventArgs e)
    {
      QueueWorkItem(new WaitCallback(new StatisticsWorker
      {
        source =
                                owner.
                                archiveManager,
        state = this
      }.CalculateStatistics));
    }

    internal static bool QueueWorkItem(WaitCallback callback)
    {
      return ThreadPool.QueueUserWorkItem(callback);
    }
  }
}
