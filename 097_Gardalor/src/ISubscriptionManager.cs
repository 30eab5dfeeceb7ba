/*
 * Manages channels as IChannelRegistry objects. It creates and adds one from subscription
 * parameters and a raw-frame provider, and gets or removes one by ChannelHandle.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using CommonTools.Threading;
using Gardalor.Config;
using CommonTools;

internal interface ISubscriptionManager
{
    IChannelRegistry CreateAndAddChannel(SubscriptionParameters subscriptionParameters,
        Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFrameReader);

    IChannelRegistry GetChannel(ChannelHandle subscriberId);
    void RemoveChannel(ChannelHandle subscriberId);
}
