/*
 * Creates four named loggers from LoggerFactory once, when the class is first used, and hands them
 * out through static members. The property names differ from the backing fields:
 * ConfigStorageLogger returns the logger named ConfigStorage. The error logger stays private and
 * is reached only through LogException.
 */
using System;
using Gardalor.Config;
using Gardalor;
using Gardalor.ConfigProviding;

internal static class ConfigStorageLoggers
{
    public static IMcLogger ConfigStorageLogger
    {
        get
        {
            return LicenseLog;
        }
    }

    public static IMcLogger ConfigStorageBackupLogger
    {
        get
        {
            return BackupLog;
        }
    }

    public static IMcLogger ConfigStorageServerLogger
    {
        get
        {
            return ServerLog;
        }
    }

    private static IMcLogger ErrorLogger
    {
        get
        {
            return ErrorLog;
        }
    }

    public static void LogException(Exception exception, string message)
    {
        // Writes the message, a CRLF, then the exception's ToString text, at info level on the
        // error logger.
        ErrorLogger.LogInfo(string.Format("{0}\r\n{1}", (object)message, (object)exception));
    }

    private static readonly IMcLogger LicenseLog = LoggerFactory.GetLogger("ConfigStorage");
    private static readonly IMcLogger BackupLog = LoggerFactory.GetLogger("ConfigStorage_Backup");
    private static readonly IMcLogger ServerLog = LoggerFactory.GetLogger("ConfigStorage_Server");
    private static readonly IMcLogger ErrorLog = LoggerFactory.GetLogger("ConfigStorage_Error");
}
