namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// A server message's parts as a web-socket client reads them (WebSocketConnection, AbstractCommandPipe).
    /// </summary>
    public static class CommandResponseExtensions
    {
        public static System.Guid GetRequestId(this CommandResponse response)
        {
            return response.RequestId;
        }

        public static CommandType GetCommandType(this CommandResponse response)
        {
            return response.CommandType;
        }

        public static byte[] Payload(this CommandResponse response)
        {
            return response.Payload;
        }
    }
}
