/// <summary>
/// The services of the platform the server runs on: the scheduler of the server's repeating tasks and
/// the state of the machine's services. The server's parts are given the one the service registry
/// makes; its static parts make their own (PluginFactory.CreateDaemonConnectionInfo).
/// </summary>
public partial class DaemonConnectionInfo
{
    private readonly ScheduledTaskFactory _scheduler = new ScheduledTaskFactory();
    private readonly DaemonServiceHandle _services = new DaemonServiceHandle();

    public ScheduledTaskFactory GetCurrentStatus()
    {
        return _scheduler;
    }

    internal DaemonServiceHandle GetSessionInfo()
    {
        return _services;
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
