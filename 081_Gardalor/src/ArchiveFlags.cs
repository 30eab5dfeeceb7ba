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

    public static int GetCurrentProcessId()
    {
        using (var process = Process.GetCurrentProcess())
            return process.Id;
    }
}
