/*
 * Finds the raw frames provider for a channel: the server's real-time camera channel, or null.
 * FindRawFramesProvider reads the channel's full config through the reader given to the
 * constructor and takes its channel definition. It then requires that the channel is not disabled,
 * has its proxy enabled and is known to the static ServerContext. Each static helper wraps a
 * single property read or call, so the override itself holds only the order of the checks.
 */
using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

class ChannelFramesProviderFinder : FrameProviderFinderBase
{
    private readonly IChannelsConfigReader _channelsConfigReader;

    public ChannelFramesProviderFinder(IChannelsConfigReader channelsConfigReader)
    {
        // Rejecting a null reader here lets FindRawFramesProvider use it without its own check.
        if (channelsConfigReader == null) throw CreateArgumentNullException(Module.ac("Error1"));

        _channelsConfigReader = channelsConfigReader;
    }

    public override IRawFramesProvider FindRawFramesProvider(Guid channelId)
    {
        var config = FindChannelConfig(_channelsConfigReader, channelId);
        var chConfig = config == null ? null : GetChannelDefinition(config);

        // The checks run left to right, so ServerContext is asked only after the config checks
        // pass, and any failure gives null rather than an exception.
        if (chConfig == null || IsChannelDisabled(chConfig) || !IsProxyEnabled(chConfig) || !HasRealTimeCamera(channelId))
            return null;

        return GetRealTimeCameraChannel(channelId);
    }

    internal static ArgumentNullException CreateArgumentNullException(string paramName)
    {
        return new ArgumentNullException(paramName);
    }

    internal static ChannelFullConfig FindChannelConfig(IChannelsConfigReader reader, Guid channelId)
    {
        return reader.FindChannelConfig(channelId);
    }

    internal static SecChannel GetChannelDefinition(ChannelFullConfig config)
    {
        return config.ChDef;
    }

    internal static bool IsChannelDisabled(SecChannel channel)
    {
        return channel.IsDisabled;
    }

    internal static bool IsProxyEnabled(SecChannel channel)
    {
        return channel.IsProxyEnabled;
    }

    internal static bool HasRealTimeCamera(Guid channelId)
    {
        return ServerContext.HasServerChannel(channelId);
    }

    internal static RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
    {
        return ServerContext.GetServerRealTimeCameraChannel(channelId);
    }
}
