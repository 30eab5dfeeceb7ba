/*
 * Event that reports a zone's fullness percent at a frame time. Unlike the alert event, its
 * attributes declare it always saved and kept out of scenarios, and it has no zone name or
 * description override.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace ShelfFullness.Common.Events
{
    [DistributeEventOnArchiveServer(true, false)]
    [EventIsUsedInHttpApi]
    [EventNotUseInScenarios]
    [EventSaveable(EventSaveMode.AlwaysSave, "ShelfState", EventGenerationFrequency.PerChange)]
    [EventSource("4DB4D1D7-1F67-440F-9ED2-182C78184105")]
    [EventTreePath("EventTree.Analysers")]
    [EventLocalizedName("Plugins.ShelfFullness.ShelfStateEventName")]
    [GardalorSerializable]
    [Guid("6C093AB6-FC8A-4FA2-99C8-FBBDD320044B")]
    [Serializable]
    public sealed class ShelfStateEvent : RawEvent
    {
        /// <summary>
        /// The first EventFieldSaveableOrScenariesUsable argument orders the fields 0 and 1; both
        /// pass false and omit the third argument the alert event gives.
        /// </summary>
        [EventFieldLocalizedName("MacroscopSDK.ZoneDefaultName")]
        [EventGuidDescriptionForVideoAnalystZones("4DB4D1D7-1F67-440F-9ED2-182C78184105")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(0, false)]
        public readonly Guid ZoneId;
        
        [EventFieldLocalizedName("Plugins.ShelfFullness.Fullness")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(1, false)]
        public readonly int FullnessPercent;

        /// <summary>
        /// The frameTimeUtc parameter becomes EventTime, so the event is stamped with the caller's
        /// frame time.
        /// </summary>
        public ShelfStateEvent(Guid id, int fullnessPercent, DateTime frameTimeUtc)
        {
            ZoneId = id;
            FullnessPercent = fullnessPercent;
            EventTime = frameTimeUtc;
        }
    }
}
