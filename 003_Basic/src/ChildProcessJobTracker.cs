using System;
using System.Diagnostics;

/// <summary>
/// Ties a process the finder starts (Bonjour's mDNSResponder) to the finder: disposing the tracker ends the process,
/// as the job object it stands for ends its processes when it closes.
/// </summary>
public sealed class ChildProcessJobTracker : IDisposable
{
    private Process _process;

    public void AssignProcess(Process process)
    {
        _process = process;
    }

    public void Dispose()
    {
        var process = _process;
        _process = null;
        if (process == null)
            return;
        try
        {
            if (!process.HasExited)
                process.Kill();
        }
        catch (InvalidOperationException)
        {
            // The process ended in between.
        }
        process.Dispose();
    }
}
