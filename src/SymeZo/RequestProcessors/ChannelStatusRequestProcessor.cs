using Gardalor.ClientServer;
using Gardalor.Config;

namespace SymeZo.RequestProcessors
{
    /// <summary>The gateway's processors of the channels' status requests ("channelstatus").</summary>
    internal abstract class ChannelStatusRequestProcessor : HttpRequestProcessorBase
    {
        protected ChannelStatusRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
        }
    }
}
