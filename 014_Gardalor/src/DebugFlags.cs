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
