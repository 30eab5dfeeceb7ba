using System;
using System.Collections.Generic;

/// <summary>
/// The monitoring agent's host: it loads the root module and the modules it depends on (each once, the
/// dependencies first), lets each register its services, then hands them to the agent and runs it.
/// </summary>
public class MonitoringHost
{
    private readonly IMonitoringAgent _agent;
    private readonly ServiceRegistry _registry = new ServiceRegistry();

    private MonitoringHost(IMonitoringAgent agent)
    {
        _agent = agent;
    }

    public static MonitoringHost Create<TModule>(IMonitoringAgent agent) where TModule : AgentModule, new()
    {
        var host = new MonitoringHost(agent);
        var options = new AgentHostOptions();
        var context = new ModuleContext();
        var loaded = new HashSet<Type>();
        host.Load(new TModule(), loaded, options, context);
        return host;
    }

    private void Load(AgentModule module, HashSet<Type> loaded, AgentHostOptions options, ModuleContext context)
    {
        if (!loaded.Add(module.GetType()))
            return;
        var dependencies = new ModuleDependencies();
        module.Configure(dependencies, context);
        foreach (var dependency in dependencies.Modules)
            Load(dependency, loaded, options, context);
        module.RegisterConfigReader(_registry, context);
        module.ConfigureHost(options, context);
    }

    /// <summary>The agent takes its services and is set going.</summary>
    public void Start()
    {
        _agent.Construct(new MonitoringAgentContext(_registry));
        _agent.Run(new MonitoredObjectContext());
    }

    public void Stop(string reason)
    {
        _agent.Release();
    }
}

/// <summary>A module of the agent: names the modules it needs, registers its services, sets up the host.</summary>
public abstract class AgentModule
{
    public virtual void Configure(ModuleDependencies dependencies, ModuleContext context)
    {
    }

    public virtual void RegisterConfigReader(ServiceRegistry registry, ModuleContext context)
    {
    }

    public virtual void ConfigureHost(AgentHostOptions host, ModuleContext context)
    {
    }
}

/// <summary>The modules a module needs, loaded before it.</summary>
public class ModuleDependencies
{
    internal readonly List<AgentModule> Modules = new List<AgentModule>();

    public void DependsOn<TModule>() where TModule : AgentModule, new()
    {
        Modules.Add(new TModule());
    }
}

/// <summary>The host's settings a module may set.</summary>
public class AgentHostOptions
{
}

/// <summary>An agent the host runs.</summary>
public interface IMonitoringAgent
{
    void Construct(MonitoringAgentContext monitoringAgentContext);

    void Run(MonitoredObjectContext ctx);

    void Release();
}

/// <summary>The services the modules registered, as the agent takes them.</summary>
public class MonitoringAgentContext
{
    private readonly ServiceRegistry _registry;

    public MonitoringAgentContext(ServiceRegistry registry)
    {
        _registry = registry;
    }

    public T Get<T>()
    {
        return _registry.Resolve<T>();
    }
}

/// <summary>What the agent is run for: this machine and its server.</summary>
public class MonitoredObjectContext
{
}
