/*
 * Event raised for a safety-gear violation of a tracked object. It carries the object's rect, the
 * alert zone id, and the alert and violation types stored as ints. GetDescription builds readable
 * text from these values: it looks up the zone name through the converter, falling back to a
 * localized placeholder, and localizes both enum values through their Description keys.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Events;
using CommonTools.Algorithms.Tracking;
using Localization.Strings;

namespace HardHatDetection.Common.Events
{
    [Serializable]
    [GardalorSerializable]
    [EventIsUsedInHttpApi]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("AC4507D5-3F91-43B2-BD43-7832E7A984AD")]
    [Guid("0339CBA3-05E3-449E-B24A-A7B1ABE51837")]
    [EventLocalizedName("Plugins.HardHatDetection.ViolationTitle")]
    [EventTreePath("EventTree.Analysers")]
    [EventSaveable(EventSaveMode.RawEvent, nameof(HardHatDetection),
        EventGenerationFrequency.OncePerCameraFrame)]
    public sealed class HardHatDetectionAlertEvent : RectContainingEvent
    {
        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        [EventGuidDescriptionForVideoAnalystZones("AC4507D5-3F91-43B2-BD43-7832E7A984AD")]
        [EventFieldLocalizedName("UnifiedLog.AlarmEventInfoTypeName")]
        public Guid AlertZoneId;

        [OptionalField]
        [EventFieldSaveableOrScenariesUsable(6, false, true)]
        [EventFieldLocalizedName("Plugins.HardHatDetection.ViolationType")]
        [EventEnumDescriptionForIntField(typeof(ViolationType))]
        public int ViolationType;

        [OptionalField]
        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        [EventFieldLocalizedName("Plugins.HardHatDetection.AlertType")]
        [EventEnumDescriptionForIntField(typeof(AlertZoneTypeShort))]
        public int AlertType;

        public HardHatDetectionAlertEvent(Rect objRect, Guid alertZoneId, AlertZoneType alertType, ViolationType violationType)
        {
            Rect = objRect;
            AlertZoneId = alertZoneId;
            AlertType = (int)alertType;
            ViolationType = (int)violationType;
        }

        /// <summary>
        /// Example: a NoHardHat violation in a zone named "Gate" gives "&lt;translated
        /// NoHardhat&gt;. &lt;translated alert type&gt;: "Gate"".
        /// </summary>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            string alertZoneName;
            if (!converter.TryConvertToVideoAnalystZoneNameWithPredifiendChannelId(AlertZoneId, out alertZoneName))
            {
                alertZoneName = UnifiedLog.UnfindedZoneName;
            }
            var alertType = ((AlertZoneType) AlertType).GetLocalizedDescription();
            var violationType = ((ViolationType)ViolationType).GetLocalizedDescription();
            return new EventTextDescription($"{violationType}. {alertType}: \"{alertZoneName}\"");
        }
    }

    /// <summary>
    /// Two-value enum whose Description keys label the integer AlertType field (0 and 1) in event
    /// metadata.
    /// </summary>
    public enum AlertZoneTypeShort
    {
        [Description("Common.Tracker.TrackerUtils.DescriptionLineIntersection")]
        LineIntersection,
        [Description("Common.Tracker.TrackerUtils.DescriptionMovingInZone")]
        MovingInZone
    }
}
