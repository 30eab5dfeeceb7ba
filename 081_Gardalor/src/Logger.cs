using System;
using Gardalor;

static class Logger
{
    #region Fields

    /// <summary>
    /// Each logger is created once, on first use, even under concurrent calls. Debug and info go to
    /// DebugRtsp, exceptions to ErrorRtsp.
    /// </summary>
    static readonly Lazy<IMcLogger> DebugLogger = new Lazy<IMcLogger>(() => LoggerFactory.GetLogger("DebugRtsp"), isThreadSafe: true);
    static readonly Lazy<IMcLogger> ExceptionLogger = new Lazy<IMcLogger>(() => LoggerFactory.GetLogger("ErrorRtsp"), isThreadSafe: true);

    #endregion

    #region Methods

    public static void WriteDebug(String text)
    {
        DebugLogger.Value.LogDebug(text);
    }

    public static void WriteInfo(String text)
    {
        DebugLogger.Value.LogInfo(text);
    }

    public static void Log(String text)
    {
        // Without a tag, as the stream drivers write it.
        DebugLogger.Value.LogInfo(text);
    }

    public static void Log(String text, String tag)
    {
        // The tag (a GUID) marks the place in the code that wrote the entry.
        DebugLogger.Value.LogInfo(String.Format("{0} {1}", text, tag));
    }

    public static void Warning(String text)
    {
        // Warnings tell of connection faults; they go with the exceptions to ErrorRtsp.
        ExceptionLogger.Value.LogInfo(String.Format("Warning: {0}", text));
    }

    public static void LogError(String text, String tag = null)
    {
        // Errors go with the exceptions to ErrorRtsp; the tag (a GUID), where given, marks the place in the code.
        ExceptionLogger.Value.LogInfo(tag == null ? String.Format("Error: {0}", text) : String.Format("Error: {0} {1}", text, tag));
    }

    public static void WriteExceptionInfo(Exception ex, String text)
    {
        // The exception is formatted with ToString, so its stack trace follows the message.
        ExceptionLogger.Value.LogInfo(String.Format("Exception: {0}\r\n{1}", text, ex));
    }

    public static void LogError2(Exception ex, String text)
    {
        // The name the RTSP clients call WriteExceptionInfo by.
        WriteExceptionInfo(ex, text);
    }

    public static void WriteExceptionDebug(Exception ex, String text)
    {
        ExceptionLogger.Value.LogDebug(string.Format("DebugException: {0}\r\n{1}", text, ex));
    }
    // The names the 006 drivers call the same entries by: Info/Debug = WriteInfo/WriteDebug, Warn = Warning,
    // Error (with or without the exception) = LogError/WriteExceptionInfo, LogException = WriteExceptionInfo,
    // LogError2 with a tag (a GUID marking the place in the code) = WriteExceptionInfo of the text and tag.
    public static void Info(String text) { WriteInfo(text); }
    public static void Debug(String text) { WriteDebug(text); }
    public static void LogDebug(String text) { WriteDebug(text); }
    public static void Warn(String text) { Warning(text); }
    public static void Error(String text) { LogError(text); }
    // Error with a tag (006's AudioChannelClient, TwoWayAudioDataSender.cs) = LogError with the tag.
    public static void Error(String text, String tag) { LogError(text, tag); }
    public static void Error(Exception ex, String text) { WriteExceptionInfo(ex, text); }
    public static void LogError(Exception ex, String text) { WriteExceptionInfo(ex, text); }
    public static void LogException(Exception ex, String text) { WriteExceptionInfo(ex, text); }
    public static void LogError2(Exception ex, String text, String tag) { WriteExceptionInfo(ex, String.Format("{0} {1}", text, tag)); }
    #endregion
}
