using System;
using Gardalor;

/// <summary>
/// The errors of one kind of request, written to the log of that name (the Dortevik requests' "DortevikErrors").
/// </summary>
internal sealed class ErrorLogger2
{
    private readonly IMcLogger _logger;

    public ErrorLogger2(string logName, int maxMessages, bool writeDebug)
    {
        _logger = LoggerFactory.GetLogger(logName);
    }

    public void AddMessage(string message, Exception exception, string details, bool isDebug)
    {
        _logger.LogException(exception, string.IsNullOrEmpty(details) ? message : message + " " + details);
    }
}
