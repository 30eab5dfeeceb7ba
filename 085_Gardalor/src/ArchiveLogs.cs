/*
 * Holds five shared loggers for the archive: errors, debug output, general info, work progress and
 * repairs. Each is fetched once from LoggerFactory under a fixed name when the class is first
 * used.
 */
using Gardalor;

internal static class ArchiveLogs
{
    private const string ErrorLoggerName = "ErrorArchive";
    private const string DebugLoggerName = "DebugArchive";
    private const string ArchiveInfoLoggerName = "ArchiveInfo";
    private const string ArchiveWorkLoggerName = "ArchiveWork";
    private const string ArchiveRepairLoggerName = "ArchiveRepair";

    public static IMcLogger ErrorLogger = LoggerFactory.GetLogger(ErrorLoggerName);
    public static IMcLogger DebugLogger = LoggerFactory.GetLogger(DebugLoggerName);
    public static IMcLogger InfoLogger = LoggerFactory.GetLogger(ArchiveInfoLoggerName);
    public static IMcLogger WorkLogger = LoggerFactory.GetLogger(ArchiveWorkLoggerName);
    public static IMcLogger RepairLogger = LoggerFactory.GetLogger(ArchiveRepairLoggerName);
}
