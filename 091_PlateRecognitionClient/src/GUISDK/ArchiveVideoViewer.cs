using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Gardalor;
using Gardalor.GUI;

namespace GUISDK
{
    /// <summary>
    /// The client's archive video viewer (a renderer; plain stand-in): it is moved to a channel's moment and holds its
    /// menu's actions; with no decoding and rendering here it shows no picture, so it has no current frame.
    /// </summary>
    public class ArchiveVideoViewer : UserControl, IDisposable
    {
        public Guid ChannelId { get; private set; }

        public DateTime TimeUtc { get; private set; }

        public List<MenuAction> ContextMenuActions { get; set; } = new List<MenuAction>();

        public void SwitchToChannel(Guid channelId, DateTime timeUtc)
        {
            ChannelId = channelId;
            TimeUtc = timeUtc;
        }

        /// <summary>The full-size frame shown now; null while no frame is shown.</summary>
        public ImageData FindCurrentOriginalFrame() => null;

        public void Dispose()
        {
        }
    }
}
