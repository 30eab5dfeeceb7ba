namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// Why a web socket was closed: the standard close codes (as <c>System.Net.WebSockets.WebSocketCloseStatus</c>) and
    /// the signal server's own code for a cloud account it refused.
    /// </summary>
    public enum WebSocketCloseStatusExtension
    {
        NormalClosure = 1000,
        EndpointUnavailable = 1001,
        ProtocolError = 1002,
        InvalidMessageType = 1003,
        Empty = 1005,
        InvalidPayloadData = 1007,
        PolicyViolation = 1008,
        MessageTooBig = 1009,
        MandatoryExtension = 1010,
        InternalServerError = 1011,

        // SignalServerConnection: the signal server refused the cloud account (the first private-use code).
        InvalidCloudUserCredentials = 4000
    }
}
