/*
 * Registers TrackerAnalyst with the plugin host and exposes its identity; Initialize stores the
 * host's app info in AppDataPaths before the registration.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Localization;

[Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274")]
public class TrackerPlugin : IPlugin
{
    #region IPlugin members

    public Guid Id
    {
        // Returns the same GUID as the class attribute.
        get { return new Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274"); }
    }

    public string SystemName
    {
        get { return @"Macroscop"; }
    }

    public string Name
    {
        get { return Strings.Tracker.Plugins.TrackerPluginName + ".Server"; }
    }

    public void Initialize(IPluginHost host)
    {
        AppDataPaths.AppInfo = host.GetAppInfo();
        host.RegisterAnalyst(typeof (TrackerAnalyst));
    }

    #endregion
}
