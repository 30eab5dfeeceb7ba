using System;

namespace Gardalor.ClientServer.ClientSession
{
    /// <summary>
    /// A client's session is still alive (ClientSessionKeepAliveRequestProcessor): the server refreshes the client's
    /// connection with the user it works as; answered with no data.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ClientSessionKeepAliveRequest : CommandRequest
    {
        public ClientSessionKeepAliveRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }
}
