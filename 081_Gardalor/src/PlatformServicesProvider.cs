using System;
using System.Linq;

/// <summary>
/// Gives the request processors the services of the platform the server runs on.
/// </summary>
public class PlatformServicesProvider : IPlatformServicesProvider
{
	private readonly PlatformServices _platformServices = new PlatformServices();
	private readonly ResponseStreamWriterFactory _writerFactory = new ResponseStreamWriterFactory();
	private readonly SystemClockController _systemClock = new SystemClockController();
	private readonly ZipArchiver _zipUtils = new ZipArchiver();
	private readonly ServerTimeSetter _timeSetter = new ServerTimeSetter();
	private readonly ArchiveDrivesService _archiveDrivesService = new ArchiveDrivesService();
	private readonly SystemControlService _systemControlService = new SystemControlService();
	private readonly NetworkAdapterService _networkAdapterService = new NetworkAdapterService();
	private readonly Gardalor.PlatformDependent.DriveHardware.DiskDriveService _diskDrivesService = new Gardalor.PlatformDependent.DriveHardware.DiskDriveService();
	private readonly WindowsPlatformInformationProvider _platformInformation = new WindowsPlatformInformationProvider();
	private readonly PlatformEnvironment _environment = new PlatformEnvironment();
	private readonly NativeProcessService _nativeService = new NativeProcessService();
	private readonly Gardalor.ClientServer.TcpDataServer _tcpServer = new Gardalor.ClientServer.TcpDataServer();

	/// <summary>The clock of the computer the server runs on.</summary>
	internal SystemClockController SystemClock
	{
		get { return _systemClock; }
	}

	/// <summary>Makes the writers long answers (files, data streams) are sent to a client through.</summary>
	public ResponseStreamWriterFactory GetWriterFactory()
	{
		return _writerFactory;
	}

	/// <summary>The platform services the server passes requests on to the gateway with.</summary>
	public PlatformServices GetReverseProxyClient()
	{
		return _platformServices;
	}

	public PlatformServices GetPlatformServices()
	{
		return _platformServices;
	}

	/// <summary>Zips folders and files (the server's logs for a client).</summary>
	internal ZipArchiver GetZipService()
	{
		return _zipUtils;
	}

	public Gardalor.Util.ZipHelper.IEventBus GetZipUtilsService()
	{
		return _zipUtils;
	}

	/// <summary>The computer's drives as the archive sees them.</summary>
	public ArchiveDrivesService GetArchiveDrivesService()
	{
		return _archiveDrivesService;
	}

	/// <summary>Turns the computer off or restarts it.</summary>
	public ISystemControlService GetSystemControlService()
	{
		return _systemControlService;
	}

	/// <summary>The computer's network adapters, read and set.</summary>
	public INetworkAdapterService NetworkInterfacesService
	{
		get { return _networkAdapterService; }
	}

	/// <summary>The computer's network adapters as the clients ask for them (the same service).</summary>
	public INetworkAdapterService GetAppmsRequestProcessor()
	{
		return _networkAdapterService;
	}

	/// <summary>The computer's drives with their health.</summary>
	public Gardalor.PlatformDependent.DriveHardware.IDiskDriveService DiskDrivesService
	{
		get { return _diskDrivesService; }
	}

	/// <summary>The platform the server runs on, with the features it leaves out.</summary>
	public Gardalor.PlatformDependent.PlatformInfo.IPlatformInformationProvider GetSoftwareLicense()
	{
		return _platformInformation;
	}

	/// <summary>The server's command line and the type of its update archives.</summary>
	public IPlatformEnvironment GetEnvironmentService()
	{
		return _environment;
	}

	/// <summary>The data connections to the clients (long answers written in pieces).</summary>
	public Gardalor.ClientServer.TcpDataServer GetTcpServer()
	{
		return _tcpServer;
	}

	/// <summary>Starts and finds the computer's processes.</summary>
	public NativeProcessService GetNativeService()
	{
		return _nativeService;
	}

	/// <summary>The clock the configuration store's time is set on.</summary>
	public ISystemTimeSetter GetTimeProvider()
	{
		return _timeSetter;
	}
}

/// <summary>
/// What the platform the server runs on can do.
/// </summary>
public class PlatformServices
{
	/// <summary>
	/// The server's HTTP listener takes web sockets only on the .NET Framework on Windows from Windows 8 (NT 6.2) on,
	/// where the system's HTTP driver has them; Mono's listener has none.
	/// </summary>
	public bool IsWebSocketSupported()
	{
		var os = Environment.OSVersion;
		return Type.GetType("Mono.Runtime") == null && os.Platform == PlatformID.Win32NT && os.Version >= new System.Version(6, 2);
	}

	/// <summary>The computer's load and memory, as the gateway limits its work by them.</summary>
	public SymeZo.SystemServicesProvider GetSystemServicesProvider()
	{
		return SymeZo.PlatformAdapterFactory.PlatformAdapter.GetSystemServicesProvider();
	}

	/// <summary>A writer of an answer stream (DownloadArchiveFileProcessor), as the server's data connections make it.</summary>
	public Gardalor.ClientServer.ChannelWriter CreateChannelWriter(System.IO.Stream stream, int windowSize, int timeoutMs)
	{
		return new Gardalor.ClientServer.TcpDataServer().DataTransmit(stream, windowSize, timeoutMs);
	}

	/// <summary>The computer's drive of that name ("C:\\", a mount point); null when there is none.</summary>
	public System.IO.DriveInfo GetDrive(string driveName)
	{
		return System.IO.DriveInfo.GetDrives().FirstOrDefault(d => string.Equals(d.Name, driveName, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Disconnects a network drive the server attached ("net use X: /delete" on Windows); elsewhere network drives
	/// take no drive letter and there is nothing to disconnect.
	/// </summary>
	public void DetachNetworkDrive(Gardalor.Config.NetworkDriveSettings drive)
	{
		if (Environment.OSVersion.Platform != PlatformID.Win32NT || string.IsNullOrEmpty(drive.DriveLetter) || drive.DriveLetter.Length < 2)
			return;
		using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("net", "use " + drive.DriveLetter.Substring(0, 2) + " /delete /y") { UseShellExecute = false, CreateNoWindow = true }))
			process.WaitForExit(60000);
	}
}
