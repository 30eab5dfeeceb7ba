using System;
using System.Diagnostics;

/// <summary>Turns the computer the server runs on off or restarts it (NvrCommandsRequestProcessor).</summary>
public interface ISystemControlService
{
    void Shutdown();

    void Restart();
}

/// <summary>The computer's own shutdown command: "shutdown /s" or "/r" on Windows, "shutdown -h" or "-r" elsewhere.</summary>
public class SystemControlService : ISystemControlService
{
    public void Shutdown()
    {
        Run(IsWindows ? "/s /t 0" : "-h now");
    }

    public void Restart()
    {
        Run(IsWindows ? "/r /t 0" : "-r now");
    }

    private static bool IsWindows
    {
        get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
    }

    private static void Run(string arguments)
    {
        using (Process.Start(new ProcessStartInfo("shutdown", arguments) { UseShellExecute = false }))
        {
        }
    }
}
