/*
 * Holds the ConfigStorage loggers and exposes them through read-only properties. Each logger is
 * fetched once from ErrorReporter under its own name when the type is initialised.
 * LogExceptionInfo writes a caption and the exception's text to the error logger.
 */
using System;
using Gardalor;

internal static class ConfigStorageLoggers
{
   public static IMcLogger ConfigStorageLogger => mcLoggerCommon;
   public static IMcLogger ConfigStorageConfigLogger => mcLoggerConfig;


   public static IMcLogger ConfigStorageBackupLogger => mcLoggerBackup;

   public static IMcLogger ConfigStorageBackupConfigLogger => mcLoggerBackupConfig;  

   public static IMcLogger ConfigStorageServerLogger => mcLoggerServer;
   public static IMcLogger ConfigStorageErrorLogger => mcLoggerError;

   public static void LogExceptionInfo(Exception ex, string text)
   {
      // Logged at info level, not as an exception. The caption and ex.ToString() are joined by
      // CRLF.
      ConfigStorageErrorLogger.LogInfo($"{text}\r\n{ex}");
   }

   private static readonly IMcLogger mcLoggerCommon = ErrorReporter.GetLogger("ConfigStorage");
   private static readonly IMcLogger mcLoggerConfig = ErrorReporter.GetLogger("ConfigStorage_config");
   private static readonly IMcLogger mcLoggerBackup = ErrorReporter.GetLogger("ConfigStorage_Backup");
   private static readonly IMcLogger mcLoggerBackupConfig = ErrorReporter.GetLogger("ConfigStorage_Backup_config");
   private static readonly IMcLogger mcLoggerServer = ErrorReporter.GetLogger("ConfigStorage_Server");
   private static readonly IMcLogger mcLoggerError = ErrorReporter.GetLogger("ConfigStorage_Error");
}
