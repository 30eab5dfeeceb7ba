using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor
{
    /// <summary>
    /// What the client hands a plug-in's client side (visualizers, reports, settings controls):
    /// the archive's events, the names of event types, the user's rights and the configuration.
    /// </summary>
    public interface IPluginClientToolSet
    {
        IArchiveEventsReader ArchiveEventsReader { get; }

        IToStringConverter ToStringConverter { get; }

        /// <summary>The client's picture scaler (the video transformers' frames).</summary>
        IImageResizer ImageResizer { get; }

        bool CanUseDatabase { get; }

        bool CanUseReports { get; }

        bool CanAccessEditingAnalystPluginsInClient { get; }

        /// <summary>The configuration as the plug-ins read it.</summary>
        IPluginsConfigReader ConfigReader { get; }

        /// <summary>The client's own screens a plug-in asks for (full screen, archive export).</summary>
        IInteractionController InteractionController { get; }

        /// <summary>A command for the plug-in's analyst on each channel (the server's ProcessPluginCommand): each channel's answer.</summary>
        System.Collections.Generic.Dictionary<System.Guid, object> SendChannelsCommand(System.Guid pluginId, System.Collections.Generic.List<System.Guid> channelIds, object command);

        /// <summary>The channel's events (channel, event, alarm) go to the handler, under the subscriber's id (null: no longer).</summary>
        void SetEventsHandler(System.Guid subscriberId, System.Guid channelId, System.Action<System.Guid, RawEvent, bool> handler);
    }
}
