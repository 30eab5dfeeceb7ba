using System;
using System.Threading;
using Gardalor.MonitoringServer;

/// <summary>
/// The monitoring server's start (none came with it): AgentMain reads MonitoringSettings.xml beside the program, starts
/// the monitoring's network server and watches the servers it names; Ctrl+C stops it.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        AgentMain.Initialize();
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        Console.WriteLine("Monitoring server running on port " + AgentMain.Port + "; press Ctrl+C to stop.");
        stop.WaitOne();
        AgentMain.Release();
    }
}
