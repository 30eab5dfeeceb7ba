using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// An event as a channel of events hands it on: the core event and the id of what relayed it
    /// (Guid.Empty for none).
    /// </summary>
    public class NewChannelEventEventArgs : EventArgs
    {
        public CoreEvent ChEvent { get; private set; }

        public Guid SourceId { get; private set; }

        public NewChannelEventEventArgs(CoreEvent chEvent, Guid sourceId)
        {
            ChEvent = chEvent;
            SourceId = sourceId;
        }

        public NewChannelEventEventArgs(CoreEvent chEvent)
            : this(chEvent, Guid.Empty)
        {
        }
    }

    public delegate void NewChannelEventEventHandler(object sender, NewChannelEventEventArgs e);
}
