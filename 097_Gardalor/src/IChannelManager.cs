using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Creates, looks up and removes stream channels by ChannelKey.
/// </summary>
internal interface IChannelManager
{
    IStreamChannel CreateAndAddChannel(SubscriptionParameters subscriptionParameters, IRawFramesProvider rawFrameReader);
    IStreamChannel FindChannel(ChannelKey channelKey);
    void RemoveChannel(ChannelKey channelKey);
}
