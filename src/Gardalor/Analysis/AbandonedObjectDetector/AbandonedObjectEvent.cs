/*
 * Event types for the abandoned-object detector. The warning and alert events share a base that
 * copies the bounding rectangle and alert id from an AbandonedObjectRecord and takes the zone id
 * separately. The alert event also builds a text description from the zone name, and the delete
 * event carries only an object id.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;

namespace Gardalor.Analysis.AbandonedObjectDetector
{
    [Serializable]
    public class AbandonedObjectBaseEvent : RectContainingEvent
    {
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(4, false)]
        public Guid AlertId;

        [EventGuidDescriptionForVideoAnalystZones("EDF48EE0-55B0-75C0-93A0-98E739AA6124")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("MacroscopSDK.ZoneDefaultName")]
        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        public Guid ZoneId;

       
        /// <summary>
        /// The zone comes from the argument, not from the record's ZoneId field. A null record
        /// throws NullReferenceException.
        /// </summary>
        public AbandonedObjectBaseEvent(AbandonedObjectRecord abanObj, Guid zoneId)
        {
            Rect = abanObj.BoundingRect;
            AlertId = abanObj.AlertId;
            ZoneId = zoneId;
        }
    }

    [Serializable]
    [EventNotUseInScenarios]
    [Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB")]
    public class AbandonedObjectWarningEvent : AbandonedObjectBaseEvent
    {
        public AbandonedObjectWarningEvent(AbandonedObjectRecord abanObj, Guid zoneId)
                : base(abanObj, zoneId) { }
    }

    [Serializable]
    [EventLocalizedName("Plugins.AbandonedObjectDetector.AbandonedObjectAlertEventName")]
    [Guid("D99A411F-D0A6-42C4-B320-3C2DD0AA0829")]
    [EventTreePath(new string[] { "EventTree.Analysers" })]
    [EventIsUsedInHttpApi]
    [EventSaveable(EventSaveMode.Both, "AbandonedObject", EventGenerationFrequency.Rare)]
    public class AbandonedObjectAlertEvent : AbandonedObjectBaseEvent
    {
        public AbandonedObjectAlertEvent(AbandonedObjectRecord abanObj, Guid zoneId)
           : base(abanObj, zoneId) { }
        
        // Looks the zone name up through the converter and falls back to the localized not-found
        // text when the id can't be resolved. Example: a zone resolved as Hall gives the alert
        // comment followed by ": \"Hall\"".
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            string zoneName;
            if (!converter.TryConvertToVideoAnalystZoneNameWithPredifiendChannelId(ZoneId, out zoneName))
            {
                zoneName = Strings.UnifiedLog.UnfindedZoneName;
            }
            return new EventTextDescription(String.Format("{0}: \"{1}\"",
                    Strings.Plugins.AbandonedObjectDetector.AbandonedObjectAlertEventComment, zoneName));
        }
    };

    [Serializable]
    [EventNotUseInScenarios]
    [Guid("04FAB4A0-504D-4485-890F-E99E2F3A085D")]
    public class AbandonedObjectDeleteEvent : RawEvent
    {
        public Guid AbanObjId;

        public AbandonedObjectDeleteEvent(Guid id)
        {
            AbanObjId = id;
        }
    };
}
