/*
 * Describes an alarm raised when a face's measured temperature is reported, carrying that
 * temperature and the face rectangle. The constructor fills every field, and GetDescription turns
 * the temperature into the event's localized text. FaceDetectedNotifyEvent has a constructor that
 * builds from this alarm and copies its time and rectangle fields, so those fields feed the face
 * event as well.
 */
namespace FaceRecognition.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.Events;
    using Gardalor.RealTimeFrameProviding;
    using Localization;


    /// <summary>
    /// Определялась температура лица.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    [Guid("0ED0D3D9-69F3-424F-B364-410BAC21D0BC")]
    [EventLocalizedName("FaceRecognitionPlugin.DetectedAlarmTemperatureFace")]
    [EventTreePath("EventTree.Analysers")]
    [EventSaveable(EventSaveMode.OnlyContinuousSaving, "FaceHighTemperatureAlarm")]
    [DistributeEventOnArchiveServer]
    [EventSource("F5F3730A-715B-402D-A660-EAAE2832A613")]
    public class FaceHighTemperatureAlarm : RawEvent
    {
        /// <summary>
        /// The field order numbers give the position in the saved record.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        public double TemperatureDegreesCelsius;

        /// <summary>
        /// The rectangle fields follow the temperature at positions 1 to 4, and
        /// FaceDetectedNotifyEvent reads them by these names, so renaming them also affects that
        /// constructor.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(1)]
        public double FaceLeft;

        [EventFieldSaveableOrScenariesUsable(2)]
        public double FaceTop;

        [EventFieldSaveableOrScenariesUsable(3)]
        public double FaceWidth;

        [EventFieldSaveableOrScenariesUsable(4)]
        public double FaceHeight;

        /// <summary>
        /// No range check is made here. The temperature and rectangle are stored exactly as given.
        /// </summary>
        public FaceHighTemperatureAlarm(
            DateTime eventTime,
            double temperatureDegreesCelsius,
            double faceLeft,
            double faceTop,
            double faceWidth,
            double faceHeight)
        {
            // EventTime is inherited from RawEvent, and the face event built from this alarm
            // copies it.
            EventTime = eventTime;
            TemperatureDegreesCelsius = temperatureDegreesCelsius;
            FaceLeft = faceLeft;
            FaceTop = faceTop;
            FaceWidth = faceWidth;
            FaceHeight = faceHeight;
        }

        /// <summary>
        /// The text is the localized alarm name, a colon, then the temperature. For example, 38.26
        /// gives "name: 38.3 °C".
        /// </summary>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // The format 00.0 pads to two integer digits and one decimal, so 36.64 prints as
            // "36.6" and 5.0 as "05.0".
            return new EventTextDescription(
                $"{Localization.Strings.FaceRecognitionPlugin.DetectedAlarmTemperatureFace}: {TemperatureDegreesCelsius:00.0} °C");
        }
    }
}
