/*
 * Answers the "serverinfo" raw request with a serialized monitoring summary of this server, or
 * with an empty response when that feature is disabled. WriteServerInfo builds a minimal
 * ServerInfo, and CreateMonitoringInfo turns it into problem flags and figures, adding connected
 * clients and per-camera statistics from the realtime channels and the archive. Camera status
 * comes from a three-state health check that combines long-lived subscribers, low bitrate and
 * channel age, where null means "Wait". Failures while listing clients are logged and replaced by
 * an empty list, so the rest of the response is still produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.Monitoring;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;

[RawRequestProcessorRegInfo(RequestName = "serverinfo",
RequestProcessorType = typeof(ServerInfoRequestProcessor))]
internal class ServerInfoRequestProcessor : RawRequestProcessorBase
{
    #region Константы
    /// <summary>
    /// A subscriber counts as long-lived after 60 seconds; only streams with such a subscriber are
    /// checked for low bitrate.
    /// </summary>
    private static readonly double LongLivedSubscriberSeconds =
        TimeSpan.FromSeconds(60).TotalSeconds;

    /// <summary>
    /// A channel younger than 60 seconds is still warming up, so low bitrate on it gives "Wait"
    /// rather than an error.
    /// </summary>
    private static readonly double ChannelWarmUpSeconds =
        TimeSpan.FromSeconds(60).TotalSeconds;
    #endregion

    #region Поля
    private readonly ISingleServerConfigReader _serverConfigReader;
    private readonly ServerStatusService _serverStatusService;
    private readonly IConfigServiceHost _serverProvidingService;
    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;
    private readonly IServerReserving _serverReserving;
    private readonly IPlatformServicesProvider
    _platformServicesProvider;
    #endregion

    #region Конструктор

    /// <summary>
    /// Every dependency is required; a null argument fails construction with ArgumentNullException.
    /// </summary>
    public ServerInfoRequestProcessor(IConfigServiceHost serverProvidingService,
                        ISingleServerConfigReader serverConfigReader,
                        ServerStatusService serverStatusService,
                        DisabledFeaturesInfo disabledFeaturesInfo,
                        Gardalor.Config.IServerReserving serverReserving,
                        IPlatformServicesProvider platformServicesProvider)
    {
        if (serverProvidingService == null)
        {
            throw new ArgumentNullException(nameof(serverProvidingService));
        }

        if (serverConfigReader == null)
        {
            throw new ArgumentNullException(nameof(serverConfigReader));
        }

        if (serverStatusService == null)
        {
            throw new ArgumentNullException(nameof(serverStatusService));
        }

        if (disabledFeaturesInfo == null)
        {
            throw new ArgumentNullException(nameof(disabledFeaturesInfo));
        }

        if (serverReserving == null)
        {
            throw new ArgumentNullException(nameof(serverReserving));
        }

        if (platformServicesProvider == null)
        {
            throw new ArgumentNullException(nameof(platformServicesProvider));
        }

        _serverProvidingService = serverProvidingService;
        _serverConfigReader = serverConfigReader;
        _serverStatusService = serverStatusService;
        _disabledFeaturesInfo = disabledFeaturesInfo;
        _serverReserving = serverReserving;
        _platformServicesProvider = platformServicesProvider;
    }
    #endregion

    #region Методы
    public override void WriteServerInfo()
    {
        // A disabled feature still gets a reply, but with an empty body instead of monitoring
        // data.
        if (_disabledFeaturesInfo.IsServerInfoDisabled())
        {
            WriteResponse(string.Empty);
            return;
        }

        ServerInfo serverInfo = 
ServerInfoBuilder.GetMinimalServerInfo(
  _serverConfigReader, _serverStatusService, _serverReserving,
  _platformServicesProvider);
        
      string result =
InfoSerializer.Serialize(CreateMonitoringInfo(serverInfo));
        
      WriteResponse(result);
    }

    private ServerMonitoringInfo CreateMonitoringInfo(ServerInfo serverInfo)
    {
        bool? driveHealthTest = GetDrivesHealth(serverInfo);
        // Drive health is three-state and is inverted into an error flag: all drives healthy
        // (true) gives false, a failed drive (false) gives true, and unknown (null) stays null.
        bool? value = driveHealthTest != null ? !(driveHealthTest == true) : (bool?)null;
        var serverProblemsInfo = new ServerProblemsInfo {
            NoConfigSynchronization = serverInfo.UnavailableConfigSynchronization,
            ArchiveErrors = new ArchiveErrors(serverInfo.IsErrorInDbSaving,
                                              serverInfo.IsErrorInFramesSaving,
                                              serverInfo.IsErrorInAllDrivesCorrupted,
                                              SystemEnvironment.LowFreeSpaceDrivesCount > 0,
                                              value)
        };
        // Any one of the three subsystem overloads sets the single overload flag; otherwise it
        // keeps its default.
        if (serverInfo.SubSystemStates.AnalyseSystemOverload ||
            serverInfo.SubSystemStates.ArchiveOverload || serverInfo.SubSystemStates.ClientServerOverload)
        {
            serverProblemsInfo.SubSystemsOverload = true;
        }

        // Each of these server problems counts as a license problem; any other problem leaves the
        // flag at its default.
        if (serverInfo.ServerProblem ==
            Gardalor.ServerProblems.TooLowMemoryAmountForSdkUsage ||
            serverInfo.ServerProblem == Gardalor.ServerProblems.DemoVersionExpired ||
            serverInfo.ServerProblem == Gardalor.ServerProblems.HasNoValidLicense ||
            serverInfo.ServerProblem ==
            Gardalor.ServerProblems.LicenseCheckingProblem ||
            serverInfo.ServerProblem == Gardalor.ServerProblems.ClockIsDifferentInServerAndLicense || serverInfo.ServerProblem == Gardalor.ServerProblems.FixingLicenseRights ||
            serverInfo.ServerProblem == Gardalor.ServerProblems.LicenseRightLocked || serverInfo.ServerProblem == Gardalor.ServerProblems.CantBeFixedLicenseRight || serverInfo.ServerProblem == Gardalor.ServerProblems.UnavailableSyretoServer ||
            serverInfo.ServerProblem == Gardalor.ServerProblems.ServerIsGettingLicenseRight)
        {
            serverProblemsInfo.LicenseProblem = true;
        }

        serverProblemsInfo.ReservedModeActivated = serverInfo.IsReservedModeActivated;

        // A latest record time of DateTime.MinValue gives depth 0; otherwise depth is the
        // fractional days since that record, e.g. a record 36 hours ago gives 1.5.
        var daysFromLatestRecord = serverInfo.ServerLatestRecordTime == DateTime.MinValue
                                    ? 0
                                    : (DateTime.UtcNow - serverInfo.ServerLatestRecordTime).TotalDays;

        // Write speed divides bytes per second by 1048576, so 2097152 B/s reports 2.0 MB/s; uptime
        // is the hours since the server init time, in UTC.
        var result = new ServerMonitoringInfo {
            ServerVersion = serverInfo.ServerVersion,
            ServerEdition = serverInfo.BrirarelEdition.ToString(),
            ServerState = serverInfo.ServerState.ToString(),
            ArchiveSizeMb = serverInfo.TotalArchiveSizeInMb,
            ArchiveWriteSpeedMBps = serverInfo.ArchiveWriteBytesPerSecond / (1.0 * 1024 * 1024),
            ArchiveDepthDays = daysFromLatestRecord,
            UptimeHours = (DateTime.UtcNow - serverInfo.ServerInitTime).TotalHours,
            Clients = GetConnectedClients(),
            Cameras = GetCameraStatistics(),
            Cpu = serverInfo.PerformServerInfo.BrirarelCpu,
            RamMb = serverInfo.PerformServerInfo.BrirarelRam,
            IsReplicationServer = serverInfo.IsReplicationServer,
            Threads = serverInfo.PerformServerInfo.ThreadsCount,
            Problems = serverProblemsInfo,
        };

        return result;
    }

    private static bool? GetDrivesHealth(ServerInfo serverInfo)
    {
        // Without SMART data drive health is unknown.
        if (serverInfo.HardDrivesSMART == null)
        {
            return null;
        }

        var allSmartHealth = true;
        // A drive reporting false ends the scan with false at once; a drive with no verdict only
        // lowers the result to null, so one failed drive outweighs any number of unknown ones. An
        // empty list gives true.
        foreach (DriveHardwareSmartInfo driveHardwareSmartInfo in serverInfo.HardDrivesSMART)
        {
            var correct = driveHardwareSmartInfo.IsDriveCorrect;
            if (correct == null)
            {
                allSmartHealth = false;
            }
            if (correct != null && !correct.Value)
            {
                return false;
            }
        }

        if (!allSmartHealth)
        {
            return null;
        }

        return true;
    }

    private List<ConnectedClientInfo> GetConnectedClients()
    {
        // Any failure while reading remote clients is logged and yields an empty list, so the
        // monitoring response is still written.
        try
        {
            SystemRemoteClientsInfo systemRemoteClientsInfo =
     _serverProvidingService.StorageContext.GetRemoteClientsProvider().
                                  GetRemoteClientsInfo();
            var list = new List<ConnectedClientInfo>();
            foreach (RemoteClientInfo remoteClientInfo in systemRemoteClientsInfo.GetAllRemoteClientsInfo())
            {
                var item = new ConnectedClientInfo(
                    remoteClientInfo.RemoteConnectionInfo.IpAddress,
                    remoteClientInfo.RemoteConnectionInfo.UserName);
                list.Add(item);
            }

            return list;
        }
        catch (Exception exception)
        {
            ErrorLogger.LogError(exception,
                                 "GetActualLocalServerClients");
            return new List<ConnectedClientInfo>();
        }
    }

    private List<CameraStatistic> GetCameraStatistics()
    {
        var result = new List<CameraStatistic>();

        // Without a single-server config no cameras are reported.
        SingleServerConfig singleServerConfig = _serverConfigReader.TryGetSingleServerConfig();
        if (singleServerConfig == null)
        {
            return result;
        }

        CommonConfig config = singleServerConfig.Config;
        // The first server in the config is taken as this server; channels bound to any other
        // server are skipped, as are disabled ones.
        Guid serverId = config.Servers.First().Id;
        ChannelsConfig channelsConfig = config.ChannelsConfig;

        // archiveReader may be null, in which case GetCameraStatistic leaves archive depth at 0.
        ArchiveReader archiveReader = ChannelAccessChecker.GetArchiveReader();

        foreach (SecChannel secChannel in channelsConfig.SecChannels)
        {
            if (secChannel.IsDisabled || config.ChannelsBindings[secChannel.Id].ServerId != serverId)
            {
                continue;
            }

            CameraStatistic camStat = GetCameraStatistic(secChannel, archiveReader);
            result.Add(camStat);
        }

        return result;
    }

    private CameraStatistic GetCameraStatistic(SecChannel secChannel,
                                   ArchiveReader archiveReader)
    {
        // Rates stay 0 for streams without statistics or without a five-second average, and a
        // camera with no realtime channel keeps status "Ok".
        double mainByteRate = 0.0;
        double altByteRate = 0.0;
        double soundBitRate = 0.0;

        double archiveDepthDays = 0.0;

        var guid = secChannel.Id;
        RealTimeCameraChannel realTimeCameraChannel =
  ChannelAccessChecker.GetServerRealTimeCameraChannel(guid);
        var status = "Ok";
        if (realTimeCameraChannel != null)
        {
            ChannelStatistics streamsStatistics = realTimeCameraChannel.GetStreamsStatistics();
            StreamStatistics streamStatistics;
            if (streamsStatistics.TryGetStreamStatistics(
                ChannelStreamTypes.MainBytes, out streamStatistics))
            {
                streamStatistics.TryGetAvgFrameBitrate5Sec(ref mainByteRate);
            }

            StreamStatistics streamStatistics2;
            if (streamsStatistics.TryGetStreamStatistics(
                ChannelStreamTypes.AlternativeBytes, out streamStatistics2))
            {
                streamStatistics2.TryGetAvgFrameBitrate5Sec(ref altByteRate);
            }

            StreamStatistics streamStatistics3;
            if (streamsStatistics.TryGetStreamStatistics(
                ChannelStreamTypes.SoundBit, out streamStatistics3))
            {
                streamStatistics3.TryGetAvgFrameBitrate5Sec(ref soundBitRate);
            }

            // Only streams watched by a subscriber for at least 60 seconds are checked for low
            // bitrate, so an unwatched stream at rate 0 is not reported as an error.
            bool flag = realTimeCameraChannel.AnyLongLivedSubscriber(
                                                  ChannelStreamTypes.MainBytes,
                                                  LongLivedSubscriberSeconds);
            bool flag2 = realTimeCameraChannel.AnyLongLivedSubscriber(
                                                   ChannelStreamTypes.AlternativeBytes,
                                                   LongLivedSubscriberSeconds);
            bool flag3 = realTimeCameraChannel.AnyLongLivedSubscriber(
                                                   ChannelStreamTypes.SoundBit,
                                                   LongLivedSubscriberSeconds);
            bool flag4 = flag && IsLowBitrate(mainByteRate);
            bool flag5 = flag2 && IsLowBitrate(altByteRate);
            bool flag6 = flag3 && IsLowBitrate(soundBitRate);
            bool flag7 = flag4 || flag5 || flag6;
            // Math.Abs makes the age check independent of the order of subtraction; a channel
            // created 120 seconds ago counts as warmed up, one created 30 seconds ago does not.
            bool arg = Math.Abs((realTimeCameraChannel.CreateTime - DateTime.UtcNow).TotalSeconds)
               >= ChannelWarmUpSeconds;
            // The error status names the first low stream in the order main, alternative, sound.
            // For example, if main has a long-lived subscriber and rate 50 and the channel is 120
            // seconds old, health is false and status becomes "ErrorMain"; the same channel at 30
            // seconds old gives "Wait".
            bool? flag8 = GetStreamsHealth(flag || flag2 || flag3, flag7, arg);
            if (flag8 == null)
            {
                status = "Wait";
            }
            else if (flag8.Value)
            {
                status = "Ok";
            }
            else if (flag4)
            {
                status = "ErrorMain";
            }
            else if (flag5)
            {
                status = "ErrorAlt";
            }
            else if (flag6)
            {
                status = "ErrorSound";
            }
        }

        if (archiveReader != null)
        {
            // Depth runs from the maximum time of this channel's video in the lowest archive chunk
            // up to now.
            archiveDepthDays = (DateTime.UtcNow - archiveReader.GetLowestChunkInfo().GetChunkMaxTime(guid,
                                                    MediaTypes.Video)).TotalDays;
        }

        // The rates are treated as bytes per second and converted to megabits per second: 262144 ×
        // 8 / 1024 / 1024 = 2.0.
        double megabitsInSecondMain = mainByteRate * 8 / 1024 / 1024;
        double megabitsInSecondAlt = altByteRate * 8 / 1024 / 1024;

        return new CameraStatistic(guid, secChannel.Name, secChannel.UseAlternativeStream,
                                megabitsInSecondMain, megabitsInSecondAlt,
                                archiveDepthDays, status);
    }

    /// <summary>
    /// With no long-lived subscriber there is nothing to judge, so the result is null. With
    /// subscribers and no low stream the result is healthy; a low stream counts as an error only
    /// after warm-up and gives null before it.
    /// </summary>
    private static bool? GetStreamsHealth(bool hasSubscribers, bool hasLowBitrate, bool isWarmedUp)
    {
        if (!hasSubscribers)
        {
            return null;
        }

        if (!hasLowBitrate)
        {
            return true;
        }

        if (isWarmedUp)
        {
            return false;
        }

        return null;
    }

    private static bool IsLowBitrate(double bitrate)
    {
        // The threshold is compared with the raw five-second average rate, before any unit
        // conversion; a rate of exactly 100 is not low.
        return bitrate < 100;
    }
    #endregion
}
