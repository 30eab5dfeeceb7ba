using System;

namespace Gardalor
{
    /// <summary>The client tool set's settings and archive reading in the forms 091's and 004's files call them.</summary>
    public static class PluginClientToolSetSettings
    {
        /// <summary>The plug-in's settings for the channel (common and channel-specific), as the configuration holds them.</summary>
        public static PluginSettings GetPluginSettings(this IPluginClientToolSet toolSet, Guid channelId, Guid pluginId)
        {
            return toolSet.ConfigReader.GetFullPluginSettingsForChannel(pluginId, channelId);
        }

        /// <summary>The reader of the archive's events the client hands its plug-ins (091's archive, export and frame).</summary>
        public static Archiving.IArchiveEventsReader GetArchiveReader(this IPluginClientToolSet toolSet)
        {
            return toolSet.ArchiveEventsReader;
        }

        /// <summary>Lets go of an archive reader that holds anything (091's archive window closing); others hold nothing.</summary>
        public static void Dispose(this Archiving.IArchiveEventsReader reader)
        {
            (reader as IDisposable)?.Dispose();
        }
    }
}
