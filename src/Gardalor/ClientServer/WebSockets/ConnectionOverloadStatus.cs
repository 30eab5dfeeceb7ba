namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// How loaded a client's connection is, as the server reports it to the client (the client slows down on
    /// Overloaded and Critical).
    /// </summary>
    public enum ConnectionOverloadStatus
    {
        Normal,
        Overloaded,
        Critical
    }
}
