using System;
using System.Collections.Generic;
using Gardalor.Config;

namespace Gardalor
{
    /// <summary>The configuration as the plug-ins read it.</summary>
    public interface IPluginsConfigReader
    {
        /// <summary>Whether the configuration has been received.</summary>
        bool ConfigExists { get; }

        /// <summary>The channel of the given id.</summary>
        SecChannel FindChannel(Guid channelId);

        /// <summary>A plug-in's settings on a channel: its general settings and the channel's own.</summary>
        PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId);

        /// <summary>A plug-in's general settings; null when it has none.</summary>
        object FindGeneralPluginSettings(Guid pluginId);

        /// <summary>The configuration's channels.</summary>
        IEnumerable<SecChannel> GetChannels();

        /// <summary>The configuration's plans.</summary>
        IEnumerable<IPlanDescription> GetPlans();

        /// <summary>The configuration's tree, from its root.</summary>
        ISecObjectDescription RootSecObjectDescription { get; }

        /// <summary>The server a channel is on.</summary>
        Guid GetServerIdByChannel(Guid channelId);

        string GetServerName(Guid serverId);

        /// <summary>The system (the configuration of several servers) a server belongs to.</summary>
        Guid GetSystemIdByServer(Guid serverId);

        string GetSystemName(Guid systemId);
    }
}
