/*
 * Keeps six named loggers, one each for the store, its config, the backup, the backup config, the
 * server side and errors. Each is obtained once from ErrorLogger.GetLogger when the class is first
 * used and is exposed through a read-only property. LogExceptionWithMessage writes to the error
 * logger.
 */
using System;
using Gardalor;

internal static class LoggerHub
{
    public static IMcLogger ConfigStorageLogger
    {
        get
        {
            return _configStorageLogger;
        }
    }

    public static IMcLogger ConfigStorageConfigLogger
    {
        get
        {
            return _configStorageConfigLogger;
        }
    }

    public static IMcLogger ConfigStorageBackupLogger
    {
        get
        {
            return _configStorageBackupLogger;
        }
    }

    public static IMcLogger ConfigStorageBackupConfigLogger
    {
        get
        {
            return _configStorageBackupConfigLogger;
        }
    }

    public static IMcLogger ConfigStorageServerLogger
    {
        get
        {
            return _configStorageServerLogger;
        }
    }

    public static IMcLogger ConfigStorageErrorLogger
    {
        get
        {
            return _configStorageErrorLogger;
        }
    }

    public static void LogExceptionWithMessage(Exception exception, string message)
    {
        // The error is written at info level as one entry: the message, a CR LF, then the
        // exception's ToString text with its type, message and stack trace.
        ConfigStorageErrorLogger.LogInfo(string.Format("{0}\r\n{1}", message, exception));
    }

    /// <summary>
    /// Static initializers set these fields, so each property returns the same logger instance for
    /// the life of the program.
    /// </summary>
    private static readonly IMcLogger _configStorageLogger = ErrorLogger.GetLogger("ConfigStorage");

    private static readonly IMcLogger _configStorageConfigLogger = ErrorLogger.GetLogger("ConfigStorage_config");

    private static readonly IMcLogger _configStorageBackupLogger = ErrorLogger.GetLogger("ConfigStorage_Backup");

    private static readonly IMcLogger _configStorageBackupConfigLogger = ErrorLogger.GetLogger("ConfigStorage_Backup_config");

    private static readonly IMcLogger _configStorageServerLogger = ErrorLogger.GetLogger("ConfigStorage_Server");

    private static readonly IMcLogger _configStorageErrorLogger = ErrorLogger.GetLogger("ConfigStorage_Error");
}
