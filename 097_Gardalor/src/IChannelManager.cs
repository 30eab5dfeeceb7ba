using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Creates, looks up and removes stream channels by ChannelStreamKey.
/// </summary>
internal interface IChannelManager
{
    IStreamChannel CreateAndAddChannel(SubscriptionParameters subscriptionParameters, IRawFramesProvider rawFrameReader);
    IStreamChannel FindChannel(ChannelStreamKey channelKey);
    void RemoveChannel(ChannelStreamKey channelKey);
}
