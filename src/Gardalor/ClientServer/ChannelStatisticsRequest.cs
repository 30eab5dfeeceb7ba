using System;

namespace Gardalor.ClientServer
{
    /// <summary>A client's request for the stream statistics of one channel (ChannelStatisticRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ChannelStatisticsRequest : ServerRequest
    {
        public ChannelStatisticsRequest(string serverUrl, Guid channelId, AuthInfo authInfo)
            : base(new ServerUrls(serverUrl), channelId, authInfo)
        {
        }
    }
}
