/*
 * Looks up a channel's configuration by id and returns its definition through the out parameter;
 * when no configuration is found it returns false and the definition stays null.
 */
using Gardalor.Config;

internal static class ChannelsConfigReaderExtensions
{
    public static bool TryGetChannelDefinition(this IChannelsConfigReader channelsConfigReader, System.Guid channelId, out SecChannel channelDefinition)
    {
        channelDefinition = null;

        var channelConfig = channelsConfigReader.FindChannelConfig(channelId);
        if (channelConfig == null)
            return false;
        channelDefinition = channelConfig.ChDef;

        return true;
    }
}
