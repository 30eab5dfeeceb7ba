/*
 * Defines the alert event for an abandoned object, which the plugin registers with the host. Its
 * attributes mark it for saving, for the HTTP API and for the ONVIF topic shown. GetDescription
 * builds the text from the alert comment and the zone name, which the converter resolves from
 * ZoneId.
 */
namespace AbandonedObject.Common
{
    using System;

    using Gardalor.Events;
    using Gardalor.RealTimeFrameProviding;

    using static Localization.Strings.Plugins;

    using Guid = System.Guid;

    [Serializable]
    [GardalorSerializable]
    [EventSourceAttribute("EDF48EE0-55B0-75C0-93A0-98E739AA6124")]
    [EventSaveable(EventSaveMode.OnGeneration, "AbandonedObject", EventGenerationFrequency.Medium)]
    [EventIsUsedInHttpApiAttribute]
    [EventIsUsedInOnvif("tns1:VideoAnalytics/AbandonedObjectDetected")]
    [System.Runtime.InteropServices.GuidAttribute("D99A411F-D0A6-42C4-B320-3C2DD0AA0821")]
    [EventLocalizedNameAttribute("Plugins.AbandonedObject.AbandonedObjectEventName")]
    [EventTreePathAttribute("EventTree.Analysers")]
    [DistributeEventOnArchiveServer(true, false)]
    public class AbandonedObjectAlertEvent : AbandonedObjectEvent
    {

        public AbandonedObjectAlertEvent(Guid id, Guid zoneId, System.Windows.Rect rect, System.DateTime appearanceTime)
            : base(id, zoneId, rect, appearanceTime)
        {
        }

        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            string zoneName;

            // When the converter cannot resolve ZoneId, the localized UnfindedZoneName text takes
            // its place, so a description is always produced.
            if(!converter.TryConvertToVideoAnalystZoneNameWithPredifiendChannelId(ZoneId, out zoneName))
            {
                zoneName = Localization.Strings.UnifiedLog.UnfindedZoneName;
            }

            // For a zone named Zone 1, the result is the alert comment, a colon, a space and Zone
            // 1 in double quotes.
            return new EventTextDescription(string.Format("{0}: \"{1}\"", AbandonedObjectDetector.AbandonedObjectAlertEventComment, zoneName));
        }
    }
}
