using System;

namespace Gardalor.ClientServer
{
    /// <summary>A client's request for this server's settings, its archive drives' statuses refreshed (ServerSettingsRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerSettingsRequest : ServerRequest
    {
        public ServerSettingsRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }
}
