/*
 * Carries one frame's list of IIndexWithInfo items in a serializable RawEvent, together with the
 * frame timestamp and a Guid. The constructor stores the passed list itself, not a copy. It also
 * sets the inherited EventTime from a separate argument, so EventTime and FrameTimeStamp can hold
 * different times.
 */
namespace FaceRecognition.Events
{
     using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;
    using Server.Engine;


    [GardalorSerializable]
    [Guid("2B54B814-2095-4721-9B33-14EBF930C45D")]
    [DistributeEventOnArchiveServer(false, true)]
    [Serializable]
    public class FaceDetectedIndexiesNotifyEvent : RawEvent
    {
        public FaceDetectedIndexiesNotifyEvent(
            List<IIndexWithInfo> processedIndexies,
            DateTime frameTimeStamp,
            Guid id,
            DateTime eventTime)
        {
            ProcessedIndexies = processedIndexies;
            FrameTimeStamp = frameTimeStamp;
            Id = id;
            EventTime = eventTime;
        }

        public List<IIndexWithInfo> ProcessedIndexies { get; }

        public DateTime FrameTimeStamp { get; }

        public Guid Id { get; }
    }
}
