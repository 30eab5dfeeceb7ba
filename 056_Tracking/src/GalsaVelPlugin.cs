using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis;
using Strings = Localization.Strings;

// Переменная guid имеет свои значения для каждого плагина
[Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274")]
public class GalsaVelPlugin : IPlugin
{
    // external id plugin
    public Guid Id
    {
        // Must stay equal to the Guid attribute on this class, since both identify the same
        // plugin.
        get { return new Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274"); }
    }
    public string ProductName
    {
        // external category plugin
        get { return "Macroscop"; }
    }
    // external name plugin
    public string Name
    {
        // Display name is the localized tracker plugin name with ".Server" appended.
        get { return Strings.Tracker.Plugins.TrackerPluginName + ".Server"; }
    }
    /// <summary>
    /// The order matters: the error callback writes through LoggerStore.Logger, so the logger must
    /// exist before any tracking error can be reported, and the analyst is registered last.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        // initialize logging
        AppInfoHolder.AppInfo = host.GetAppInfo();
        ErrorHub.SetLogCallback(
            new ErrorHub.ErrorLogCallback(OnError));
        // get log manager
        IMcLogMgr manager = host.GetLogManager();
        manager.CreateLogger("ErrorTrackerServer");
        // The name passed here must match the one created on the line above, or GetLogger returns
        // a logger other than the one just created.
        LoggerStore.Logger = manager.GetLogger("ErrorTrackerServer");
        // registration plugin class
        host.RegisterAnalyst(typeof(TrackerAnalystPlugin));
    }
    /// <summary>
    /// Forwards every message from ErrorHub to the plugin's error logger.
    /// </summary>
    private void OnError(string message)
    {
        LoggerStore.Logger.LogError(message);
    }
}
