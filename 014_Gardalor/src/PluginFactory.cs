using System;
using System.IO;
using Gardalor;

/// <summary>
/// The server's plug-ins: on first use the host loads them from the Plugins folder beside the program (one subfolder
/// a plug-in) and from the server's library, the camera plug-ins logging to the "Cameras" log of the server's log folder.
/// </summary>
public static class PluginFactory
{
    private static readonly Lazy<ServerPluginHost> Host = new Lazy<ServerPluginHost>(LoadPlugins, true);

    public static ServerPluginHost GetDeviceRegistry()
    {
        return Host.Value;
    }

    /// <summary>The platform services for the server's static parts, which are not given the registered one.</summary>
    public static DaemonConnectionInfo CreateDaemonConnectionInfo()
    {
        return new DaemonConnectionInfo();
    }

    private static ServerPluginHost LoadPlugins()
    {
        var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var host = new ServerPluginHost(new McLogMgr(Path.Combine(baseDirectory, "Logs"), "Cameras"));
        host.LoadPlugins(Path.Combine(baseDirectory, "Plugins"));
        // The plug-ins built into the server's own library (107's index format MacroscopIndex, whose stored bytes the
        // tracking and search read back through IndexSerializer; 003's BasicPlugin), which lay in the Plugins folder
        // as their own assemblies.
        host.LoadPlugins(typeof(PluginFactory).Assembly);
        return host;
    }
}
