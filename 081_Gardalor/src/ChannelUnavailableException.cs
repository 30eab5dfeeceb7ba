using Gardalor.ClientServer;

/// <summary>
/// Канал не существует или отключён.
/// </summary>
internal sealed class ChannelUnavailableException : RequestProcessorException
{
    /// <summary>
    /// Marks a request for a channel that is missing or disabled.
    /// </summary>
    public ChannelUnavailableException(string message) : base(message)
    {
    }
}
