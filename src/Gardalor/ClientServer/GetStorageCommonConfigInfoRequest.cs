/*
 * Request object carrying server URLs and auth info, passing Guid.Empty as the base request's
 * Guid.
 */
using System;

namespace Gardalor.ClientServer
{
    [Serializable]
    [GardalorSerializable]
    public class GetStorageCommonConfigInfoRequest : SingleObjectRequest
    {
        public GetStorageCommonConfigInfoRequest(ServerUrls serverUrls, AuthInfo authInfo) : base(serverUrls, Guid.Empty, authInfo)
        {
        }
    }
}
