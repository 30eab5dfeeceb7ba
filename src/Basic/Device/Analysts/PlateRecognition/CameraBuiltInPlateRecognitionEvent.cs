/*
 * Carries one plate recognition result from a camera: the plate text, direction, plate image,
 * country and lane, plus optional speed, confidence and three localization resource keys for
 * violation, vehicle color and vehicle type. The longer constructor chains to the shorter one and
 * then resolves each resource key into a localized text field. GetDescription assembles a single
 * line from localized captions, mapped direction and country values, and optional parts that
 * appear only when their key is non-empty or their number is non-zero. Some fields are marked for
 * saving, scenarios and the HTTP API by their attributes.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.PlateRecognition
{
    [Serializable]
    [EventSaveable(EventSaveMode.KeepForever, "CameraBuiltInPlateRecognition")]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionEvent")]
    [Guid("57ACFC1E-7420-4E4C-9B4F-EEBD1950E2E8")]
    [EventIsUsedInHttpApi]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [GardalorSerializable]
    public class CameraBuiltInPlateRecognitionEvent : RawEvent
    {
        // This text is identical to the Guid attribute above, so EventGuid gives code the type's
        // id as a Guid value. The two must be changed together.
        private const string EventId = "57ACFC1E-7420-4E4C-9B4F-EEBD1950E2E8";
        public static readonly Guid EventGuid = new Guid(EventId);

        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionPlateText")]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        public readonly string PlateText;

        [EventFieldSaveableOrScenariesUsable(1, false, true)]
        [EventFieldIsUsedInHttpApi]
        public readonly string Direction;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(2, false, false)]
        public readonly byte[] PlateImage;

        [EventFieldSaveableOrScenariesUsable(3, false, true)]
        [EventFieldIsUsedInHttpApi]
        public readonly string Country;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        public readonly int LaneNumber;

        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionSpeed")]
        [EventFieldIsUsedInHttpApi]
        public readonly int Speed;

        // Marked NonSerialized, so standard serialization skips it and it reads null afterwards.
        // GetAdditionalString does not read it; it resolves ViolationResource again.
        [NonSerialized]
        [EventFieldSaveableOrScenariesUsable(6, false, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionViolation")]
        [EventFieldIsUsedInHttpApi]
        public readonly string Violation;

        [EventFieldSaveableOrScenariesUsable(7, false, true)]
        public readonly string ViolationResource;

        [EventFieldSaveableOrScenariesUsable(8, false, true)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionRecognitionConfidenceLevel")]
        [EventFieldIsUsedInHttpApi]
        public readonly int RecognitionConfidenceLevel;

        // Marked NonSerialized like Violation. It holds the localized form of
        // VehicleColorResource, and GetAdditionalString resolves the resource again instead of
        // reading this field.
        [NonSerialized]
        [EventFieldSaveableOrScenariesUsable(9, false, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleColor")]
        [EventFieldIsUsedInHttpApi]
        public readonly string VehicleColor;

        [EventFieldSaveableOrScenariesUsable(10, false, true)]
        public readonly string VehicleColorResource;

        // Holds the localized form of VehicleTypeResource. Only the longer constructor sets it.
        [EventFieldSaveableOrScenariesUsable(11, false, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleType")]
        [EventFieldIsUsedInHttpApi]
        public readonly string VehicleType;

        [EventFieldSaveableOrScenariesUsable(12, false, true)]
        public readonly string VehicleTypeResource;

        // The chained constructor runs first and sets the core fields, Comment and EventTime. This
        // constructor then stores each resource key raw and its localized text at construction
        // time. An empty key, which is the default, gives an empty text without a lookup. For
        // example, with colorResource "" the fields are VehicleColorResource "" and VehicleColor
        // "".
        public CameraBuiltInPlateRecognitionEvent(
            string plateText,
            string direction,
            byte[] plateImage,
            string country,
            int laneNumber,
            DateTime eventDateTimeUtc,
            int speed = 0,
            string violationResource = "",
            int confidenceLevel = 0,
            string colorResource = "",
            string vehicleTypeResource = "")
        : this(plateText, direction, plateImage, country, laneNumber, eventDateTimeUtc)
        {
            Speed = speed;
            RecognitionConfidenceLevel = confidenceLevel;
            ViolationResource = violationResource;
            Violation = GetValueFromResource(violationResource);
            VehicleColorResource = colorResource;
            VehicleColor = GetValueFromResource(colorResource);
            VehicleTypeResource = vehicleTypeResource;
            VehicleType = GetValueFromResource(vehicleTypeResource);
        }

        // Comment receives the plate text, and EventTime receives the passed UTC time. When this
        // constructor is called directly, Speed and RecognitionConfidenceLevel stay 0 and the
        // resource and localized text fields stay null. GetAdditionalString then returns an empty
        // string.
        public CameraBuiltInPlateRecognitionEvent(
            string plateText,
            string direction,
            byte[] plateImage,
            string country, 
            int laneNumber, 
            DateTime eventDateTimeUtc)
        {
            PlateText = plateText;
            Direction = direction;
            PlateImage = plateImage;
            Country = country;
            LaneNumber = laneNumber;
            Comment = plateText;
            EventTime = eventDateTimeUtc;
        }

        // Example: PlateText "AB123", Direction "forward", LaneNumber 2, Country "NON" and no
        // extras produce "<analyst>. <performed>: AB123. <direction>: <forward>. <lane>: 2.
        // <country>: <unknown> ". The space before {9} is always written, so the text ends with a
        // space when there are no extras.
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analyticCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var typeCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionPerformed");
            var directionCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionDirection");
            var laneNumberCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionLaneNumber");
            var countryCaption = LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionCountry");
            var localizedCountry = GetLocalizedCountry();
            var localizedDirection = GetLocalizedDirection();
            var additionalString = GetAdditionalString();

            return new EventTextDescription(String.Format(
                "{0}. {1}: {2}. {3}: {4}. {5}: {6}. {7}: {8} {9}",
                analyticCaption,
                typeCaption,
                PlateText,
                directionCaption,
                localizedDirection,
                laneNumberCaption,
                LaneNumber,
                countryCaption,
                localizedCountry,
                additionalString));
        }

        // Only the exact lowercase strings "forward", "backward" and "unknown" are mapped, because
        // == is an ordinal, case-sensitive comparison. Any other value, including "Forward" or
        // null, is returned unchanged.
        public string GetLocalizedDirection()
        {
            if (Direction == "forward")
            {
                return LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionDirectionForward");
            }

            if (Direction == "backward")
            {
                return LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionDirectionBackward");
            }

            if (Direction == "unknown")
            {
                return LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionUnknown");
            }

            return Direction;
        }

        // Only the exact code "NON" is replaced with the localized unknown caption. Every other
        // country string, including null, is shown as stored.
        public string GetLocalizedCountry()
        {
            if (Country == "NON")
            {
                return LocalizationProvider.Get("Plugins.Cameras.Analysts.Events.PlateRecognitionUnknown");
            }
            
            return Country;
        }

        // The parts are joined in the order violation, speed, color, type, confidence, which
        // differs from the order they are computed in. Each part is empty or ends in ". ". For
        // example, Speed 80 alone gives "<speed>: 80. ".
        public string GetAdditionalString()
        {
            var violation = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionViolation", ViolationResource);
            var color = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleColor", VehicleColorResource);
            var type = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleType", VehicleTypeResource);
            var speed = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionSpeed", Speed);
            var confidenceLevel = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionRecognitionConfidenceLevel", RecognitionConfidenceLevel);
            return violation + speed + color + type + confidenceLevel;
        }

        // The caption is looked up even when the result is discarded. The value is resolved from
        // the resource key again, not taken from the stored localized field. A null or empty key
        // gives an empty string.
        private static string GetAdditionalFieldString(string fieldName, string valueResource)
        {
            var fieldCaption = LocalizationProvider.Get(fieldName);
            var fieldValue = GetValueFromResource(valueResource);
            return String.IsNullOrEmpty(valueResource) ? String.Empty : fieldCaption + ": " + fieldValue + ". ";
        }

        // Zero counts as absent, so a measured speed or confidence of exactly 0 is never shown.
        // Negative values are shown.
        private static string GetAdditionalFieldString(string fieldName, int fieldValue)
        {
            var fieldCaption = LocalizationProvider.Get(fieldName);
            return fieldValue == 0 ? string.Empty : string.Format("{0}: {1}. ", fieldCaption, fieldValue);
        }

        // Returns an empty string for a null or empty key and otherwise returns the
        // LocalizationProvider text for that key.
        private static string GetValueFromResource(string resource)
        {
            return !String.IsNullOrEmpty(resource) ? LocalizationProvider.Get(resource) : String.Empty;
        }
    }
}
