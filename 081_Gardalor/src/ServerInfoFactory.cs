/*
 * Builds one shared ServerInfoEx and refreshes it in place on every Get call, returning the same
 * static instance each time. The first call fills fields that then never change (protocol version,
 * server version, edition, ports, init time, server problem). Each call overwrites state,
 * replication, reserving, SMART and performance data, and reads archive statistics when an archive
 * reader exists. The costly archive queries run only when the timeout helper allows it, at most
 * about once per two minutes.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Config.Server;
using Gardalor.ConfigProviding;
using Gardalor.DirectoryInfrastructure;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Gardalor.ServerTimeGetter;
using Gardalor.Tools;
using System;
using System.Linq;

public static partial class ServerInfoFactory
{
    /// <summary>
    /// Created lazily on the first Get and kept for the process lifetime; callers receive this same
    /// object, so they see later updates.
    /// </summary>
    static ServerInfoEx _serverInfo;

    /// <summary>
    /// 2 minutes, which is 120000 ms, used as the interval for the expensive archive size and
    /// last-record queries.
    /// </summary>
    private static readonly int _serverSettingsUpdateIntervalMs = (int)TimeSpan.FromMinutes(2).TotalMilliseconds;

    /// <summary>
    /// Countdown state passed by ref to TimeoutHelper; it starts at zero and is shared by all
    /// callers.
    /// </summary>
    static int _updateServerSettingsTimeoutMs;

    /// <summary>
    /// Метод запрашивает значения для полей экземпляра ServerInfo (только Simple). При первом запросе поля инициализиреуются целиком, при последующих обновляются только некоторые поля.
    /// </summary>
    static public ServerInfoEx Get(ISingleServerConfigReader serverConfigReader, IAvailabilityStatus serverStatusService, IServerReserving serverReserving,
        PlatformServicesProvider platformServicesProvider)
    {
        if (_serverInfo == null)
        {
            _serverInfo = new ServerInfoEx
            {
                ConfigurationProtocolVersion = Gardalor.ANV3ConfigurationUtils.ConfigurationProtocolVersion,
                ServerVersion = new VersionInfo().ProductVersion(),
                BrirarelEdition = ServerContext.ServerSettings.MacroscopEdition,
                ServerPort = serverConfigReader.GetServerPort(),
                SslServerPort = serverConfigReader.TryGetSingleServerConfig()?.Config.Servers.First().SslPort ?? 0,
                ServerInitTime = ServerContext.GetServerInitTime(),
                ServerProblem = ServerContext.GetServerProblem()
            };
        }

        _serverInfo.IsReplicationServer = ServerContext.IsReplicationServer();
        _serverInfo.IsReservedModeActivated = serverReserving.IsReservedModeActived;
        // Inverted on purpose: the flag reports that config synchronisation is unavailable.
        _serverInfo.UnavailableConfigSynchronization = !serverStatusService.IsAvailable;
        _serverInfo.SubSystemStates = ServerContext.GetSubsystemStates();
        _serverInfo.IncorrectConfigProblem = ServerContext.IncorrectConfigProblem();
        _serverInfo.HardDrivesSMART = ServerContext.GetAllSMARTData();

        ArchiveReader archiveStatistics = ServerContext.GetArchiveReader();

        var serverConfig = serverConfigReader.TryGetSingleServerConfig()?.Config;
        PerformanceServerInfo performanceServerInfo = PerformanceInfoConverter.GetPerformServerInfo(PluginFactory.CreateDaemonConnectionInfo().GetPerformanceCounterProvider().GetMemoryInfoProvider());
        _serverInfo.PerformServerInfo = performanceServerInfo;
        _serverInfo.ServerState = ServerContext.GetState();
        // With no config, the timestamp keeps whatever value an earlier call stored.
        if (serverConfig != null)
            _serverInfo.ConfigTimeStamp = serverConfig.TimeStamp;

        // Without an archive reader, every archive field keeps its last value, or its default if
        // it was never set.
        if (archiveStatistics != null)
        {
            _serverInfo.ArchiveWriteBytesPerSecond = archiveStatistics.GetArchiveWriteBytesPerSecond();
            _serverInfo.IsErrorInDbSaving = archiveStatistics.HasErrorInDbSaving();
            _serverInfo.IsErrorInFramesSaving = archiveStatistics.HasErrorInFramesSaving();
            _serverInfo.IsErrorInAllDrivesCorrupted = archiveStatistics.HasAllDrivesCorrupted();

            // Не при каждом запросе обновляем, иначе создаст ощутимую нагрузку на сервер, особенно в конфигах с множеством дисков под архив
            if (TimeoutHelper.ShouldISendDummySound(ref _updateServerSettingsTimeoutMs, _serverSettingsUpdateIntervalMs))
            {
                // A missing last record time is reported as DateTime.MinValue rather than null.
                _serverInfo.ServerLatestRecordTime = archiveStatistics.GetLastRecordTime() ?? DateTime.MinValue;
                _serverInfo.TotalArchiveSizeInMb = archiveStatistics.GetTotalArchiveSizeMb();
            }
        }

        return _serverInfo;
    }
}
