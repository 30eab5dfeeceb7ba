using System;
using System.Collections.Generic;

namespace Gardalor.ClientServer
{
    /// <summary>A client's request for the stream sizes of this server's running cameras (CameraStreamsInfoRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class CameraStreamsInfoRequest : ServerRequest
    {
        public CameraStreamsInfoRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }

    /// <summary>The answer to a CameraStreamsInfoRequest: one entry for each enabled camera the server runs.</summary>
    public class CameraStreamsInfoRequestResponse
    {
        public CameraStreamsInfoRequestResponse(List<CameraStreamsInfo> camerasStreamsInfo)
        {
            CamerasStreamsInfo = camerasStreamsInfo;
        }

        public List<CameraStreamsInfo> CamerasStreamsInfo { get; private set; }
    }
}
