/*
 * Answers the "serverinfo" raw request with a JSON snapshot of server health for monitoring.
 * ProcessRequest refuses with 403 when monitoring is disabled. Otherwise it builds a ServerInfoEx
 * through ServerInfoFactory, maps it into a ServerMonitoringInfo and serializes it. The mapping
 * condenses status flags into a ServerProblemsInfo and attaches the connected clients and
 * statistics for the enabled cameras bound to this server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Monitoring;
using Gardalor.Network;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage.RequestProcessors;

/// <summary>
/// Registration requires neither a license nor authentication, so the monitoring-disabled check in
/// ProcessRequest is the only gate.
/// </summary>
[RawRequestProcessorRegInfo(RequestName = "serverinfo", RequestProcessorType = typeof(ServerInfoRequestProcessor), NeedLicense = false, NeedAuth = false)]
internal class ServerInfoRequestProcessor : RawRequestProcessor
{
	private readonly ISingleServerConfigReader _serverConfigReader;
	private readonly IAvailabilityStatus _serverStatusService;
	private readonly IConfigServiceHost _serverProvidingService;
	private readonly IServerReserving _serverReserving;
	private readonly PlatformServicesProvider _platformServicesProvider;
	private readonly IRtChannelsProvider _rtChannelsProvider;

	public ServerInfoRequestProcessor(IConfigServiceHost serverProvidingService,
		ISingleServerConfigReader serverConfigReader,
		IAvailabilityStatus serverStatusService,
		IServerReserving serverReserving,
		PlatformServicesProvider platformServicesProvider,
		IRtChannelsProvider rtChannelsProvider)
	{
		if (serverProvidingService == null)
			throw new ArgumentNullException(nameof(serverProvidingService));
		if (serverConfigReader == null)
			throw new ArgumentNullException(nameof(serverConfigReader));
		if (serverStatusService == null)
			throw new ArgumentNullException(nameof(serverStatusService));
		if (serverReserving == null)
			throw new ArgumentNullException(nameof(serverReserving));
		if (platformServicesProvider == null)
			throw new ArgumentNullException(nameof(platformServicesProvider));

		_serverProvidingService = serverProvidingService;
		_serverConfigReader = serverConfigReader;
		_serverStatusService = serverStatusService;
		_serverReserving = serverReserving;
		_platformServicesProvider = platformServicesProvider;
		_rtChannelsProvider = rtChannelsProvider;
	}

	public override void ProcessRequest()
	{
		if (_serverProvidingService.DisabledFeaturesInfo.IsMonitoringDisabled()) {
			SendResponse(System.Net.HttpStatusCode.Forbidden, "Monitoring is disabled");
			return;
		}
		var serverInfo = ServerInfoFactory.Get(_serverConfigReader, _serverStatusService, _serverReserving, _platformServicesProvider);
		string serializedInfo = ResponseSerializer.Serialize(GetMonitoringServerInfo(serverInfo));
		SendResponse(System.Net.HttpStatusCode.OK, serializedInfo, "application/json");
	}

	private ServerMonitoringInfo GetMonitoringServerInfo(ServerInfoEx serverInfo)
	{
		// This may be null when SMART data is missing or incomplete. The lifted negation below
		// keeps null as null, so the SMART health flag can be unknown rather than false.
		var isSmartAllDrivesCorrect = GetDisksSmartIsAllCorrect(serverInfo);
		// The archive drive counts as low on space whenever ArchiveSettings reports any shrinked
		// frames.
		var problems = new ServerProblemsInfo()
		{
			NoConfigSynchronization = serverInfo.UnavailableConfigSynchronization,
			ArchiveErrors = new ArchiveErrors(
				serverInfo.IsErrorInDbSaving,
				serverInfo.IsErrorInFramesSaving,
				serverInfo.IsErrorInAllDrivesCorrupted,
				isLowSpaceOnArchiveDrive: ArchiveSettings.ShrinkedFramesCount > 0,
				isSmartHealthInvalid: !isSmartAllDrivesCorrect
			)
		};

		if (serverInfo.SubSystemStates.AnalyseSystemOverload || serverInfo.SubSystemStates.ArchiveOverload || serverInfo.SubSystemStates.ClientServerOverload)
			problems.SubSystemsOverload = true;

		// Any of these ten problem values is reported as a license problem; every other value
		// leaves the flag false.
		if (serverInfo.ServerProblem == ServerProblems.NetworkException ||
		    serverInfo.ServerProblem == ServerProblems.NoLicense ||
		    serverInfo.ServerProblem == ServerProblems.RemoveCorporateLicense ||
		    serverInfo.ServerProblem == ServerProblems.VersionMismatch ||
		    serverInfo.ServerProblem == ServerProblems.ReserveLicenseError ||
		    serverInfo.ServerProblem == ServerProblems.ReserveRuleError ||
		    serverInfo.ServerProblem == ServerProblems.ReserveTimeError ||
		    serverInfo.ServerProblem == ServerProblems.LicenseExpired ||
		    serverInfo.ServerProblem == ServerProblems.UnsupportedPlatform ||
		    serverInfo.ServerProblem == ServerProblems.MinDriveSizeSmall)
		{
			problems.LicenseProblem = true;
		}
		
		problems.ReservedModeActivated = serverInfo.IsReservedModeActivated;

		// DateTime.MinValue gives a depth of 0 days instead of a span reaching back to year one.
		// Otherwise depth is the days elapsed since that time measured against UtcNow, so 36 hours
		// gives 1.5.
		var daysOfArchiveDepth = serverInfo.ServerLatestRecordTime == DateTime.MinValue ? 
			0.0 : (DateTime.UtcNow - serverInfo.ServerLatestRecordTime).TotalDays;
		// Write speed divides bytes per second by 1024 twice, so 5,242,880 B/s becomes 5.0 MB/s.
		// Uptime is the hours elapsed since ServerInitTime.
		var monitoringInfo = new ServerMonitoringInfo()
		{
			ServerVersion = serverInfo.ServerVersion,
			ServerEdition = serverInfo.BrirarelEdition.ToString(),
			ServerState = serverInfo.ServerState.ToString(),
			ArchiveSizeMb = serverInfo.TotalArchiveSizeInMb,
			ArchiveWriteSpeedMBps = serverInfo.ArchiveWriteBytesPerSecond / 1024.0 / 1024.0,
			ArchiveDepthDays = daysOfArchiveDepth,
			UptimeHours = (DateTime.UtcNow - serverInfo.ServerInitTime).TotalHours,
			Clients = GetClients(),
			Cameras = GetCameras(),
			Cpu = serverInfo.PerformServerInfo.BrirarelCpu,
			RamMb = serverInfo.PerformServerInfo.BrirarelRam,
			IsReplicationServer = serverInfo.IsReplicationServer,
			Threads = serverInfo.PerformServerInfo.ThreadsCount,
			Problems = problems,
		};
		return monitoringInfo;
	}

	/// <summary>
	/// Returns a three-valued result. It is null when there is no SMART list, false as soon as any
	/// drive reports false, null when some drive is unknown but none failed, and true only when
	/// every drive reports true. For [true, null, true] the loop clears allDrivesCorrect and ends
	/// with null, and an empty list gives true.
	/// </summary>
	private static bool? GetDisksSmartIsAllCorrect(ServerInfoEx serverInfo)
	{
		if (serverInfo.HardDrivesSMART == null)
			return null;

		bool allDrivesCorrect = true;
		foreach (DriveHardwareSmartInfo hardDriveSmartInfo in serverInfo.HardDrivesSMART)
		{
			bool? isDriveCorrect = hardDriveSmartInfo.IsDriveCorrect;
			if (isDriveCorrect == null)
			{
				allDrivesCorrect = false;
				continue;
			}

			if (isDriveCorrect == false)
				return false;
		}

		return allDrivesCorrect ? true : (bool?)null;
	}

	private List<ConnectedClientInfo> GetClients()
	{
		try
		{
			// Every remote connection is reported as a desktop client. A failure while collecting
			// is logged and an empty list is returned, so the monitoring response is still
			// produced.
			var allClients = new ClientsInfoCollector(_serverProvidingService).GetRemoteConnections()
				.Select(connectionInfo =>
				{
					return new ConnectedClientInfo(connectionInfo.IpAddress, connectionInfo.DisplayName, connectionInfo.ClientId, ClientType.Desktop);
				})
				.ToList();
			return allClients;
		}
		catch (Exception e)
		{
			ErrorReporter.LogError(e, $"GetActualLocalServerClients");
		}

		return new List<ConnectedClientInfo>();
	}

	private List<CameraStatistic> GetCameras()
	{
		var camerasStatuses = new List<CameraStatistic>();
		// Without a single-server config the camera list is empty.
		var configReader = _serverConfigReader.TryGetSingleServerConfig();
		if (configReader == null) {
			return camerasStatuses;
		}

		var config = configReader.Config;
		// The first server in the config is taken as the local one, and only enabled channels
		// bound to it are reported.
		var localServerId = config.Servers.First().Id;
		var channelsConfig = config.ChannelsConfig;
		var statistic = ServerContext.GetArchiveReader();
		foreach (var channel in channelsConfig.SecChannels)
		{
			if (channel.IsDisabled || config.ChannelsBindings[channel.Id].ServerId != localServerId)
				continue;

			var camera = CameraStatisticsBuilder.GetCameraStatistic(channel, statistic, _rtChannelsProvider);
			camerasStatuses.Add(camera);
		}
		return camerasStatuses;
	}
}
