using System.Diagnostics;

/// <summary>
/// Process-wide switches and helpers of the server; CreateSession gives access to the processes running
/// on this machine (ServiceStartup closes the product's other programs through it when the server stops).
/// </summary>
internal static class DebugFlags
{
    /// <summary>Set at each start from a marker file beside the program: more lines in the server's log.</summary>
    internal static bool VerboseLogging { get; set; }

    /// <summary>Set at each start from a marker file beside the program: the server's timers run 100 times faster.</summary>
    internal static bool TestMode { get; set; }

    internal static bool TraceEnabled => VerboseLogging;

    internal static bool AccelerateTimers => TestMode;

    /// <summary>Whether the licence activator is started before the server shuts itself down.</summary>
    internal static bool LaunchActivator { get; set; }

    /// <summary>The gateway and proxy switches of the server's settings, as last applied.</summary>
    internal static bool GatewayEnabled { get; set; }

    internal static bool ProxyEnabled { get; set; }

    /// <summary>Whether the server runs as the product's own brand (not another brand's build): this build is the own
    /// brand's server, as ServiceStartup installs it.</summary>
    internal static bool IsServerFeatureEnabled()
    {
        return true;
    }

    internal static ProcessSession CreateSession()
    {
        return new ProcessSession();
    }

    private static readonly System.Lazy<ArchiveDatabaseSession> Context = new System.Lazy<ArchiveDatabaseSession>(() => new ArchiveDatabaseSession(), true);

    /// <summary>The process's one set of platform services, for the server's parts that reach them statically.</summary>
    internal static ArchiveDatabaseSession GetContext()
    {
        return Context.Value;
    }
}

internal sealed class ProcessSession
{
    internal ProcessFinder GetProcessFinder()
    {
        return new ProcessFinder();
    }
}

internal sealed class ProcessFinder : IGatewayCredentials
{
    /// <summary>The processes of this machine that run under the filter's name.</summary>
    internal Process[] FindProcesses(ProcessNameFilter filter)
    {
        return Process.GetProcessesByName(filter.ProcessName);
    }

    Process[] IGatewayCredentials.GetRunningProcesses(ProcessNameFilter filter)
    {
        return FindProcesses(filter);
    }
}
