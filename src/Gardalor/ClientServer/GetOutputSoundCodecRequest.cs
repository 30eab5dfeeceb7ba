using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request for the sound codec a channel's device takes for playback (the sound sent to the camera);
    /// answered by GetOutputSoundCodecRequestProcessor with one OutputSoundCodec.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class GetOutputSoundCodecRequest : ServerRequest
    {
        public GetOutputSoundCodecRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo)
            : base(serverUrls, channelId, authInfo)
        {
        }
    }
}
