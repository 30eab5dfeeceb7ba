using System;
using Gardalor.Config;

namespace Gardalor
{
    /// <summary>The configuration as the plug-ins read it.</summary>
    public interface IPluginsConfigReader
    {
        /// <summary>The channel of the given id.</summary>
        SecChannel FindChannel(Guid channelId);

        /// <summary>A plug-in's settings on a channel: its general settings and the channel's own.</summary>
        PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId);
    }
}
