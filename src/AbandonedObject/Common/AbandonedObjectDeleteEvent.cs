/*
 * A raw event carrying only an object Id, one of three event types the plugin registers with the
 * host. Unlike the warning and alert events, it holds no zone, rectangle or time.
 */
namespace AbandonedObject.Common
{
    using System;

    using Gardalor.RealTimeFrameProviding;

    [Gardalor.RealTimeFrameProviding.EventNotUseInScenarios]
    [System.Runtime.InteropServices.GuidAttribute("04FAB4A0-504D-4485-890F-E99E2F3A0851")]
    [DistributeEventOnArchiveServer(true, false)]
    [Serializable]
    [GardalorSerializable]
    public class AbandonedObjectDeleteEvent : RawEvent
    {
        public Guid ObjectId;

        public AbandonedObjectDeleteEvent(Guid objectId)
        {
            ObjectId = objectId;
        }
    }
}
