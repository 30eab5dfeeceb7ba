/*
 * Nested helper types of ServerHost that carry captured state in public fields for callbacks. One
 * is a license check that compares the licensed product type with the brands of the loaded camera
 * plugins. Others start a UPnP device, record PTZ tour progress into the saved server state under
 * a write lock, and initialize services before starting the archive info source.
 * FrameStatisticsState keeps the previous tick's counters, and its timer handler queues a
 * FrameStatisticsLogger on the thread pool, which logs deltas against those counters and then
 * writes the new values back.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding.Requests.Server.ArchiveInfo;
using Gardalor.Tour;
using Gardalor.Upnp;
using Gardalor.Util;
using Basic.Utils.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
    /// <summary>
    /// IsAllowed returns false in two cases: the product-type-2 rule in its existing comment, or a
    /// product type that is a key of the table while the loaded brand names are not all one brand
    /// equal to that key's entry. Any other product type passes.
    /// </summary>
    private class CameraPluginLicenseValidator
    {
        /// <summary>
        /// The keys mark the limited product types, and each value is the single brand name that a
        /// loaded plugin set must match for that type.
        /// </summary>
        private static readonly Dictionary<ProductTypes, string> LicensedDevTypeMatch = new Dictionary<ProductTypes, string>
        {
            { (ProductTypes)5, "" },
            { (ProductTypes)3, "" },
            { (ProductTypes)6, "" },
            { (ProductTypes)4, "" }
        };

        private readonly ProductTypes _allowedProduct;
        private readonly List<string> _loadedCameraBrandNames;
        /// <summary>
        /// Set by the constructor and consulted only together with product type 2.
        /// </summary>
        private readonly bool brirarelBrandRunning;

        public CameraPluginLicenseValidator(ProductTypes allowedProduct, List<string> loadedCameraBrandNames, bool brirarelBrandRuning)
        {
            _allowedProduct = allowedProduct;
            _loadedCameraBrandNames = loadedCameraBrandNames;
            brirarelBrandRunning = brirarelBrandRuning;
        }

        public bool IsAllowed()
        {
            // Product type 2 is refused outright whenever the brirarel brand is running, before
            // any brand matching.
            if (brirarelBrandRunning && _allowedProduct == (ProductTypes)2)
            {
                return false;
            }
            // Worked example: product type 3 with brands ["A","A"] passes only if the table's
            // entry for type 3 equals "A", while ["A","B"] fails whatever the table holds.
            if (LimitedCameraVersion(_allowedProduct) && !LimitedVersionMathedToLoadedCameraPlugin(_allowedProduct))
            {
                return false;
            }
            return true;
        }

        private bool LimitedCameraVersion(ProductTypes type)
        {
            // True only for the four product types listed as keys; other types skip brand matching
            // entirely.
            return LicensedDevTypeMatch.Keys.Any(x => x == type);
        }

        private bool LimitedVersionMathedToLoadedCameraPlugin(ProductTypes type)
        {
            // Mixed brands never match, so the table lookup below runs only when every loaded name
            // equals the first.
            if (HasDifferentBrandsLoaded())
            {
                return false;
            }
            string brandName = _loadedCameraBrandNames[0];
            // The indexer cannot miss here, because IsAllowed calls this only after confirming the
            // type is a key.
            return LicensedDevTypeMatch[type] == brandName;
        }

        private bool HasDifferentBrandsLoaded()
        {
            // An empty brand list raises ApplicationException, which propagates out of IsAllowed
            // for the limited product types.
            if (_loadedCameraBrandNames.Count == 0)
            {
                throw new ApplicationException("");
            }
            string firstBrandName = _loadedCameraBrandNames[0];
            // The loop starts at index 1 because index 0 is the reference, so a single-element
            // list returns false.
            for (int i = 1; i < _loadedCameraBrandNames.Count; i++)
            {
                if (_loadedCameraBrandNames[i] != firstBrandName)
                {
                    return true;
                }
            }
            return false;
        }
    }

    private sealed class UpnpDeviceStarter
    {
        public int Port;
        public string DeviceName;
        public ServerHost Host;

        /// <summary>
        /// Builds the device from the host's daemon connection, alarm reporter, config reader and
        /// authorizator, plus this starter's port and name, then starts it. Any exception is logged
        /// and swallowed, so it never reaches the caller.
        /// </summary>
        internal void Start()
        {
            try
            {
                McUpnpDevice device = new McUpnpDevice(Host.daemonConnection, Port, DeviceName, Host.alarmReporter, Host._generalConfigParamsReader, Host._authorizator);
                device.Start();
            }
            catch (Exception ex)
            {
                LoggerFactory.LogError(ex, "");
            }
        }
    }

    private sealed class ActiveTourMatcher
    {
        public ChannelAnalyserState State;

        /// <summary>
        /// After OnTourStopped the active id is Guid.Empty, so only a tour whose Id is Guid.Empty
        /// would match then.
        /// </summary>
        internal bool IsActiveTour(PtzTour x)
        {
            return x.Id == State.ActiveTourId;
        }
    }

    private sealed class PtzBindingContext
    {
        public SecChannel chDef;
        public ServerHost Host;

        internal void OnTourStarted(object sender, EventArg<PtzTour> e)
        {
            // The write lock is released in finally, so a failing state update still unlocks the
            // server state.
            ServerStateSaveable serverState = Host.TryLockServerState(ServerStateAccess.Write);
            try
            {
                serverState.GetChannelAnalyserState(chDef.Id).ActiveTourId = e.Value.Id;
            }
            finally
            {
                Host.UnlockServerState();
            }
        }

        internal void OnTourPositionChanged(object sender, EventArg<int> e)
        {
            ServerStateSaveable serverState = Host.TryLockServerState(ServerStateAccess.Write);
            try
            {
                // Stores the latest position reported by the tour; OnTourStopped resets it to 0.
                serverState.GetChannelAnalyserState(chDef.Id).LastTourPosition = e.Value;
            }
            finally
            {
                Host.UnlockServerState();
            }
        }

        internal void OnTourStopped(object sender, EventArgs e)
        {
            ServerStateSaveable serverState = Host.TryLockServerState(ServerStateAccess.Write);
            try
            {
                ChannelAnalyserState analyserState = serverState.GetChannelAnalyserState(chDef.Id);
                // Clearing both fields means a stopped tour leaves no active id and position zero
                // in the saved state.
                analyserState.ActiveTourId = Guid.Empty;
                analyserState.LastTourPosition = 0;
            }
            finally
            {
                Host.UnlockServerState();
            }
        }
    }

    private sealed class ArchiveInfoRequestRunner
    {
        public ApplicationTerminator Reporter;
        public ServerHost Host;

        /// <summary>
        /// Services are initialized first; if that throws, the archive info task is not started and
        /// the application is terminated instead.
        /// </summary>
        internal void Run()
        {
            try
            {
                Host.InitializeServices();
                IArchiveInfoRequestCreator requestCreator = new ServerAppArchiveInfoRequestCreator(Host._singleServerConfigReader);
                // If the host is already stopping after initialization, the archive info source is
                // skipped and no error is raised.
                if (Host.ServerState != ServerStates.Stopping)
                {
                    Host.archiveServerInfoSource.Start(Host.ChannelId, Host.GetCommonConfig, requestCreator);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.LogError(ex, "");
                // Termination with code 1 follows logging for any exception, whether from
                // initialization or from starting the source.
                Reporter.Terminate(1, "");
            }
        }
    }

    private sealed class FrameStatisticsLogger
    {
        public ArchiveChannelManager ArchiveManager;
        public FrameStatisticsState State;

        /// <summary>
        /// Reads the current global counters, logs each one against the previous tick stored in
        /// State, and then stores the current values for the next tick. The catch keeps a failing
        /// tick from throwing on the thread pool thread. An exception before the write-back leaves
        /// the stored counters at the previous tick's values.
        /// </summary>
        internal void LogStatistics(object state)
        {
            try
            {
                int receivedFrameCount = ChannelAnalyser.TotalFrames;
                int shrinkedFrameCount = ChannelAnalyser.TotalEvents;
                int queuedFrameCount = ChannelAnalyser.ReadFrameCounter();
                // Without an archive manager, queue length, dropped count, channel count and
                // archive size all fall back to zero.
                ArchiveStatsSnapshot queueInfo = ArchiveManager != null ? ArchiveManager.GetStatsSnapshot() : null;
                int queueLength = queueInfo != null ? queueInfo.GetShrinkedCount() : 0;
                int droppedCount = queueInfo != null ? queueInfo.GetDroppedCount() : 0;
                // Frames leaving the queue plus newly received frames. Worked example: the
                // previous queue was 10, the current queue is 4 and 20 frames arrived since the
                // last tick, giving 10 - 4 + 20 = 26.
                int writtenFrameCount = State.PreviousQueueLength - queueLength + (receivedFrameCount - State.PreviousReceivedFrameCount);
                int activeChannelCount = ArchiveManager != null ? ArchiveManager.DriveCollection.GetChannelIds().Count : 0;
                // Dividing by 1048576 (1024 * 1024) converts bytes to mebibytes, so 3145728 bytes
                // gives 3.0.
                double archiveSizeMb = ArchiveManager != null ? ArchiveManager.GetTotalBytes() / 1048576.0 : 0d;
                int shrinkedFrameDelta = shrinkedFrameCount - State.PreviousShrinkedFrameCount;
                State.ArchiveSizeStatistics.AddSample(archiveSizeMb);
                // The same per-tick delta feeds both the 5-second and the 30-second flow averages.
                // A null rate is logged as 0.
                State.avgShrinkedFramesSpeedIn5Sec.AddValueToFlow(shrinkedFrameDelta);
                State.avgShrinkedFramesSpeedIn30Sec.AddValueToFlow(shrinkedFrameDelta);
                double shrinkedSpeedIn5Sec = State.avgShrinkedFramesSpeedIn5Sec.FlowPerSecond ?? 0d;
                double shrinkedSpeedIn30Sec = State.avgShrinkedFramesSpeedIn30Sec.FlowPerSecond ?? 0d;
                // The argument order is positional for the format. Queued, received, shrinked and
                // active-channel values are deltas since the last tick; queue length, dropped and
                // written counts, the processing counters, the rates and the archive size are
                // current values.
                State.Logger.LogInfo(string.Format("", new object[]
                {
                    DateTime.Now.ToString(""),
                    queuedFrameCount - State.PreviousQueuedFrameCount,
                    receivedFrameCount - State.PreviousReceivedFrameCount,
                    shrinkedFrameDelta,
                    queueLength,
                    droppedCount,
                    writtenFrameCount,
                    activeChannelCount - State.PreviousActiveChannelCount,
                    ProcessingCounters.Counter1,
                    ProcessingCounters.Counter2,
                    ProcessingCounters.Counter3,
                    ProcessingCounters.Counter4,
                    shrinkedSpeedIn5Sec,
                    shrinkedSpeedIn30Sec,
                    archiveSizeMb,
                    State.ArchiveSizeStatistics.GetSummary()
                }));
                // The write-back must follow the log call, because the deltas above read these
                // fields as the previous tick's values.
                State.PreviousReceivedFrameCount = receivedFrameCount;
                State.PreviousShrinkedFrameCount = shrinkedFrameCount;
                State.PreviousQueuedFrameCount = queuedFrameCount;
                State.PreviousQueueLength = queueLength;
                State.PreviousActiveChannelCount = activeChannelCount;
                if (State.Host.hasSecondaryLicenseFile)
                {
                    _ = State.Host.SubSystemStatus;
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.LogError(ex, "");
            }
        }
    }

    private sealed class FrameStatisticsState
    {
        /// <summary>
        /// Previous-tick snapshots. While they hold their default of zero, a tick's deltas equal
        /// the full counts.
        /// </summary>
        public int PreviousQueueLength;
        public int PreviousReceivedFrameCount;
        public int PreviousShrinkedFrameCount;
        public FrameCounterSet ArchiveSizeStatistics;
        public FlowPerSecondStatistics avgShrinkedFramesSpeedIn5Sec;
        public FlowPerSecondStatistics avgShrinkedFramesSpeedIn30Sec;
        public IMcLogger Logger;
        public int PreviousQueuedFrameCount;
        public int PreviousActiveChannelCount;
        public ServerHost Host;

        /// <summary>
        /// Each tick builds a fresh logger that shares this state and the host's current archive
        /// manager, then returns at once while the logging runs on a thread pool thread.
        /// </summary>
        internal void OnTimerTick(object sender, EventArgs e)
        {
            FrameStatisticsLogger statisticsLogger = new FrameStatisticsLogger
            {
                State = this,
                ArchiveManager = Host.archiveManager
            };
            ThreadPool.QueueUserWorkItem(statisticsLogger.LogStatistics);
        }
    }
}
