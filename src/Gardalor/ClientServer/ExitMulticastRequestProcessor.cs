/*
 * Removes a client's subscription from the multicast server for one channel stream, identified by
 * channel id and stream type. When the video input is missing or is not a MulticastServer, it does
 * nothing.
 */
namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = false, NeedSameVersion = false)]
    public class ExitMulticastRequestProcessor : RequestProcessor<ExitMulticastRequest>
    {
        public override string ToString()
        {
            return @"ExitMulticastRequestProcessor";
        }

        protected override void ProcessRequestInternal(ExitMulticastRequest request)
        {
            if (ServerContext.GetVideoIn() == null)
                return;

            if (!(ServerContext.GetVideoIn() is MulticastServer multicastServer))
                return;

            var key = new ChannelStreamKey(request.ChannelId, request.StreamType);
            multicastServer.ReleaseSubscriber(key, request.ClientId);
        }
    }
}
