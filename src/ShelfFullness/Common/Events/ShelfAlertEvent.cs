/*
 * Event for a shelf zone that carries the zone id, zone name and fullness percent. Its attributes
 * declare it saveable as an event or alarm once per change, usable in the HTTP API, placed under
 * the analysers branch of the event tree and given a localized name. GetDescription turns the name
 * and percent into one localized line of text.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;

namespace ShelfFullness.Common.Events
{
    [DistributeEventOnArchiveServer(true, false)]
    [EventIsUsedInHttpApi]
    [EventSaveable(EventSaveMode.EventOrAlarm, "ShelfAlert", EventGenerationFrequency.PerChange)]
    [EventSource("4DB4D1D7-1F67-440F-9ED2-182C78184105")]
    [EventTreePath("EventTree.Analysers")]
    [EventLocalizedName("Plugins.ShelfFullness.ShelfAlertEventName")]
    [GardalorSerializable]
    [Guid("AF4D0D43-6D3A-443A-B4E1-86DFCCF206A7")]
    [Serializable]
    public sealed class ShelfAlertEvent : RawEvent
    {
        /// <summary>
        /// The first argument of each EventFieldSaveableOrScenariesUsable gives the three fields
        /// the order 0, 1, 2, and this field's zone attribute reuses the EventSource Guid.
        /// </summary>
        [EventGuidDescriptionForVideoAnalystZones("4DB4D1D7-1F67-440F-9ED2-182C78184105")]
        [EventFieldLocalizedName("MacroscopSDK.ZoneDefaultName")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        public readonly Guid ZoneId;
        
        [EventFieldLocalizedName("Plugins.ShelfFullness.ShelfName")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        public readonly string ZoneName;
        
        [EventFieldLocalizedName("Plugins.ShelfFullness.Fullness")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        public readonly int FullnessPercent;

        /// <summary>
        /// EventTime comes from the caller rather than the clock, so the event keeps whatever time
        /// is passed in.
        /// </summary>
        public ShelfAlertEvent(Guid zoneId, string zoneName, int fullnessPercent, DateTime eventTime)
        {
            ZoneId = zoneId;
            ZoneName = zoneName;
            FullnessPercent = fullnessPercent;
            EventTime = eventTime;
        }

        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // Example: zone "A1" at 15 percent gives the localized empty-shelf label, then ": A1.
            // ", then the localized fullness label and ": 15%".
            return new EventTextDescription($"{Strings.Plugins.ShelfFullness.ShelfIsEmpty}: {ZoneName}. {Strings.Plugins.ShelfFullness.Fullness}: {FullnessPercent}%");
        }
    }
}
