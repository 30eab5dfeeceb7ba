using Gardalor;

/// <summary>
/// A frame that can tell about itself in a log line: ErrorReporter writes an error about a frame to the frame's own
/// logger, with the frame's description before the message.
/// </summary>
public interface IFrameLog
{
	string GetFormattedLogStr(string info);

	IMcLogger LoggerInstance { get; }
}
