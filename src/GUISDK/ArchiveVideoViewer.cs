using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Gardalor;
using Gardalor.GUI;

namespace GUISDK
{
    /// <summary>
    /// The client's archive video viewer (a renderer; plain stand-in): it is moved to a channel's moment, holds its
    /// menu's actions and the event to draw over the frame of that moment; with no decoding and rendering here it shows
    /// no picture, so it has no current frame.
    /// </summary>
    public class ArchiveVideoViewer : UserControl, IDisposable
    {
        public Guid ChannelId { get; private set; }

        public DateTime TimeUtc { get; private set; }

        public List<MenuAction> ContextMenuActions { get; set; } = new List<MenuAction>();

        public bool AreSelectedElementsShown { get; private set; }

        /// <summary>The event drawn (or to draw once its frame has come) and its time.</summary>
        public Guid VisualizedEventId { get; private set; }

        public DateTime VisualizedEventTime { get; private set; }

        public bool IsEventFrameWaited { get; private set; }

        /// <summary>The archive viewer it shows the channel's video in (a dossier beside it closes on its DossierClosing).</summary>
        public ArchiveViewer ArcViewer { get; } = new ArchiveViewer();

        public void SwitchToChannel(Guid channelId, DateTime timeUtc)
        {
            ChannelId = channelId;
            MoveToNearestVideoFrame(timeUtc);
        }

        public void MoveToNearestVideoFrame(DateTime timeUtc)
        {
            TimeUtc = timeUtc;
        }

        public void ShowSelectedElements(bool show)
        {
            AreSelectedElementsShown = show;
        }

        public void VisualizeEventImmediate(Guid eventId, DateTime eventTime)
        {
            VisualizedEventId = eventId;
            VisualizedEventTime = eventTime;
            IsEventFrameWaited = false;
        }

        public void VisualizeEventAfterFrameCame(Guid eventId, DateTime eventTime)
        {
            VisualizedEventId = eventId;
            VisualizedEventTime = eventTime;
            IsEventFrameWaited = true;
        }

        /// <summary>The event as the face panels pass it: its type's id and its time.</summary>
        public void VisualizeEventImmediate(Gardalor.RealTimeFrameProviding.RawEvent rawEvent)
        {
            VisualizeEventImmediate(rawEvent.GetType().GUID, rawEvent.EventTime);
        }

        public void VisualizeEventAfterFrameCame(Gardalor.RealTimeFrameProviding.RawEvent rawEvent)
        {
            VisualizeEventAfterFrameCame(rawEvent.GetType().GUID, rawEvent.EventTime);
        }

        /// <summary>The full-size frame shown now; null while no frame is shown.</summary>
        public ImageData FindCurrentOriginalFrame() => null;

        public void Dispose()
        {
        }
    }
}
