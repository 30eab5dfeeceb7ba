using Gardalor;

/// <summary>
/// A part of the client that keeps its own log (the info channel): LogService writes its lines to the part's
/// logger, each formatted by the part.
/// </summary>
public interface LoggableBase
{
    IMcLogger Logger { get; }

    string GetFormattedLogStr(string info);
}
