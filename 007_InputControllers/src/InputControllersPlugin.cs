using System;
using Gardalor;
using Gardalor.InputControllers;

/// <summary>
/// Плагин Input controllers.
/// </summary>
public class InputControllersPlugin : IPlugin
{
    /// <summary>
    /// Constant plugin identity; changing it makes the host see a different plugin.
    /// </summary>
    private readonly Guid _Id = Guid.Parse("63F47292-DC5D-481D-968A-3883D77B946D");

    /// <summary>
    /// <see cref="IPlugin.Id"/>
    /// </summary>
    public Guid Id
    {
        get { return _Id; }
    }

    /// <summary>
    /// <see cref="IPlugin.Name"/>
    /// </summary>
    public string Name
    {
        get { return "InputControllers"; }
    }

    /// <summary>
    /// Имя системы.
    /// </summary>
    public string SystemName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// <see cref="IPlugin.Initialize"/>
    /// </summary>        
    public void Initialize(IPluginHost host)
    {
        var logMgr = host.GetLogManager();
        // The logger must exist before GetLogger; LoggerHolder.Logger is set here, before any
        // controller can log.
        logMgr.CreateLogger("InputController");
        LoggerHolder.Logger = logMgr.GetLogger("InputController");
        // Services are registered by type, so the host creates the instances.
        host.RegisterInputControllerService(typeof(JoystickControllerService));
        host.RegisterInputControllerService(typeof(InputControllerMarker));
    }
}
