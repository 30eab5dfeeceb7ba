using System;

namespace Gardalor.ClientServer.FaceRecognitionLicense
{
    /// <summary>Asks the server how many persons the face database may hold under the licence (the most any server's licence allows).</summary>
    [Serializable]
    [GardalorSerializable]
    public class FaceRecognDatabaseSizeRequest : ServerRequest
    {
        public FaceRecognDatabaseSizeRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo)
            : base(serverUrls, channelId, authInfo)
        {
        }
    }
}
