/*
 * Alert event for one zone that carries the zone's name, Id and current count. It is saved by
 * timer and exposed to the HTTP API. Its EventSource GUID matches the one on QueueCountEvent, so
 * both events name the same source.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Gardalor.RealTimeFrameProviding;
using Localization.Strings;

namespace QueueCounter.Common
{
    [EventLocalizedName("Plugins.QueueCounter.QueueCountAlertEventName")]
    [EventTreePath(new[] { "EventTree.Analysers" })]
    [EventSaveable(EventSaveMode.ByTimer, "QueueAlert")]
    [EventIsUsedInHttpApi]
    [Serializable]
    [GardalorSerializable]
    [Guid("D6F631E7-5F67-420A-9103-99E7AC54E723")] 
    [EventSource("35FC4843-AE5F-4954-8C38-B899224ED576")]
    [DistributeEventOnArchiveServer]
    public sealed class QueueCountAlertEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("Plugins.QueueCounter.ZoneNameParamName")]
        public string ZoneName;

        // OptionalField lets standard .NET serialization accept data written without this field,
        // leaving the field at its default.
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("MacroscopSDK.ZoneDefaultName")]
        [EventGuidDescriptionForVideoAnalystZones("35FC4843-AE5F-4954-8C38-B899224ED576")]
        public Guid ZoneId;

        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        [OptionalField]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("Plugins.QueueCounter.CurrentCount")] 
        public readonly int CurrentCount;

        // EventTime comes from the frame time the caller passes in, not from the clock at
        // construction.
        public QueueCountAlertEvent(Guid id, string zoneName, int currentCount, DateTime frameTimeUtc)
        {
            ZoneId = id;
            ZoneName = zoneName;
            CurrentCount = currentCount;
            EventTime = frameTimeUtc;
        }

        // The description reads as the localized comment text, a colon, then the zone name in
        // quotes, for example ...: "Zone 1".
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter) 
            => new Gardalor.Events.EventTextDescription(string.Format("{0}: \"{1}\"", 
                Plugins.QueueCounter.QueueCountAlertEventNameComment,
                ZoneName));
    }
}
