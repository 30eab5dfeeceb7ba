using System.Diagnostics;

/// <summary>
/// Process-wide switches and helpers of the server; CreateSession gives access to the processes running
/// on this machine (ServiceStartup closes the product's other programs through it when the server stops).
/// </summary>
internal static class DebugFlags
{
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

internal sealed class ProcessFinder
{
    /// <summary>The processes of this machine that run under the filter's name.</summary>
    internal Process[] FindProcesses(ProcessNameFilter filter)
    {
        return Process.GetProcessesByName(filter.ProcessName);
    }
}
