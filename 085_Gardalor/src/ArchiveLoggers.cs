/*
 * Holds the shared archive loggers, one per channel (error, debug, info, work and repair), created
 * when the class is first used. The name constants repeat the literals passed to the logger
 * factory, so changing a constant alone does not rename a logger.
 */
using Gardalor;



internal static class ArchiveLoggers
{
  private const string ErrorLoggerName = "ErrorArchive";

  private const string DebugLoggerName = "DebugArchive";

  private const string InfoLoggerName = "ArchiveInfo";

  private const string WorkLoggerName = "ArchiveWork";

  private const string RepairLoggerName = "ArchiveRepair";

  public static IMcLogger ErrorLogger = Logger._Z8qvw5daWnDAsBMMI4FCa1uJrOaA("ErrorArchive");

  public static IMcLogger DebugLogger = Logger._Z8qvw5daWnDAsBMMI4FCa1uJrOaA("DebugArchive");

  public static IMcLogger InfoLogger = Logger._Z8qvw5daWnDAsBMMI4FCa1uJrOaA("ArchiveInfo");

  public static IMcLogger WorkLogger = Logger._Z8qvw5daWnDAsBMMI4FCa1uJrOaA("ArchiveWork");

  public static IMcLogger RepairLogger = Logger._Z8qvw5daWnDAsBMMI4FCa1uJrOaA("ArchiveRepair");
}
