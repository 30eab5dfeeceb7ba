using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client still takes the multicast stream of a channel (KeepAliveMulticastRequestProcessor): the server keeps
    /// sending it while such requests come.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class KeepAliveMulticastRequest : CommandRequest
    {
        public KeepAliveMulticastRequest(string serverUrl, Guid channelId, AuthInfo authInfo, StreamTypes streamType, Guid clientId)
            : base(serverUrl, authInfo)
        {
            ChannelId = channelId;
            StreamType = streamType;
            ClientId = clientId;
        }

        public Guid ChannelId { get; private set; }

        public StreamTypes StreamType { get; private set; }

        public Guid ClientId { get; private set; }
    }
}
