using System;

namespace Gardalor.ClientServer
{
    /// <summary>The server tells its gateway to apply the system's configuration anew (SetNewConfigRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class GatewayApplyCommonConfigRequest : ServerRequest
    {
        public GatewayApplyCommonConfigRequest(ServerUrls serverUrls, AuthInfo authInfo)
            : base(serverUrls, authInfo)
        {
        }
    }
}
