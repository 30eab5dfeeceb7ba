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
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _channelsConfigReader = channelsConfigReader;
            _multiServerConfigReader = multiServerConfigReader;
            _user = user;
        }

        private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly Gardalor.Config.IChannelsConfigReader _channelsConfigReader;
        private readonly Gardalor.Config.IMultiServerConfigReader _multiServerConfigReader;
        private readonly Gardalor.Config.User _user;
    }

    /// <summary>An archive viewer's settings: where it reads the archive from.</summary>
    public partial class ArchiveViewerSettings : VideoViewerSettings
    {
        public ArchiveViewerSettings(ArchiveIntervalsAndFramesReceiver framesReceiver)
        {
            _framesReceiver = framesReceiver;
        }

        private readonly ArchiveIntervalsAndFramesReceiver _framesReceiver;
    }
}
