/*
 * Reports a queue state from the camera's built-in queue analyst: a QueueLevelType value stored as
 * an int and the number of the queue zone it applies to. Both values are set once by the
 * constructor. GetDescription casts the level back to the enum for its caption and appends the
 * zone number. Attributes mark the event for the event tree, KeepForever saving and the HTTP API.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.QueueMonitoring
{
    [Serializable]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [EventSaveable(EventSaveMode.KeepForever, "CameraQueue")]
    [Gardalor.RealTimeFrameProviding.EventIsUsedInHttpApi]
    [Guid("883CBAB2-02F4-4482-A752-A9AFD33181B8")]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraQueueEvent")]
    public class CameraBuiltInQueueEvent : RawEvent
    {
        // Stored as the int of QueueLevelType. The enum-description attribute names that enum type
        // for showing the value.
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.QueueLevelType")]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [Gardalor.RealTimeFrameProviding.EventEnumDescriptionForIntField(typeof(QueueLevelType))]
        [EventFieldIsUsedInHttpApi]
        public readonly int QueueOverloadLevelType;

        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.QueueNumber")]
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [EventFieldIsUsedInHttpApi]
        public readonly int QueueZone;

        // The level is cast to its underlying int. A value with no named QueueLevelType member is
        // kept as is.
        public CameraBuiltInQueueEvent(QueueLevelType level, int queueZone)
        {
            QueueOverloadLevelType = (int)level;
            QueueZone = queueZone;
        }

        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analyticCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            // For example, if the level caption is "Queue overloaded" and QueueZone is 3, the text
            // is "<analyst>. Queue overloaded 3".
            var levelTypeCaption = EnumDescriptionProvider.ToTypedString((QueueLevelType)QueueOverloadLevelType);
            return new EventTextDescription(
                String.Format("{0}. {1} {2}", analyticCaption, levelTypeCaption, QueueZone));
        }
    }
}
