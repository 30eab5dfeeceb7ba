using System;
using System.Collections.Generic;

/// <summary>
/// Logs a connection's repeated errors (MessengerBotService3's reconnect attempts): an error of one kind is logged
/// once, and again only after the interval (milliseconds) has passed since it was logged; the stack trace only when
/// asked. An error passed with <c>alwaysLog</c> is logged every time.
/// </summary>
internal class ConnectionErrorReporter
{
    private readonly string _loggerName;
    private readonly int _resetIntervalMs;
    private readonly bool _includeStackTraceOnError;
    private readonly Dictionary<string, int> _lastLoggedTicks = new Dictionary<string, int>();
    private readonly object _syncRoot = new object();

    public ConnectionErrorReporter(string loggerName, int resetIntervalMs, bool includeStackTraceOnError)
    {
        _loggerName = loggerName;
        _resetIntervalMs = resetIntervalMs;
        _includeStackTraceOnError = includeStackTraceOnError;
    }

    public void ProcessError(string errorKind, Exception exception, string message, bool alwaysLog)
    {
        lock (_syncRoot)
        {
            var now = Environment.TickCount;
            if (!alwaysLog && _lastLoggedTicks.TryGetValue(errorKind, out var last) && unchecked(now - last) < _resetIntervalMs)
                return;
            _lastLoggedTicks[errorKind] = now;
        }

        var logger = LoggerFactory.GetLogger(_loggerName);
        if (_includeStackTraceOnError)
            logger.LogException(exception, message);
        else
            logger.LogError(message + " " + exception.Message);
    }
}
