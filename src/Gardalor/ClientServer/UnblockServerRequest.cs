using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request that a locked server (too many restarts in a row) be unblocked and restarted
    /// (UnblockServerRequestProcessor).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class UnblockServerRequest : ServerRequest
    {
        public UnblockServerRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }
}
