using System;

namespace Gardalor.ClientServer
{
    /// <summary>A client's request that the server set its clock by the client's computer (SyncTimeRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class SyncTimeRequest : ServerRequest
    {
        public SyncTimeRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }
}
