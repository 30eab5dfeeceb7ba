using CalraTec;

/// <summary>
/// A filter decides which log messages are passed on.
/// </summary>
internal interface IMessageFilter
{
    /// <summary>
    /// Check if the message fits certain criteria
    /// </summary>
    /// <param name="message">Message to check</param>
    /// <returns>True if message satisfies (will pass), false otherwise (will be skipped)</returns>
    bool VerifyMessage(LogMessage message);
}
