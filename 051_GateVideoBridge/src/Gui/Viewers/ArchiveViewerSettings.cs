namespace Gardalor.GUI
{
    /// <summary>
    /// What an archive viewer reads a channel's archive intervals and frames through (051's WindowPresenterService makes
    /// one for its archive window): the client's archive receivers' fabric and the configuration readers; user null is
    /// the client's current user, as ArchiveFramesReceiverFabric.GetFramesReceiver takes it.
    /// </summary>
    public class ArchiveIntervalsAndFramesReceiver
    {
        public ArchiveIntervalsAndFramesReceiver(ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
            Gardalor.Config.IChannelsConfigReader channelsConfigReader, Gardalor.Config.IMultiServerConfigReader multiServerConfigReader,
            Gardalor.Config.User user)
        {
            ArchiveFramesReceiverFabric = archiveFramesReceiverFabric;
            ChannelsConfigReader = channelsConfigReader;
            MultiServerConfigReader = multiServerConfigReader;
            User = user;
        }

        public ArchiveFramesReceiverFabric ArchiveFramesReceiverFabric { get; private set; }

        public Gardalor.Config.IChannelsConfigReader ChannelsConfigReader { get; private set; }

        public Gardalor.Config.IMultiServerConfigReader MultiServerConfigReader { get; private set; }

        public Gardalor.Config.User User { get; private set; }
    }

    /// <summary>An archive viewer's settings: where it reads the archive from.</summary>
    public class ArchiveViewerSettings : VideoViewerSettings
    {
        public ArchiveViewerSettings(ArchiveIntervalsAndFramesReceiver framesReceiver)
        {
            FramesReceiver = framesReceiver;
        }

        public ArchiveIntervalsAndFramesReceiver FramesReceiver { get; private set; }
    }
}
