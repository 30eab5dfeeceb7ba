using System;
using Gardalor.IpDevices.Commands;

namespace Gardalor.ClientServer
{
    /// <summary>A client's command to one or more channels (ChannelCommandRequestProcessor runs it on each).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ChannelCommandRequest : CommandRequest
    {
        public ChannelCommandRequest(string serverUrl, ChannelCommand channelCommand, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
            ChannelCommand = channelCommand;
        }

        public ChannelCommandRequest(ServerUrls serverUrls, ChannelCommand channelCommand, AuthInfo authInfo)
            : this(serverUrls.LocalUrl, channelCommand, authInfo)
        {
            SetServerUrls(serverUrls);
        }

        public ChannelCommand ChannelCommand { get; private set; }
    }
}
