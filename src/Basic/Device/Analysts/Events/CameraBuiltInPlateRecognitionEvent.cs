/*
 * Event raised for a licence plate recognized by a camera's built-in analytics. It carries the
 * plate text, direction, image, country, lane and optional speed, violation, colour, type and
 * confidence. Violation, colour and type are each stored twice: as a resource key and as the text
 * translated from it when the event is built. GetDescription assembles a localized one-line
 * summary from translated labels, the mapped direction and country, and an additional-info tail.
 * Zero numbers and empty resources are left out of that tail.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.JmfDevices.UpnpWebService.Events;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;

namespace Basic.Device.Analysts.Events
{
    [Serializable]
    [GardalorSerializable]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionEvent")]
    [EventTreePath(new[] { "EventTree.Device", "EventTree.Signals" })]
    [Guid(EventGuidStr)]
    [EventIsUsedInHttpApi]
    [EventSaveable(EventSaveMode.Always, "CameraBuiltInPlateRecognition")]
    public class CameraBuiltInPlateRecognitionEvent : RawEvent
    {
        // Built from the same constant as the Guid attribute, so the runtime identifier and the
        // type attribute cannot diverge.
        public static readonly Guid EventGuid = new Guid(EventGuidStr);
        private const string EventGuidStr = "57ACFC1E-7420-4E4C-9B4F-EEBD1950E2E8";

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(0, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionPlateText")]
        public readonly string PlateText;

        [EventFieldSaveableOrScenariesUsable(1, false)]
        [EventFieldIsUsedInHttpApi]
        public readonly string Direction;

        [EventFieldSaveableOrScenariesUsable(2, false, false)]
        [EventFieldIsUsedInHttpApi]
        public readonly byte[] PlateImage;

        [EventFieldSaveableOrScenariesUsable(3, false)]
        [EventFieldIsUsedInHttpApi]
        public readonly string Country;

        [EventFieldSaveableOrScenariesUsable(4, false)]
        [EventFieldIsUsedInHttpApi]
        public readonly int LaneNumber;


        [EventFieldSaveableOrScenariesUsable(5, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionSpeed")]
        [EventFieldIsUsedInHttpApi]
        public readonly int Speed;

        // Violation and VehicleColor are excluded from standard serialization; their resource-key
        // fields still hold the keys they were translated from.
        [NonSerialized]
        [EventFieldSaveableOrScenariesUsable(6, false, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionViolation")]
        [EventFieldIsUsedInHttpApi]
        public readonly string Violation;

        [EventFieldSaveableOrScenariesUsable(7, false)]
        public readonly string ViolationResource;

        [EventFieldSaveableOrScenariesUsable(8, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionRecognitionConfidenceLevel")]
        [EventFieldIsUsedInHttpApi]
        public readonly int RecognitionConfidenceLevel;

        [NonSerialized]
        [EventFieldSaveableOrScenariesUsable(9, false, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleColor")]
        [EventFieldIsUsedInHttpApi]
        public readonly string VehicleColor;

        [EventFieldSaveableOrScenariesUsable(10, false)]
        public readonly string VehicleColorResource;

        [EventFieldSaveableOrScenariesUsable(11, false, false)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleType")]
        [EventFieldIsUsedInHttpApi]
        public readonly string VehicleType;
          
        [EventFieldSaveableOrScenariesUsable(12, false)]
        public readonly string VehicleTypeResource;

        // Chains to the basic constructor for the core fields, then translates each resource key.
        // An empty key, including the defaults, leaves the translated field empty.
        public CameraBuiltInPlateRecognitionEvent(string plateText, string direction, byte[] plateImage, string country, int laneNumber, DateTime eventDateTimeUtc, int speed = 0, string violationResource = "", int confidenceLevel = 0, string colorResource = "", string vehicleTypeResource = "")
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



        
        public CameraBuiltInPlateRecognitionEvent(string plateText, string direction, byte[] plateImage, string country, int laneNumber, DateTime eventDateTimeUtc)
        {
            PlateText = plateText;
            Direction = direction;
            PlateImage = plateImage;
            Country = country;
            LaneNumber = laneNumber;

            // The plate text doubles as the event comment, and the supplied UTC time becomes the
            // event time.
            Comment = plateText;
            EventTime = eventDateTimeUtc;
        }


        // Format yields "Source. Name: Plate. DirectionLabel: direction. LaneLabel: lane.
        // CountryLabel: country " followed directly by the tail. For plate A123, lane 2 and speed
        // 60 with nothing else set, it ends "...: 2. CountryLabel: country SpeedLabel: 60. ".
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            const string eventSource = "Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst";
            var detectorResult = LocalizationHelper.Translate(eventSource);

            const string eventName = "Plugins.Cameras.Analysts.Events.PlateRecognitionPerformed";
            var eventNameStr = LocalizationHelper.Translate(eventName);

            const string f4 = "Plugins.Cameras.Analysts.Events.PlateRecognitionDirection";
            var f4Str = LocalizationHelper.Translate(f4);

            const string f5 = "Plugins.Cameras.Analysts.Events.PlateRecognitionLaneNumber";
            var f5Str = LocalizationHelper.Translate(f5);

            const string f6 = "Plugins.Cameras.Analysts.Events.PlateRecognitionCountry";
            var f6Str = LocalizationHelper.Translate(f6);

            var countryStr = GetLocalizedCountry();

            var direction = GetLocalizedDirection();

            var additionalInfo = GetAdditionalString();

            var comment = string.Format("{0}. {1}: {2}. {3}: {4}. {5}: {6}. {7}: {8} {9}",
                detectorResult, eventNameStr, PlateText,
                f4Str, direction,
                f5Str, LaneNumber,
                f6Str, countryStr,
                additionalInfo
                );
            return new EventTextDescription(comment);
        }

        // The comparisons are case-sensitive. Any value other than the three known words forms a
        // per-value key, e.g. "left" becomes
        // "Plugins.Cameras.Analysts.PlateRecognitionFields.Direction.left", which is then
        // translated.
        public string GetLocalizedDirection()
        {
            if (Direction == "forward")
            {
                const string f4Forward = "Plugins.Cameras.Analysts.Events.PlateRecognitionDirectionForward";
                return LocalizationHelper.Translate(f4Forward);
            }

            if (Direction == "backward")
            {
                const string f4Backward = "Plugins.Cameras.Analysts.Events.PlateRecognitionDirectionBackward";
                return LocalizationHelper.Translate(f4Backward);
            }

            if (Direction == "unknown")
            {
                const string f4Unknown = "Plugins.Cameras.Analysts.Events.PlateRecognitionUnknown";
                return LocalizationHelper.Translate(f4Unknown);
            }

            var f4Value = string.Format("Plugins.Cameras.Analysts.PlateRecognitionFields.Direction.{0}", Direction);
            return LocalizationHelper.Translate(f4Value);
        }

        public string GetLocalizedCountry()
        {
            // Only the exact code "NON" is replaced by the localized "unknown"; any other country
            // code is returned untranslated.
            if (Country == "NON")
            {
                const string f3Unknown = "Plugins.Cameras.Analysts.Events.PlateRecognitionUnknown";
                return LocalizationHelper.Translate(f3Unknown);
            }

            return Country;
        }

        public string GetAdditionalString()
        {
            var violationStr = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionViolation", ViolationResource);

            var colorStr = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleColor", VehicleColorResource);

            var typeStr = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionVehicleType", VehicleTypeResource);

            var speedStr = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionSpeed", Speed);

            var confidenceStr = GetAdditionalFieldString("Plugins.Cameras.Analysts.Events.PlateRecognitionRecognitionConfidenceLevel", RecognitionConfidenceLevel);

            // The output order (violation, speed, colour, type, confidence) differs from the order
            // the parts are computed in. Each present part ends with ". ".
            return string.Format("{0}{1}{2}{3}{4}", violationStr, speedStr, colorStr, typeStr, confidenceStr);
        }

        private static string GetAdditionalFieldString(string fieldName, string valueResourse)
        {
            var field = LocalizationHelper.Translate(fieldName);
            var value = GetValueFromResource(valueResourse);
            // The part is omitted when the resource key is empty or when its translation comes
            // back empty.
            return value == string.Empty ? string.Empty : string.Format("{0}: {1}. ", field, value);
        }

        private static string GetAdditionalFieldString(string fieldName, int value)
        {
            var field = LocalizationHelper.Translate(fieldName);
            // Zero means absent, so a speed or confidence of 0 never appears. Speed 60 gives
            // "SpeedLabel: 60. ".
            return value == 0 ? string.Empty : string.Format("{0}: {1}. ", field, value);
        }

        private static string GetValueFromResource(string resource)
        {
            // Only an exactly empty key skips translation; every other key is passed to
            // LocalizationHelper.Translate.
            return resource == string.Empty ? string.Empty : LocalizationHelper.Translate(resource);
        }
    }
}
