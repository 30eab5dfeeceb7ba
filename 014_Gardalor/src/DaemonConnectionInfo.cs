/// <summary>
/// The services of the platform the server runs on: the scheduler of the server's repeating tasks, the
/// state of the machine's services, the port service and the load of the server process. The server's parts
/// are given the one the service registry makes; its static parts make their own
/// (PluginFactory.CreateDaemonConnectionInfo).
/// </summary>
public partial class DaemonConnectionInfo
{
    private readonly ScheduledTaskFactory _scheduler = new ScheduledTaskFactory();
    private readonly DaemonServiceHandle _services = new DaemonServiceHandle();
    private readonly LicenseSession _portService = new LicenseSession();
    private readonly PerformanceMonitor _performanceMonitor = new PerformanceMonitor();

    public ScheduledTaskFactory GetCurrentStatus()
    {
        return _scheduler;
    }

    internal DaemonServiceHandle GetSessionInfo()
    {
        return _services;
    }

    /// <summary>The platform's port service, which opens the server's ports.</summary>
    public LicenseSession GetLicenseSession()
    {
        return _portService;
    }

    /// <summary>The load of the server process.</summary>
    public PerformanceMonitor GetPerformanceMonitor()
    {
        return _performanceMonitor;
    }

    /// <summary>Opens what hands out the owner context of the server's scheduled tasks.</summary>
    public FrameSource OpenFrameSource()
    {
        return new FrameSource();
    }
}

/// <summary>
/// The state of the machine's services (095's DaemonControllerFactory) under the name the server's
/// start asks for it by.
/// </summary>
internal class DaemonServiceHandle : DaemonControllerFactory
{
}

/// <summary>
/// The state of the machine's services (095's DaemonControllerFactory) as the licence check asks for it;
/// a service that is not installed throws DaemonNotFoundException.
/// </summary>
internal class ServiceManager : DaemonControllerFactory
{
    public System.ServiceProcess.ServiceControllerStatus GetStatus(string serviceName)
    {
        return GetServiceStatus(serviceName);
    }
}
