/*
 * Plugin entry point that exposes a fixed identifier, name and vendor. Initialize sets up a shared
 * logger and registers four input controller service types with the host.
 */
#region using

using System;

#endregion

public class PluginEntry : Gardalor.IPlugin
{
  readonly Guid _uid = Guid.Parse("63F47292-DC5D-481D-968A-3883D77B946D");

  public Guid Id
  {
    get { return _uid; }
  }

  public string Name
  {
    get { return "InputControllers"; }
  }

  public string Vendor
  {
    get { return "Northwind Video"; }
  }

  public void Initialize(Gardalor.IPluginHost host)
  {
    Gardalor.IMcLogMgr logManager = host.GetLogManager();
    // The logger is created before it is fetched, and it is stored before any service type is
    // registered.
    logManager.CreateLogger("InputController");
    LoggerHolder.Logger = logManager.GetLogger("InputController");

    host.RegisterInputControllerService(typeof (JoystickInputControllerService));
    host.RegisterInputControllerService(typeof (AxisInputControllerService));
    host.RegisterInputControllerService(typeof (InputControllerFinder));
    host.RegisterInputControllerService(typeof (MelnonexKeyboardFinder));
  }
}
