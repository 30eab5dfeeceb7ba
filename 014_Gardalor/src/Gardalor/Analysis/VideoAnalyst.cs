using System;
using System.Collections.Generic;
using Gardalor.Action_;
using Gardalor.Archiving;

namespace Gardalor.Analysis
{
    /// <summary>
    /// A video analyst a plug-in brings (IPluginHost.RegisterAnalyst), known by its type's GUID. The server makes one
    /// for each channel it is attached to (SecChannel.AnalyticModules): the channel's analyser initializes it with the
    /// channel's id, the tools of the server and its settings, hands it each decoded picture it analyses with the
    /// motion found on it, and disposes it when the channel's analysis ends. The events the analyst raises
    /// (GenerateEvent) become the channel's events. A client's command for it reaches it through ProcessCommand.
    /// </summary>
    public abstract class VideoAnalyst
    {
        /// <summary>Raises an event on the channel (set by the channel's analyser before Initialize).</summary>
        public GenerateEventDelegate GenerateEvent;

        /// <summary>The analyst's own motion detector takes the channel's place (a tracker that finds motion itself).</summary>
        public Action<ZoneDetectorBase> ReplaceMotionDetector;

        /// <summary>The role of this server for the channel the analyst runs on.</summary>
        protected ServerRole ServerRoleForChannel;

        public abstract void Initialize(Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment environment);

        /// <summary>One decoded picture of the channel, with the motion found on it (null when none was looked for).</summary>
        public abstract void ProcessFrame(ImageData imageData, MotionMap motionMap, BackgroundImage backgroundImage);

        /// <summary>A command for the analyst (a client's, or an event sent back to it); its answer, none by default.</summary>
        public virtual object ProcessCommand(object command)
        {
            return null;
        }

        /// <summary>What the analyst tells a client's settings editor of itself (AdditionalPluginInfoRequest); none by default.</summary>
        public virtual object GetAdditionalInfo()
        {
            return null;
        }

        /// <summary>Releases what the analyst holds; it gets no picture after it.</summary>
        public virtual void Dispose()
        {
        }

        /// <summary>One analyst may serve several channels.</summary>
        public virtual bool AllowsMultipleChannels
        {
            get { return false; }
        }

        /// <summary>The analyst looks at the background picture handed with each frame.</summary>
        public virtual bool NeedBackgroundImage
        {
            get { return true; }
        }

        /// <summary>The client shows the analyst's own settings form (ShowSettings).</summary>
        public virtual bool HasOwnSettingsForm
        {
            get { return false; }
        }

        /// <summary>The analyst's settings as the configuration's REST API shows them (JSON): its channel settings by default.</summary>
        public virtual string ConvertToJsonSettings(PluginSettings settings, IJsonConverter jsonConverter)
        {
            return jsonConverter.SerializeObj(settings.channelSpecificSettings ?? new object());
        }

        /// <summary>
        /// The settings a REST request's JSON sets, over the current ones: by default the channel settings read again,
        /// in their own type, from the JSON (an analyst with no channel settings keeps none).
        /// </summary>
        public virtual PluginSettings ConvertJsonSettingsToPluginSettings(string json, PluginSettings settings, IJsonConverter jsonConverter)
        {
            if (settings.channelSpecificSettings != null)
                settings.channelSpecificSettings = Newtonsoft.Json.JsonConvert.DeserializeObject(json, settings.channelSpecificSettings.GetType());
            return settings;
        }

        /// <summary>The client's settings editor of the analyst; the settings are kept as they are by default.</summary>
        public virtual PluginSettings ShowSettings(Guid channelId, ISettingsHost settingsHost, PluginSettings settings)
        {
            return settings;
        }
    }

    /// <summary>What the server gives an analyst to work with: the archive's events.</summary>
    public interface IPluginAnalystToolSet
    {
        IArchiveEventsReader ArchiveEventsReader { get; }

        /// <summary>The configuration's channels.</summary>
        IPluginsConfigReader ConfigReader { get; }

        /// <summary>Scales pictures for the analysts that track by image (none on this server).</summary>
        IImageResizer ImageResizer { get; }
    }

    /// <summary>Where the client's settings editors of the plug-ins are shown.</summary>
    public interface ISettingsHost
    {
        /// <summary>The client's common configuration (a CommonConfig).</summary>
        object CommonConfig { get; }

        /// <summary>The channel's live pictures go to the handler while the settings editor is open.</summary>
        void SetFramesHandler(OnFrameReceivedHandler handler);

        /// <summary>The address of the channel's server.</summary>
        string ServerUrl { get; }

        /// <summary>The plug-in's state on the channel's server, as its analyst reports it (null: no answer).</summary>
        object GetAdditionalInfoFromServer();

        /// <summary>The analyst's answer on the channel's server to the request (a command of the plug-in; null: its state, as above).</summary>
        object GetAdditionalInfoFromServer(object request);

        /// <summary>Where the channel stands in the configuration: its root (the groups and channels the editors list).</summary>
        ChannelSettingsInfo GetChannelSettingsInfo();
    }

    /// <summary>A live picture of the channel: its size, row length, pixel format and bytes.</summary>
    public delegate void OnFrameReceivedHandler(int width, int height, int stride, int format, byte[] data, int dataLength);
}

namespace Gardalor.Action_
{
    /// <summary>Raises an event on the channel; an alarm when isAlarm.</summary>
    public delegate void GenerateEventDelegate(Gardalor.RealTimeFrameProviding.RawEvent rawEvent, bool isAlarm = false);
}

namespace Gardalor
{
    /// <summary>A plug-in's settings on the channel it runs on, as the server hands them to an analyst.</summary>
    public class PluginEnvironment
    {
        public PluginSettings pluginSettings;

        public PluginChannelSettings channelSettings;
    }

    /// <summary>What an analyst is told of its channel: the motion detection zones and this server's role for it.</summary>
    public class PluginChannelSettings
    {
        public List<Gardalor.Analysis.MDZone> mdZones = new List<Gardalor.Analysis.MDZone>();

        public ServerRole ServerRole;

        /// <summary>The channel's camera perspective (the configuration has none: null).</summary>
        public object perspectiveSettings;
    }

    /// <summary>
    /// A server's role for a channel: it analyses the channel itself (Local), or it is the video analytics server of
    /// another (Central), which only passes its analysts' raw results on to the channel's own server.
    /// </summary>
    public enum ServerRole
    {
        Local,
        Central
    }

    /// <summary>The plug-in (its analyst or event processor) has settings the client can edit.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginHasSettingsAttribute : Attribute
    {
    }

    /// <summary>The localization key of the plug-in's name as the client shows it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginGUILocalizedNameAttribute : Attribute
    {
        public PluginGUILocalizedNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
