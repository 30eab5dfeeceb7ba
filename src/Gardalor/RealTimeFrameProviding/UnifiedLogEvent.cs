using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// An entry of the unified log, the one event table every logged event type is also written to: who raised the
    /// event and of which type it was (the unified log's own columns, ArchiveDbConverter's 4 to 7).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.None, "unifiedlog")]
    public class UnifiedLogEvent : RawEvent
    {
        public int InitiatorType { get; set; }

        public Guid InitiatorId { get; set; }

        public string EventName { get; set; }

        public Guid EventTypeId { get; set; }
    }
}
