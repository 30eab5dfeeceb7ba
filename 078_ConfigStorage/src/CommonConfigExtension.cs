using System.Linq;
using Gardalor.Config;
using Gardalor.ConfigProviding;

/// <summary>
/// Checks of a configuration before it is stored or taken into use.
/// </summary>
internal static class CommonConfigExtension
{
    /// <summary>
    /// Every channel must be bound (have its servers in ChannelsBindings); a channel that is not makes the whole
    /// configuration unusable.
    /// </summary>
    public static void CheckChannelBindingsInConfig(this CommonConfig config)
    {
        var unbound = config.ChannelsConfig.SecChannels.FirstOrDefault(channel => !config.ChannelsBindings.ContainsKey(channel.Id));
        if (unbound != null)
            throw new ConfigStorageException($"channel {unbound.Id} ({unbound.Name}) has no bindings to servers");
    }
}
