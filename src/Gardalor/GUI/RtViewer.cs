using System;
using System.Windows.Controls;

namespace Gardalor.GUI
{
    /// <summary>What a live viewer (RtViewer) is set up with; its callers set nothing on it.</summary>
    public class RtViewerInitParams
    {
    }

    /// <summary>
    /// The client's live video viewer (a renderer; plain stand-in): it is set up once, moved to a channel and cleared;
    /// with no decoding and rendering here it shows no picture.
    /// </summary>
    public class RtViewer : UserControl, IDisposable
    {
        public RtViewerInitParams InitParams { get; private set; }

        /// <summary>The channel shown; Guid.Empty when cleared.</summary>
        public Guid ChannelId { get; private set; }

        public void Initialize(RtViewerInitParams initParams)
        {
            InitParams = initParams;
        }

        public void GoToChannel(Guid channelId)
        {
            ChannelId = channelId;
        }

        public void ClearViewer()
        {
            ChannelId = Guid.Empty;
        }

        public void Dispose()
        {
            ClearViewer();
        }
    }
}
