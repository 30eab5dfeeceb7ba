/*
 * Keeps channels keyed by ChannelKey2: creates one from a DecodingChannel and a raw frames
 * provider, looks it up, or removes it.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal interface IChannelFactory
{
	IChannelSubscriptions CreateAndAddChannel(DecodingChannel subscriptionParameters, IRawFramesProvider rawFrameReader);

	IChannelSubscriptions GetChannel(ChannelKey2 key);

	void RemoveChannel2(ChannelKey2 key);
}
