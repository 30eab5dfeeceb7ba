using System;
using Gardalor.Config;

namespace Gardalor.GUI
{
    /// <summary>
    /// The settings an archive viewer is opened with by a program or plug-in: the channel shown (ChDef, found from
    /// the id given) and what the viewer allows on it.
    /// </summary>
    public abstract class PluginArchiveViewerInitParam : ArchiveViewerInitParams
    {
        protected SecChannel ChDef;

        /// <summary>The channels' configuration the viewer reads the channel's settings from.</summary>
        public IChannelsConfigReader ChannelsConfigReader { get; set; }

        public Guid ChannelId { get; private set; }

        public virtual void SetChannelId(Guid channelId)
        {
            ChannelId = channelId;
        }

        public abstract SecChannel SecChannel { get; }

        public abstract bool IsArchiveDisabled { get; }

        public abstract bool IsScreenshotEnable { get; }

        public abstract bool IsSoundReceivingEnabled { get; }

        public abstract bool ArchiveExportAvailable { get; }

        public abstract string ChannelName { get; }
    }
}
