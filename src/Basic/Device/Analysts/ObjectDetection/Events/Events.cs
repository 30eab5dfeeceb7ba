/*
 * Defines the events raised for the camera's built-in detections of faces, persons, plates and
 * vehicles. Attributes place each event in the device signals branch of the event tree, save it in
 * KeepForever mode under its own name and mark it for the HTTP API. The face, person and plate
 * events carry no data and describe themselves as the localized built-in analyst caption, a period
 * and a localized detection caption. The vehicle event adds one integer field that holds an
 * ObjectDetectionVehicleType value and casts it back to that enum to build its text.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.ObjectDetection.Events
{
    [Serializable]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [GardalorSerializable]
    [EventIsUsedInHttpApi]
    [Guid("9199FF8D-EC86-44B3-A24D-71A228C8E5A5")]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.FaceDetectionEvent")]
    [EventSaveable(EventSaveMode.KeepForever, "CameraFaceDetection")]
    public class CameraBuiltInFaceDetectionEvent : RawEvent
    {
        // Both captions are resolved on every call, and the converter is not used. For example, if
        // the keys resolve to "Camera analyst" and "Face detected", the text is "Camera analyst.
        // Face detected".
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analyticCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var typeCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.FaceDetected");
            return new EventTextDescription(analyticCaption + ". " + typeCaption);
        }
    }

    [Serializable]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [EventIsUsedInHttpApi]
    [EventSaveable(EventSaveMode.KeepForever, "CameraPersonDetection")]
    [GardalorSerializable]
    [Guid("90348270-31DA-44D6-8BE2-9C7CAEBED2ED")]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.PersonDetectionEvent")]
    public class CameraBuiltInPersonDetectionEvent : RawEvent
    {
        // Builds its text the same way as the face event, but the second caption is the
        // person-detected key.
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analyticCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var typeCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PersonDetected");
            return new EventTextDescription(analyticCaption + ". " + typeCaption);
        }
    }

    [Serializable]
    [EventSaveable(EventSaveMode.KeepForever, "CameraPlateDetection")]
    [GardalorSerializable]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [Guid("2EF24383-7C1B-4A04-AEEF-15F66B466020")]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.PlateDetectionEvent")]
    [EventIsUsedInHttpApi]
    public class CameraBuiltInPlateDetectionEvent : RawEvent
    {
        // Builds its text the same way as the face event, but the second caption is the
        // plate-detected key. No plate text is carried; CameraBuiltInPlateRecognitionEvent holds
        // recognition results.
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analyticCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var typeCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateDetected");
            return new EventTextDescription(analyticCaption + ". " + typeCaption);
        }
    }

    [Serializable]
    [EventSaveable(EventSaveMode.KeepForever, "CameraVehicleDetection")]
    [EventIsUsedInHttpApi]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [GardalorSerializable]
    [Guid("93CFB485-566C-44D1-89AB-FA46E06DBB0F")]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.VehicleDetectionEvent")]
    public class CameraBuiltInVehicleDetectionEvent : RawEvent
    {
        // Holds the enum as its underlying int. The enum-description attribute names
        // ObjectDetectionVehicleType as the type used to show it, and the constructor is the only
        // place it is set.
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.VehicleDetectionType")]
        [EventEnumDescriptionForIntField(typeof(ObjectDetectionVehicleType))]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        [EventFieldIsUsedInHttpApi]
        public readonly int VehicleDetectionType;


        // Any int the enum can hold is kept, including values that match no named member.
        public CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType objectType)
        {
            VehicleDetectionType = (int)objectType;
        }

        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analyticCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            // The cast back recovers the enum from the stored number. For a number with no named
            // member, the cast still succeeds, and the resulting caption depends on
            // EnumDescriptionProvider.
            var vehicleTypeCaption = EnumDescriptionProvider.ToTypedString((ObjectDetectionVehicleType)VehicleDetectionType);
            return new EventTextDescription(analyticCaption + ". " + vehicleTypeCaption);
        }
    }
}
