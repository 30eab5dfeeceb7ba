using System;

namespace Gardalor
{
    /// <summary>The client tool set's settings reading in the form 091's and 004's visualizers call it.</summary>
    public static class PluginClientToolSetSettings
    {
        /// <summary>The plug-in's settings for the channel (common and channel-specific), as the configuration holds them.</summary>
        public static PluginSettings GetPluginSettings(this IPluginClientToolSet toolSet, Guid channelId, Guid pluginId)
        {
            return toolSet.ConfigReader.GetFullPluginSettingsForChannel(pluginId, channelId);
        }
    }
}
