/*
 * Collects a snapshot of this server's identity, state, licensing, hardware, configuration and
 * archive statistics into a ServerInfoEx that the caller supplies. Fill reads from the injected
 * readers and providers, from static ServerContext, Environment and helper classes, and writes
 * each value straight onto the object. Several sections sit in their own try blocks, so some read
 * failures are logged and filling continues. The object is changed in place and nothing is
 * returned.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.PlatformDependent;
using Gardalor.PlatformDependent.PerfomanceCounters.Exceptions;
using Gardalor.PlatformDependent.SystemDeviceInfo.Exceptions;
using JetBrains.Annotations;

public class ServerInfoFiller
{
	private readonly ISingleServerConfigReader _serverConfigReader;

	private readonly _uttdX2oUQagy7D2f8DtElHodnnI _serverStatusService;

	private readonly IpDevicePackInfo _ipDevicePackInfo;

	private readonly PlatformServicesProvider _platformServicesProvider;

	private readonly IServerReserving _serverReserving;

	private readonly _YeyXfr1ZeCuCb8m8HNr4rewx3UI _videoServerProvider;

	private readonly ILicenseParametersReader _licenseParametersReader;

	/// <summary>
	/// Five dependencies are rejected when null; videoServerProvider and licenseParametersReader
	/// are stored without a check.
	/// </summary>
	public ServerInfoFiller([NotNull] ISingleServerConfigReader serverConfigReader, [NotNull] _uttdX2oUQagy7D2f8DtElHodnnI serverStatusService, [NotNull] IpDevicePackInfo ipDevicePackInfo, [NotNull] PlatformServicesProvider platformServicesProvider, [NotNull] IServerReserving serverReserving, [NotNull] _YeyXfr1ZeCuCb8m8HNr4rewx3UI videoServerProvider, [CanBeNull] ILicenseParametersReader licenseParametersReader)
	{
		if (serverConfigReader == null)
		{
			throw new ArgumentNullException("serverConfigReader");
		}
		if (serverStatusService == null)
		{
			throw new ArgumentNullException("serverStatusService");
		}
		if (ipDevicePackInfo == null)
		{
			throw new ArgumentNullException("ipDevicePackInfo");
		}
		if (platformServicesProvider == null)
		{
			throw new ArgumentNullException("platformServicesProvider");
		}
		if (serverReserving == null)
		{
			throw new ArgumentNullException("serverReserving");
		}
		_serverConfigReader = serverConfigReader;
		_serverStatusService = serverStatusService;
		_ipDevicePackInfo = ipDevicePackInfo;
		_platformServicesProvider = platformServicesProvider;
		_serverReserving = serverReserving;
		_videoServerProvider = videoServerProvider;
		_licenseParametersReader = licenseParametersReader;
	}

	/// <summary>
	/// Fields are overwritten in order. A field in a skipped branch, or after a caught failure,
	/// keeps whatever value the object already had. An exception outside the try blocks reaches the
	/// caller with the object partly filled.
	/// </summary>
	public void Fill(ServerInfoEx serverInfo)
	{
		serverInfo.ServerId = ServerContext._KE5vkhevjAWTPy3F1g8XQOMddIR();
		// Port, replication and edition fields are set only when server settings exist; otherwise
		// they stay as supplied.
		if (ServerContext.ServerSettings != null)
		{
			PortSettings portSettings = _serverConfigReader.GetPortSettings();
			serverInfo.ServerPort = portSettings._yWYAN2S68bkD2ud2sLqTZ7iL6Fs();
			serverInfo.SslServerPort = portSettings._nIROXeYvq4yqBeadh3hJB0absgp();
			serverInfo.IsReplicationServer = ServerContext._YPpwqeasoT9dXZcxaKjGnLPvsEq();
			serverInfo.IsEnableManualReplication = ServerContext._KGrsSbu5nZiAqlMpRcMzt6tY0YN();
			serverInfo.BrirarelEdition = ServerContext.ServerSettings.BrirarelEdition;
			serverInfo.IsClientAutoUpdateEnabled = ServerContext.ServerSettings.IsClientAutoUpdateEnabled;
		}
		serverInfo.UnavailableConfigSynchronization = _serverStatusService.IsEnabled;
		serverInfo.ServerInitTime = ServerContext._J15wnEsku1NGaZKAlIUEGRA9TMP();
		serverInfo.ServerState = ServerContext.GetState();
		serverInfo.ServerArchiveProblemsDescription = ServerContext._z2JVzVoLePz1hofjTpPU4pf3ohg();
		serverInfo.ServerStateDescription = ServerContext._Rup7CdsltNb1zgNNUIxqfyGWOqn();
		serverInfo.IncorrectConfigProblem = ServerContext._ryjdnxFf7cH83OopRhFOk8FEYfb();
		serverInfo.ServerProblem = ServerContext._ZlAPqRig2qrMx1E9Zd42V4JzMWe();
		serverInfo.SubSystemStates = ServerContext._SDENirVLymdnx6uaskj9ZmnMWpD();
		serverInfo.LicenseParameters = _videoServerProvider.GetTotalLicParams();
		serverInfo.LicenseInformation = _licenseParametersReader.LicenseInformation;
		serverInfo.LicenseId = _licenseParametersReader.LicenseInformation.LicenseId;
		serverInfo.HardDrivesSMART = ServerContext._T0ZY3WUnwQpKsUGUcwIeF6j0y8D();
		// Protocol version and server version are fixed constants here and are not read from any
		// component.
		serverInfo.ConfigurationProtocolVersion = 12;
		serverInfo.ServerVersion = "3.5.34";
		serverInfo.IsSpecialVersion = VersionInfo._ZdU0Tedu9tcYDCdHevwNyGdekwL();
		// Each value is wrapped in bool?, and here it always carries a value.
		serverInfo.Is64BitOperatingSystem = new bool?(Environment.Is64BitOperatingSystem);
		serverInfo.Is64BitProcess = new bool?(Environment.Is64BitProcess);
		// Only MemoryStatusReadException is caught. If the performance read on the last line
		// throws it, TotalRamBytes is already set but PerformServerInfo is not.
		try
		{
			MemoryStatus memoryStatus = _platformServicesProvider._xuvbey3XzguE30EDgqOltuOrms()._limat6r7cYOe6As3q1OHhkwsZSx();
			MemoryInfo memoryInfo = memoryStatus._DECUPTc3DGLlizz49N4wIz24bSD();
			serverInfo.TotalRamBytes = memoryInfo._piFubEXBe1nBzhRRKP2ALc2vBoI;
			serverInfo.PerformServerInfo = PerformanceCounterReader._L9lThfCPPHhTpSllQRiTMeeyMmg(memoryStatus);
		}
		catch (MemoryStatusReadException memoryException)
		{
			LoggerFactory.LogErrorWithMessage(memoryException, string.Empty);
		}
		serverInfo.CoreNumber = Environment.ProcessorCount;
		// A null Version gives a null string rather than an exception.
		serverInfo.IpDevicePackVersion = _ipDevicePackInfo.Version?.ToString();
		// The CPU info object is fetched outside the try, so only failures while reading the clock
		// rate are caught and logged.
		CpuInfo cpuInfo = _platformServicesProvider._pc7aqhEghkmJ2HrSNLPtCoWFGuu()._Ed1S5ag9QpcxlpVPwTTUnPhCuB();
		try
		{
			serverInfo.ClockRate = (uint)cpuInfo._ieTFtloCsPbkbZFIXdMDPo3Xjkk();
		}
		catch (CpuInfoException cpuException)
		{
			LoggerFactory.LogErrorWithMessage(cpuException, string.Empty);
		}
		serverInfo.ClientUpdateVersion = AutoUpdateChecker._WMxwQCfer09C17RzkLWoC8C02uf().ToString();
		SingleServerConfig singleServerConfig = _serverConfigReader.TryGetSingleServerConfig();
		// Without a single-server config, a newly built CommonConfig is used so the block below
		// still runs against some config.
		CommonConfig commonConfig = (singleServerConfig != null) ? singleServerConfig.Config : new CommonConfig("");
		// Any exception here is logged and skips every assignment after the throwing call,
		// including the archive statistics. The drive list below is filled independently.
		try
		{
			serverInfo.UsedLicenses = LicenseCheckHelper.GetUsedLicParams(commonConfig, ServerContext._KE5vkhevjAWTPy3F1g8XQOMddIR());
			serverInfo.ConfigId = commonConfig.Id;
			serverInfo.ConfigName = commonConfig.Name;
			serverInfo.ConfigRevId = commonConfig.RevId;
			serverInfo.ConfigTimeStamp = commonConfig.TimeStamp;
			serverInfo.IsReservedModeActivated = _serverReserving.IsReservedModeActived;
			// Always reported as available by this method.
			serverInfo.IsDatabaseUnavailable = false;
			// The name is taken only when the config both lists this server's id and returns a
			// non-null entry for it; otherwise ServerName is left unchanged.
			if (commonConfig.HasServer(ServerContext._KE5vkhevjAWTPy3F1g8XQOMddIR()) && commonConfig.GetServer(ServerContext._KE5vkhevjAWTPy3F1g8XQOMddIR()) != null)
			{
				serverInfo.ServerName = commonConfig.GetServer(ServerContext._KE5vkhevjAWTPy3F1g8XQOMddIR()).Name;
			}
			ArchiveReader archiveReader = ServerContext._o6xBhLmi3o4fajdmwT6DiLHwmTz();
			// With no archive reader, all archive statistics keep their prior values.
			if (archiveReader != null)
			{
				DateTime? dateTime = archiveReader._kZV325rNM1p2YIhBoOLgynAKfYk();
				// A null time is reported as DateTime.MinValue.
				serverInfo.ServerLatestRecordTime = (dateTime.HasValue ? dateTime.GetValueOrDefault() : DateTime.MinValue);
				serverInfo.TotalArchiveSizeInMb = archiveReader._n5jHK0paZYmzQy3kqWZxkSGVzvN();
				serverInfo.ArchiveWriteBytesPerSecond = archiveReader._re3GyhEezhTsjRPTAtHmahtKGT4();
				serverInfo.ArchiveWriteVideoFramesPerSecond = archiveReader._L6ERSk0Zg6K0a7iVfKFmaOxaswf();
				serverInfo.ArchiveWriteSoundFramesPerSecond = archiveReader._npYwhpbW9aFGCMNhydxMuIOPJkn();
				serverInfo.IsErrorInFramesSaving = archiveReader._BxSB0H57ky6M3ahYxqN8r5D17Km();
				serverInfo.IsErrorInDbSaving = archiveReader._JJ2Lr9JTwCcAoQBOdk6Rg8WvvDD();
				serverInfo.IsErrorInAllDrivesCorrupted = archiveReader._LyvPqNzOvahWcVwCciaewnlEmx9();
				serverInfo.ArchiveWritingDriveTypes = archiveReader._396eLyjiqPaxxVt15HdbPAqA2Hs();
			}
		}
		catch (Exception ex)
		{
			LoggerFactory.LogErrorWithMessage(ex, "fdoidfodfkd");
		}
		try
		{
			// Settings are read once into a local, so the null check and the drive-list read see
			// the same object.
			ServerSettings serverSettings = ServerContext.ServerSettings;
			if (serverSettings != null)
			{
				System.Collections.Generic.List<ArchiveDriveSettings> archiveDrivesList = serverSettings.archiveDrivesList;
				if (archiveDrivesList != null)
				{
					// This runs only when both the settings and their drive list exist. A failure
					// here is logged without undoing earlier fields.
					serverInfo.CachedLogicDrives = ArchiveDriveHelper._7MZ8G9eNXn7pNUlcAxhfIbrrhap(archiveDrivesList);
				}
			}
		}
		catch (Exception ex2)
		{
			LoggerFactory.LogErrorWithMessage(ex2, "fdifdidfiodfi");
		}
	}
}
