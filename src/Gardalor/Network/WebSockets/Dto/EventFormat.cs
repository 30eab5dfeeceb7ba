namespace Gardalor.Network.WebSockets.Dto
{
    /// <summary>
    /// The form a client subscribed to a camera's events gets them in: the events as the server holds them, or
    /// their transfer objects (DTOs).
    /// </summary>
    public enum EventFormat
    {
        Raw,
        Dto
    }
}
