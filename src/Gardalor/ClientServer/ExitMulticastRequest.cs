using System;

namespace Gardalor.ClientServer
{
    /// <summary>A client leaves the multicast stream of a channel (ExitMulticastRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ExitMulticastRequest : CommandRequest
    {
        public ExitMulticastRequest(string serverUrl, Guid channelId, AuthInfo authInfo, StreamTypes streamType, Guid clientId)
            : base(serverUrl, authInfo)
        {
            ChannelId = channelId;
            StreamType = streamType;
            ClientId = clientId;
        }

        public ExitMulticastRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo, StreamTypes streamType, Guid clientId)
            : this(serverUrls.LocalUrl, channelId, authInfo, streamType, clientId)
        {
            SetServerUrls(serverUrls);
        }

        public Guid ChannelId { get; private set; }

        public StreamTypes StreamType { get; private set; }

        public Guid ClientId { get; private set; }
    }
}
