using System;
using System.Collections.Generic;

namespace Gardalor.Analysis
{
    /// <summary>
    /// The client's side of a video analyst (IPluginHost.RegisterAnalystClient), known by its type's GUID, the analyst's:
    /// the editor of the analyst's settings on a channel, a copy of them, and the zones they name.
    /// </summary>
    public interface IVideoAnalystClient
    {
        /// <summary>Shows the settings editor of the channel; the edited settings, or the given ones when cancelled.</summary>
        PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService,
            IPluginClientToolSet pluginClientToolSet);

        object GetChannelSpecificSettingsCopy(object channelSpecificSettings);

        /// <summary>The editor needs the channel's decoded frames.</summary>
        bool NeedFrameDecodingService();

        /// <summary>The zones the settings name (the events' zone names).</summary>
        List<VideoAnalystZone> GetZones(object channelSpecificSettings);
    }

    /// <summary>A zone of an analyst's settings: its id and name.</summary>
    [Serializable]
    public class VideoAnalystZone
    {
        public VideoAnalystZone(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>Marks a class as an analyst's client side.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalystClientAttribute : Attribute
    {
    }
}
