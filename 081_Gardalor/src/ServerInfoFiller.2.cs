/*
 * Gathers a snapshot of server state into a ServerInfoEx: identity, settings, status, licensing,
 * hardware, configuration and archive statistics. Most values come from the static ServerContext
 * and the rest from the five injected readers and providers. Reads that may fail are grouped into
 * try blocks that log the exception and move on. A failing group leaves its fields at whatever the
 * caller's object held, while later groups still fill theirs. Nothing is cached, so each call
 * reads everything again.
 */
using System;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.PlatformDependent.PerfomanceCounters.Exceptions;
using Gardalor.PlatformDependent.SystemDeviceInfo.Exceptions;

public class ServerInfoFiller
{
	private readonly ISingleServerConfigReader _serverConfigReader;
	private readonly IAvailabilityStatus _serverStatusService;
	private readonly IpDevicePackInfo _ipDevicePackInfo;
	private readonly DaemonConnectionInfo _platformServicesProvider;
	private readonly IServerReserving _serverReserving;

	/// <summary>
	/// Every dependency is required, and a null argument throws ArgumentNullException naming it.
	/// </summary>
	public ServerInfoFiller(ISingleServerConfigReader serverConfigReader, IAvailabilityStatus serverStatusService, IpDevicePackInfo ipDevicePackInfo,
		DaemonConnectionInfo platformServicesProvider, IServerReserving serverReserving)
	{
		if (serverConfigReader == null)
			throw new ArgumentNullException("serverConfigReader");
		if (serverStatusService == null)
			throw new ArgumentNullException("serverStatusService");
		if (ipDevicePackInfo == null)
			throw new ArgumentNullException("ipDevicePackInfo");
		if (platformServicesProvider == null)
			throw new ArgumentNullException("platformServicesProvider");
		if (serverReserving == null)
			throw new ArgumentNullException("serverReserving");

		_serverConfigReader = serverConfigReader;
		_serverStatusService = serverStatusService;
		_ipDevicePackInfo = ipDevicePackInfo;
		_platformServicesProvider = platformServicesProvider;
		_serverReserving = serverReserving;
	}


	/// <summary>
	/// serverInfo must not be null, since its first property is set without a check. Fields are
	/// overwritten in place, and any field a failing step skips keeps its prior value.
	/// </summary>
	public void FillServerInfo(ServerInfoEx serverInfo)
	{
		serverInfo.ServerId = ServerContext.GetServerId();

		// Port, replication flags, edition and the auto-update flag are set only when server
		// settings are loaded.
		if (ServerContext.ServerSettings != null)
		{
			serverInfo.ServerPort = _serverConfigReader.GetServerPort();
			serverInfo.IsReplicationServer = ServerContext.IsReplicationServer();
			serverInfo.IsEnableManualReplication = ServerContext.IsEnableManualReplication();
			serverInfo.BrirarelEdition = ServerContext.ServerSettings.MacroscopEdition;
			serverInfo.IsClientAutoUpdateEnabled = ServerContext.ServerSettings.IsClientAutoUpdateEnabled;
		}
		// Reported as the inverse of the status service's availability.
		serverInfo.UnavailableConfigSynchronization = !_serverStatusService.IsAvailable;
		serverInfo.ServerInitTime = ServerContext.GetServerInitTime();
		serverInfo.ServerState = ServerContext.GetState();
		serverInfo.ServerArchiveProblemsDescription = ServerContext.GetServerArchiveProblemsDescription();
		serverInfo.ServerStateDescription = ServerContext.GetServerStateDescription();
		serverInfo.IncorrectConfigProblem = ServerContext.IncorrectConfigProblem();
		serverInfo.ServerProblem = ServerContext.GetServerProblem();
		serverInfo.SubSystemStates = ServerContext.GetSubsystemStates();
		serverInfo.LicenseParameters = ServerContext.LicenseParameters;
		serverInfo.HardDrivesSMART = ServerContext.GetAllSMARTData();
		serverInfo.ServerVersion = new VersionInfo().ProductVersion();
		serverInfo.Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
		serverInfo.Is64BitProcess = Environment.Is64BitProcess;

		// Only MemoryStatusReadException is caught here. If GetMemoryStatus throws it, neither
		// TotalRamBytes nor PerformServerInfo is set, and any other exception leaves the method.
		try
		{
			var performanceCounterProvider = _platformServicesProvider.GetPerformanceCounterProvider
				().GetMemoryInfoProvider();
			var memoryStatus = performanceCounterProvider.GetMemoryStatus();
			serverInfo.TotalRamBytes = memoryStatus.TotalPhiysicalMemory;
			serverInfo.PerformServerInfo = PerformanceInfoConverter.GetPerformServerInfo(performanceCounterProvider);

		}
		catch (MemoryStatusReadException e)
		{
			LoggerFactory.LogException(e, string.Empty);
		}

		serverInfo.CoreNumber = Environment.ProcessorCount;
		// Null when the device pack has no version.
		serverInfo.IpDevicePackVersion = _ipDevicePackInfo.Version?.ToString();

		// The CPU provider is fetched outside the try, so only the clock-rate read is guarded, and
		// only against CpuInfoException.
		var phisicalDeviceCPUInfoProvider = _platformServicesProvider.GetPhysicalDeviceInfoProvider().GetCpuInfoProvider();

		try
		{
			serverInfo.ClockRate = (uint)phisicalDeviceCPUInfoProvider.GetCpuClockRate();
		}
		catch (CpuInfoException e)
		{
			LoggerFactory.LogException(e, string.Empty);
		}

		serverInfo.ClientUpdateVersion = UpdateInfoProvider.GetClientUpdateVersion().ToString();

		var singleServerConfig = _serverConfigReader.TryGetSingleServerConfig();
		// Without a stored single-server config a new CommonConfig is used, so the config fields
		// report whatever a fresh CommonConfig holds.
		var config = singleServerConfig != null ? singleServerConfig.Config : new CommonConfig();

		// Any exception here is logged and ends the block. Fields after the failing call,
		// including ServerName and the archive statistics, then stay unset.
		try
		{
			serverInfo.UsedLicenses = LicenseCheckHelper.GetUsedLicParams(config, ServerContext.GetServerId());
			serverInfo.ConfigId = config.Id;
			serverInfo.ConfigName = config.Name;
			serverInfo.ConfigRevId = config.RevId;
			serverInfo.ConfigTimeStamp = config.TimeStamp;
			serverInfo.IsReservedModeActivated = _serverReserving.IsReservedModeActived;
			serverInfo.IsDatabaseUnavailable = false;

			// ServerName is set only when the config lists this server and returns a non-null
			// entry for it.
			if (config.HasServer(ServerContext.GetServerId()))
				if (config.GetServer(ServerContext.GetServerId()) != null)
					serverInfo.ServerName = config.GetServer(ServerContext.GetServerId()).Name;

			// Without an archive reader, all archive statistics keep their prior values. A missing
			// last record time becomes DateTime.MinValue.
			var serverRecordStatistics = ServerContext.GetArchiveReader();
			if (serverRecordStatistics != null)
			{
				serverInfo.ServerLatestRecordTime = serverRecordStatistics.GetLastRecordTime() ?? DateTime.MinValue;
				serverInfo.TotalArchiveSizeInMb = serverRecordStatistics.GetTotalArchiveSizeMb();
				serverInfo.ArchiveWriteBytesPerSecond = serverRecordStatistics.GetArchiveWriteBytesPerSecond();
				serverInfo.ArchiveWriteVideoFramesPerSecond = serverRecordStatistics.GetArchiveWriteVideoFramesPerSecond();
				serverInfo.ArchiveWriteSoundFramesPerSecond = serverRecordStatistics.GetArchiveWriteSoundFramesPerSecond();
				serverInfo.IsErrorInFramesSaving = serverRecordStatistics.HasErrorInFramesSaving();
				serverInfo.IsErrorInDbSaving = serverRecordStatistics.HasErrorInDbSaving();
				serverInfo.IsErrorInAllDrivesCorrupted = serverRecordStatistics.HasAllDrivesCorrupted();
				serverInfo.ArchiveWritingDriveTypes = serverRecordStatistics.GetArchiveWritingDriveTypes();
			}
		}
		catch (Exception ex)
		{
			LoggerFactory.LogException(ex, "fdoidfodfkd");
		}

		try
		{
			// Cached drives are serialized only when both the settings and their drive list exist.
			// Serialization errors are logged and ignored.
			var archiveDriveList = ServerContext.ServerSettings?.archiveDrivesList;
			if (archiveDriveList != null)
			{
				serverInfo.CachedLogicDrives = LogicDrivesBuilder.Serialize(archiveDriveList);
			}
		}
		catch (Exception ex)
		{
			LoggerFactory.LogException(ex, "fdifdidfiodfi");
		}
	}
}
