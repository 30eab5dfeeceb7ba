using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// An event as the archive keeps it: the raw event and the channel it came from.
    /// </summary>
    public interface IArchiveEvent
    {
        Guid ChannelId { get; }

        RawEvent RawEvent { get; }

        EventCategories EventCategory { get; }
    }

    /// <summary>
    /// An archived event that also tells who raised it (the unified log lists these).
    /// </summary>
    public interface IArchiveEventWithInitiator : IArchiveEvent
    {
        EventInitiator EventInitiator { get; }
    }
}
