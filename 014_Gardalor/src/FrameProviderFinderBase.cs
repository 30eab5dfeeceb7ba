using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Finds the provider of a channel's raw frames on this server, for the decoding server to decode from
/// (ChannelFramesProviderFinder looks among the server's real-time channels); null where the channel has none.
/// </summary>
public abstract class FrameProviderFinderBase
{
    public abstract IRawFramesProvider FindRawFramesProvider(Guid channelId);
}
