using System;
using System.IO;
using Gardalor;

/// <summary>
/// The server's named logs: each name is one file of the server's log folder (Logs beside the program); the
/// Log* methods write to the server's main log.
/// </summary>
public static class LoggerFactory
{
    /// <summary>Whether the server's process runs with the administrator's rights.</summary>
    public static bool HasAdminRights()
    {
        using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            return new System.Security.Principal.WindowsPrincipal(identity).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
    }

    private const string MainLoggerName = "Server";

    /// <summary>Set when the server has begun to terminate itself with an error code.</summary>
    public static bool IsTerminating { get; set; }

    private static readonly Lazy<McLogMgr> LogMgr = new Lazy<McLogMgr>(
        () => new McLogMgr(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"), MainLoggerName), true);

    public static IMcLogger GetIntegrationLogger() { return GetLogger("Integration"); }

    /// <summary>Whether the processors log each step of their work; the server's logs hold no such level: off.</summary>
    public static bool IsDetailedLoggingEnabled()
    {
        return false;
    }

    public static IMcLogger GetLogger()
    {
        return GetLogger(MainLoggerName);
    }

    /// <summary>A log asked for by a name it was not made under yet is made here.</summary>
    public static IMcLogger GetLogger(string name)
    {
        LogMgr.Value.CreateLogger(name);
        return LogMgr.Value.GetLogger(name);
    }

    /// <summary>Makes the named log; its entries take the server's log layout (time, level, text) whatever layout is asked.</summary>
    public static void InitializeNewLogFromMemory(string name, string layout)
    {
        GetLogger(name);
    }

    /// <summary>The named log (GetLogger).</summary>
    public static IMcLogger LogInstanceFor(string name)
    {
        return GetLogger(name);
    }

    /// <summary>The server's main log (GetLogger).</summary>
    public static IMcLogger LogInstance()
    {
        return GetLogger();
    }

    public static IMcLogger CreateLogger(string name)
    {
        return GetLogger(name);
    }

    public static void LogWarning(string message)
    {
        LogMgr.Value.LogInfo(message);
    }

    public static void LogError(string message)
    {
        LogMgr.Value.LogError(message);
    }

    public static void LogError(Exception exception, string message)
    {
        LogMgr.Value.LogException(exception, message);
    }

    public static void LogException(Exception exception, string message)
    {
        LogMgr.Value.LogException(exception, message);
    }

    public static void LogErrorWithMessage(Exception exception, string message)
    {
        LogMgr.Value.LogException(exception, message);
    }

    /// <summary>Written to the debug level only (the archive database's expected failures: locked or missing files).</summary>
    public static void WriteOnlyDebugInfo(Exception exception, string message)
    {
        LogMgr.Value.LogDebugException(exception, message);
    }

    public static void LogDebug(string message)
    {
        LogMgr.Value.LogDebug(message);
    }

    public static void WriteDebugMessage(string message)
    {
        LogMgr.Value.LogDebug(message);
    }

    public static void ReportException(Exception exception, string message)
    {
        LogMgr.Value.LogException(exception, message);
    }
}
