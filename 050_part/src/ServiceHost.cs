using System;
using System.Collections.Generic;

/// <summary>
/// The decoding server's run of the hosting framework (CameraServiceFactory.RunService with the
/// process's command line); the shutdown actions run, in the order added, once the run has ended.
/// </summary>
internal class ServiceHost
{
    private readonly ServiceRun _run;
    private readonly List<Action> _shutdownActions = new List<Action>();

    private ServiceHost(ServiceRun run)
    {
        _run = run;
    }

    public static ServiceHost Create<TModule>(IChannelEvents application) where TModule : RegistrationModule, new()
    {
        var options = new CommandLineOptions(Environment.GetCommandLineArgs(), true);
        return new ServiceHost(CameraServiceFactory.RunService<TModule>(application, options));
    }

    public void AddShutdownAction(Action action)
    {
        _shutdownActions.Add(action);
    }

    public void Run()
    {
        try
        {
            _run.Run();
        }
        finally
        {
            foreach (var action in _shutdownActions)
                action();
        }
    }
}
