namespace Gardalor.Network.WebSockets.Dto
{
    /// <summary>
    /// Why a client's command was refused, beside the error's message.
    /// </summary>
    public enum ErrorReason
    {
        None = 0,
        HttpDenied,
        ClientConnectionLimitReachedError,
        UserBlocked,
        AccessForbidden,
    }
}
