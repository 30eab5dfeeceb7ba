/*
 * Picks a channel for an RTSP request by number when one is given and by Guid otherwise, the same
 * precedence TryFindChannel uses, but without rejecting disabled channels.
 */
using Gardalor;
using Gardalor.ClientServer.Rtsp.NetRequestsHandling;
using Gardalor.Config;
using Gardalor.Interfaces;


internal class ChannelResolver
{
    public static IChannelDescription ResolveChannel(RtspRequestParams rtspQueryParams, IChannelRepository rtspServerConfigsProvider)
    {
        if (rtspQueryParams.ChannelNum == null)
        {
            return rtspServerConfigsProvider.FindChannelDescription(rtspQueryParams.ChannelId);
        }
        return rtspServerConfigsProvider.FindChannelDescription(rtspQueryParams.ChannelNum.Value);
    }
}
