using System;
using System.Windows.Controls;

namespace GUISDK
{
    /// <summary>
    /// A channel's archive video in a plug-in's window (the client's archive player renders it): the channel and time
    /// shown, and the event to draw over the frame of that time.
    /// </summary>
    public class ArchiveVideoViewer : UserControl
    {
        public Guid ChannelId { get; private set; }

        public DateTime FrameTime { get; private set; }

        public bool AreSelectedElementsShown { get; private set; }

        /// <summary>The event drawn (or to draw once its frame has come) and its time.</summary>
        public Guid VisualizedEventId { get; private set; }

        public DateTime VisualizedEventTime { get; private set; }

        public bool IsEventFrameWaited { get; private set; }

        public void SwitchToChannel(Guid channelId, DateTime time)
        {
            ChannelId = channelId;
            MoveToNearestVideoFrame(time);
        }

        public void MoveToNearestVideoFrame(DateTime time)
        {
            FrameTime = time;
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
    }
}
