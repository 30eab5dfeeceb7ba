/*
 * Channel-ID connection that passes its parameters and optional CgiWebClient to the base and
 * reports "ChannelID" as its channel key.
 */
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming
{
    class ChannelIdSource : ChannelIdConnectionBase
    {
        public ChannelIdSource(ConnectionParameters connectionParameters, CgiWebClient encryptionScheme = null) : base(connectionParameters, encryptionScheme) { }
        public override string GetChannelKey() => "ChannelID";
    }
}
