/*
 * Hosts a daemon as a Windows service. Construct publishes the settings to DaemonInstallerBase,
 * requires an installer in the entry assembly, then gets a controller from the container's
 * IDaemonControllerFactory and subscribes to its starting and stopped events. On starting, Started
 * is raised and the wrapped daemon is constructed and run. On stopping, Stopped is raised and the
 * status reporter terminates with code 0. Construct must come before Run and Release, which use
 * the controller it creates.
 */
using System;
using Common.Windows.Daemon;
using Gardalor;
using System.Reflection;
using System.Configuration.Install;

public class DaemonServiceHost : IChannelEvents
{
    private readonly IChannelEvents _daemon;
    private ApplicationTerminator _statusReporter;
    private IServiceLocator _container;
    private readonly DaemonSettings _settings;
    private IServiceController _controller;
    public DaemonSettings Settings { get { return _settings; } }

    public DaemonServiceHost(IChannelEvents daemon, DaemonSettings settings)
    {
        _daemon = daemon;
        _settings = settings;
    }

    private void EnsureInstallerExists()
    {      
        foreach (var type in System.Reflection.Assembly.GetEntryAssembly().GetTypes()) // System.Reflection.Assembly.GetEntryAssembly() ошибка: для сервиса может быть равно null
        {
            if (type.IsAbstract) continue;
            if (!type.IsPublic) continue;
            if (!typeof(global::System.Configuration.Install.Installer).IsAssignableFrom(type)) continue;
            // For a type that lacks the attribute, TypeDescriptor returns the attribute's default,
            // so only a declared or inherited RunInstaller(true) ends the search.
            var attribute = (global::System.ComponentModel.RunInstallerAttribute)global::System.ComponentModel.TypeDescriptor.GetAttributes(type)[typeof(global::System.ComponentModel.RunInstallerAttribute)];
            if (attribute.RunInstaller)
                return;
        }
        throw new DaemonInstallerNotFoundException("Требуется установщик приложения в качестве службы в windows");
    }

    public void Construct(IServiceLocator container)
    {
        // This is set before the check and before any installer is created, because the installer
        // constructor throws when Settings is null.
        DaemonInstallerBase.Settings = _settings;
        EnsureInstallerExists();
        _container = container;
        var factory = container.Resolve<IDaemonControllerFactory>();
        _controller = factory.CreateServiceController(_settings);
        _controller.AddStarting(OnControllerStarted);
        _controller.AddStopped(OnControllerStopped);
        _controller.AddStarting(OnRunRequested);
        _controller.AddStopped(OnTerminated);
    }

    public void Run(ApplicationTerminator statusReporter)
    {
        _statusReporter = statusReporter;
        _controller.Launch();
    }

    public void Release()
    {
        _controller.RemoveStarting(OnControllerStarted);
        _controller.RemoveStopped(OnControllerStopped);
        _controller.RemoveStarting(OnRunRequested);
        _controller.RemoveStopped(OnTerminated);
        _controller.Shutdown();
        _daemon.Release();
    }

    private void OnRunRequested(object sender, EventArgs e)
    {
        // The daemon gets the same container and status reporter as the host; Run sets
        // _statusReporter before calling Launch.
        _daemon.Construct(_container);
        _daemon.Run(_statusReporter);
    }

    private void OnTerminated(object sender, EventArgs e)
    {
        _statusReporter.Terminate(0, "ApplicationDemonStopped");
    }

    public event System.EventHandler Started;
    private void OnControllerStarted(object sender, EventArgs e)
    {
        Started?.Invoke(this, e);
    }

    public event System.EventHandler Stopped;
    private void OnControllerStopped(object sender, EventArgs e)
    {
        Stopped?.Invoke(this, e);
    }
}
