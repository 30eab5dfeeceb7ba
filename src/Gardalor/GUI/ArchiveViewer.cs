using System;
using System.Windows.Controls;

namespace Gardalor.GUI
{
    /// <summary>Where an archive viewer learns which stretches of a channel's archive hold video; its callers only pass it on.</summary>
    public interface IArchiveIntervalsProvider
    {
    }

    /// <summary>What an archive viewer (ArchiveViewer) is set up with.</summary>
    public class ArchiveViewerInitParams
    {
        public IArchiveIntervalsProvider ArchiveIntervalsProvider { get; set; }
    }

    /// <summary>A video viewer's settings, applied after it is set up (ArchiveViewer.ApplySettings).</summary>
    public class VideoViewerSettings
    {
    }

    /// <summary>
    /// The client's archive video viewer (a renderer; plain stand-in): it is set up, given its settings and moved to a
    /// channel's moment; with no decoding and rendering here it shows no picture.
    /// </summary>
    public partial class ArchiveViewer : UserControl, IDisposable
    {
        public ArchiveViewerInitParams InitParams { get; private set; }

        public VideoViewerSettings Settings { get; private set; }

        public Guid ChannelId { get; private set; }

        public DateTime TimeUtc { get; private set; }

        /// <summary>Raised when the viewer's user closes the dossier shown beside the video (the renderer's close button; none here).</summary>
        public event Action DossierClosing;

        public void Initialize(ArchiveViewerInitParams initParams)
        {
            InitParams = initParams;
        }

        public void ApplySettings(VideoViewerSettings settings)
        {
            Settings = settings;
        }

        public void GoToChannel(Guid channelId, DateTime timeUtc)
        {
            ChannelId = channelId;
            TimeUtc = timeUtc;
        }

        public void Dispose()
        {
            ChannelId = Guid.Empty;
        }
    }
}
