using System;
using System.Diagnostics;

/// <summary>
/// What the running server's process is: the folder its program stands in and its process id (the update's
/// installer is pointed at them).
/// </summary>
public static class ArchiveFlags
{
    public static string GetServerDirectory()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>Whether the server runs as the cloud service's server; the server built here does not.</summary>
    public static bool IsServiceMode()
    {
        return false;
    }

    /// <summary>The server's model as a device reports it (the Dortevik "getdeviceinfo"): its program's name.</summary>
    public static string GetModelName()
    {
        return (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(ArchiveFlags).Assembly).GetName().Name;
    }

    public static int GetCurrentProcessId()
    {
        using (var process = Process.GetCurrentProcess())
            return process.Id;
    }
}
