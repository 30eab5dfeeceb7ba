using System;
using System.Diagnostics;
using System.Linq;

/// <summary>
/// The running program's process: starts a new process of it with the same arguments and ends this one
/// (NvrCommandsRequestProcessor's restart, ApplicationTerminator.RestartApplication).
/// </summary>
public static class ApplicationHost
{
    public static void StartNewProcessAndExecute(int exitCode)
    {
        var args = Environment.GetCommandLineArgs();
        var arguments = string.Join(" ", args.Skip(1).Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));
        Process.Start(new ProcessStartInfo(args[0], arguments) { UseShellExecute = false });
        Environment.Exit(exitCode);
    }

    /// <summary>Ends the program with the code (UpdateServerProcessor, once the updater that replaces it runs).</summary>
    public static void Exit(int exitCode)
    {
        Environment.Exit(exitCode);
    }
}
