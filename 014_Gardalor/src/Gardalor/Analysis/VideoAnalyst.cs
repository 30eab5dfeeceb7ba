using System;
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

        public abstract void Initialize(Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment environment);

        /// <summary>One decoded picture of the channel, with the motion found on it (null when none was looked for).</summary>
        public abstract void ProcessFrame(ImageData imageData, MotionMap motionMap, BackgroundImage backgroundImage);

        /// <summary>A command for the analyst (a client's, or an event sent back to it); its answer, none by default.</summary>
        public virtual object ProcessCommand(object command)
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

        /// <summary>The client shows the analyst's own settings form (ShowSettings).</summary>
        public virtual bool HasOwnSettingsForm
        {
            get { return false; }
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
    }

    /// <summary>Where the client's settings editors of the plug-ins are shown.</summary>
    public interface ISettingsHost
    {
        /// <summary>The channel's live pictures go to the handler while the settings editor is open.</summary>
        void SetFramesHandler(OnFrameReceivedHandler handler);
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

        /// <summary>What the channel itself sets for its analysts.</summary>
        public PluginChannelSettings channelSettings = new PluginChannelSettings();
    }

    /// <summary>A channel's own settings for its analysts: its camera's perspective (none set by the configuration: null).</summary>
    public class PluginChannelSettings
    {
        public object perspectiveSettings;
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
