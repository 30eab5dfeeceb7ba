using System;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// A client's web-socket connection as its command processors use it.
    /// </summary>
    public interface ConnectionController
    {
        Guid GetClientId();

        AuthInfo GetAuthInfo();

        Task SendResponseAsync(CommandResponse response);

        Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription);
    }
}
