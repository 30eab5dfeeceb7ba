using System;
using System.Diagnostics;

/// <summary>
/// Asks the operating system to restart the machine after a delay, with a message for its users: the server does so
/// when its archive has stopped writing and its settings ask for a restart then. On Windows "shutdown /r", elsewhere
/// "shutdown -r" (whole minutes, at least one).
/// </summary>
internal static class MachineRestarter
{
    /// <summary>True once the request has been handed to the system; force closes programs without asking.</summary>
    public static bool Restart(int delaySeconds, string message, bool force)
    {
        var safeMessage = (message ?? string.Empty).Replace("\"", "'");
        var startInfo = Environment.OSVersion.Platform == PlatformID.Win32NT
            ? new ProcessStartInfo("shutdown.exe", string.Format("/r /t {0} /c \"{1}\"{2}", delaySeconds, safeMessage, force ? " /f" : ""))
            : new ProcessStartInfo("shutdown", string.Format("-r +{0} \"{1}\"", Math.Max(1, (delaySeconds + 59) / 60), safeMessage));
        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;
        try
        {
            using (Process.Start(startInfo))
                return true;
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "Не удалось перезагрузить компьютер");
            return false;
        }
    }
}
