using System;
using System.Diagnostics;

/// <summary>
/// The server process as it runs once started: its id, its name and when it started. Provider reads them from the
/// running process; SettingsRegistrar records each start in the server's log.
/// </summary>
public class ActiveSettings
{
    public static readonly ActiveSettingsProvider Provider = new ActiveSettingsProvider();

    public ActiveSettings(int processId, string processName, DateTime startTimeUtc)
    {
        ProcessId = processId;
        ProcessName = processName;
        StartTimeUtc = startTimeUtc;
    }

    public int ProcessId { get; private set; }

    public string ProcessName { get; private set; }

    public DateTime StartTimeUtc { get; private set; }
}

/// <summary>Reads the running server process.</summary>
public class ActiveSettingsProvider
{
    public ActiveSettings GetSettings()
    {
        using (var process = Process.GetCurrentProcess())
            return new ActiveSettings(process.Id, process.ProcessName, process.StartTime.ToUniversalTime());
    }
}

/// <summary>Records in the server's log which process runs the started server.</summary>
public static class SettingsRegistrar
{
    public static void Register(ActiveSettings settings)
    {
        LoggerFactory.GetLogger().LogInfo(string.Format("Сервер запущен: процесс {0} ({1}), старт {2:u}",
            settings.ProcessId, settings.ProcessName, settings.StartTimeUtc));
    }
}
