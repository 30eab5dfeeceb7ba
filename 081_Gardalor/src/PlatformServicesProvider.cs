using System;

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
}
