/*
 * Alarm event from the camera's built-in tracking detector. It extends the intrusion detection
 * event, passing the normalized area points to it, and adds the event kind, object type, subtype,
 * object id and source name. The enum values are kept as int fields so that the field attributes
 * can expose them for saving and the HTTP API. GetDescription casts them back to build one
 * localized text line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;

namespace Basic.Device.Analysts.TrackingMetadata
{
    /// <summary>
    /// События, обнаруженные встренным в камеру детектором
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [Guid("A772CD49-19CA-4BAA-A73D-A93535BE5ECE")]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.TrackingAlarmEvent")]
    [EventSaveable(EventSaveMode.Date | EventSaveMode.Camera, "TrackingAlarm")]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    public class CameraBuiltInTrackingAlarmEvent : CameraBuiltInIntrusionDetectionEvent
    {
        /// <summary>
        /// The area points go to the base constructor; the three enums are stored as ints, and
        /// GetDescription later casts them back.
        /// </summary>
        public CameraBuiltInTrackingAlarmEvent(int objectId, TrackingEventType eventType, 
            TrackingObjectType objectType, TrackingObjectSubType objectSubType, 
            string sourceName, List<PointF> areaNormalizedPoints)
            : base(areaNormalizedPoints)
        {
            EventType = (int)eventType;
            ObjectType = (int)objectType;
            ObjectSubType = (int)objectSubType;
            ObjectId = objectId;
            SourceName = sourceName;
        }

        /// <inheritdoc />
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string header = "Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst".ToLocalizedString();
            string objType = "Plugins.Cameras.Analysts.Events.ObjectType".ToLocalizedString();
            string objSubType = "Plugins.Cameras.Analysts.Events.ObjectSubType".ToLocalizedString();
            string srcName = "Plugins.Cameras.Analysts.Events.TrackingSourceName".ToLocalizedString();

            string eventTypeString = ((TrackingEventType)EventType).EnumDescriptionOrValueAsString();

            string objectTypeString = ((TrackingObjectType)ObjectType).EnumDescriptionOrValueAsString();

            string objectSubTypeString = ((TrackingObjectSubType)ObjectSubType).EnumDescriptionOrValueAsString();
            // For TrackingObjectSubType.None the subtype part and its trailing ". " are left out,
            // so the text reads "header. event. objType: type. srcName: name"; any other subtype
            // adds "objSubType: subtype. " before the source label.
            string objectSubTypeSnippet = ObjectSubType == (int) TrackingObjectSubType.None
                ? string.Empty
                : $@"{objSubType}: {objectSubTypeString}. ";

            // SourceName is inserted as it is; a null leaves the text ending right after the
            // source label and colon.
            return new Gardalor.Events.EventTextDescription(
                $@"{header}. {eventTypeString}. {objType}: {objectTypeString}. {objectSubTypeSnippet}{srcName}: {SourceName}");
        }

        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.EventType")]
        [EventEnumDescriptionForIntField(typeof(TrackingEventType))]
        [EventFieldSaveableOrScenariesUsable(2, false, true)]
        [EventFieldIsUsedInHttpApi]
        public int EventType;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(3, false, true)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.ObjectType")]
        [EventEnumDescriptionForIntField(typeof(TrackingObjectType))]
        public int ObjectType;

        [EventEnumDescriptionForIntField(typeof(TrackingObjectSubType))]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.ObjectSubType")]
        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        [EventFieldIsUsedInHttpApi]
        public int ObjectSubType;

        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.SourceName")]
        public string SourceName;

        /// <summary>
        /// Unlike the four fields above, it carries no event field attributes, so none of their
        /// save, localization or HTTP API markings apply to it.
        /// </summary>
        public int ObjectId;
    }
}
