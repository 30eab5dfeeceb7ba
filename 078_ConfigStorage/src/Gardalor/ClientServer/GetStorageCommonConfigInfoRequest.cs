using System;

namespace Gardalor.ClientServer
{
    [Serializable]
    public class GetStorageCommonConfigInfoRequest : SingleObjectRequest
    {
        /// <summary>
        /// Passes Guid.Empty as the object id because the request targets server-wide storage
        /// settings, not a single object.
        /// </summary>
        public GetStorageCommonConfigInfoRequest(string serverUrl, AuthInfo authInfo) : base(serverUrl, Guid.Empty, authInfo)
        {
        }
    }
}
