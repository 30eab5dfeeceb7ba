/// <summary>
/// The platform services as the server's other set of parts (ServerHost.2.2, .3 - .11) reach them through
/// DebugFlags.GetContext: the owner contexts and the scheduler of the repeating tasks, and the state of the
/// machine's services, besides everything DaemonConnectionInfo gives.
/// </summary>
public class ArchiveDatabaseSession : DaemonConnectionInfo
{
    private readonly ContextScope _contextScope = new ContextScope();
    private readonly DiagnosticsState _diagnosticsState = new DiagnosticsState();
    private readonly ServiceManager _serviceManager = new ServiceManager();

    public ContextScope GetContextScope()
    {
        return _contextScope;
    }

    public DiagnosticsState GetDiagnosticsState()
    {
        return _diagnosticsState;
    }

    internal ServiceManager GetServiceManager()
    {
        return _serviceManager;
    }

    /// <summary>
    /// The root of the drive the server keeps its data on; its health is watched with the archive drives'.
    /// </summary>
    public string TelemetryPath
    {
        get { return System.IO.Path.GetPathRoot(AppPathProvider.GetDataPath()); }
    }
}
