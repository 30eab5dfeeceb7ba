namespace Gardalor.Server
{
    /// <summary>
    /// The server's services as a program that hosts the server in its own process takes them (the standalone
    /// server): the server's modules, and what the host reaches of this computer (its processes, timers).
    /// </summary>
    public class GardalorServicesModule : RegistrationModule
    {
        public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
        {
            registry.Register<SingleServerConfigModule>();
        }

        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IProcessServices, ExecRunner>();
        }
    }

    /// <summary>Collects the server's self-diagnostics for the kind of installation it runs in.</summary>
    public interface ISelfDiagnosticsCollector : IServerSelfDiagnostics
    {
        InstallationTypes InstallationType { get; }
    }

    public class ServerSelfDiagnosticsCollector : ISelfDiagnosticsCollector
    {
        public ServerSelfDiagnosticsCollector(InstallationTypes installationType)
        {
            InstallationType = installationType;
        }

        public InstallationTypes InstallationType { get; private set; }
    }
}

namespace Gardalor
{
    /// <summary>The server's self-diagnostics as the standalone's status window takes them.</summary>
    public interface IServerSelfDiagnostics
    {
    }
}
