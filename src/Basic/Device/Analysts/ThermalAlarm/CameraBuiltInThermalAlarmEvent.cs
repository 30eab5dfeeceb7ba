/*
 * Carries a thermal alarm from a camera's built-in analytics: a temperature reading and the alarm
 * zone where it was detected. The constructor copies the temperature and splits a WPF Rect into
 * four read-only doubles. GetDescription builds localized text from these fields, adding the
 * temperature only when it is positive. Attributes on the class and fields mark the event and its
 * values for the HTTP API, localization and saving.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.ThermalAlarm
{
    [Serializable]
    [GardalorSerializable]
    [Guid("CB5E718F-7B57-4F36-8D9D-E7239C5269C3")]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.ThermalAlarmEvent")]
    [EventSaveable(EventSaveMode.Date | EventSaveMode.Camera, "camerathermalalarm")]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    public class CameraBuiltInThermalAlarmEvent : RawEvent
    {

        /// <inheritdoc />
        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string header = "Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst".ToLocalizedString();
            string highTemperatureDetected = "Plugins.Cameras.Analysts.Events.HighTemperatureDetected".ToLocalizedString();

            // Zero or negative temperature counts as no reading: only "high temperature detected"
            // is shown.
            if (Temperature < double.Epsilon)
            {
                return new Gardalor.Events.EventTextDescription($@"{header}. {highTemperatureDetected}");
            }
            else
            {
                // A NaN temperature also reaches this branch, because NaN < double.Epsilon is
                // false. Example: 45.26 gives "header. high. actual 45.3°", with each word
                // replaced by its localized string.
                string actualTemperature = "Plugins.Cameras.Analysts.Events.ActualTemperature".ToLocalizedString();
                // N1 gives one decimal place in the current culture. Example: 45.26 shows as
                // "45.3°".
                string actualTemperatureExplanation = string.Format("{0}. {1} {2:N1}°", highTemperatureDetected, actualTemperature, Temperature);
                return new Gardalor.Events.EventTextDescription($@"{header}. {actualTemperatureExplanation}");
            }
        }


        /// <summary>
        /// The Rect is flattened into four doubles. Only Temperature differs from them in the last
        /// attribute argument.
        /// </summary>
        public CameraBuiltInThermalAlarmEvent(double temperature, System.Windows.Rect rect)
        {
            Temperature = temperature;

            // An empty Rect would store positive infinity in Left and Top and negative infinity in
            // Width and Height.
            AlarmZoneLeft = rect.Left;
            AlarmZoneTop = rect.Top;
            AlarmZoneWidth = rect.Width;
            AlarmZoneHeight = rect.Height;
        }
        /// <summary>
        /// The first attribute argument numbers the saved fields 0 to 4, in declaration order.
        /// </summary>
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.ActualTemperature")]
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(0, false, true)]
        public readonly double Temperature;

        /// <summary>
        /// Left and Top hold the zone's top-left corner, in the units of the Rect passed in.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(1, false, false)]
        [EventFieldIsUsedInHttpApi]
        public readonly double AlarmZoneLeft;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(2, false, false)]
        public readonly double AlarmZoneTop;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(3, false, false)]
        public readonly double AlarmZoneWidth;

        [EventFieldSaveableOrScenariesUsable(4, false, false)]
        [EventFieldIsUsedInHttpApi]
        public readonly double AlarmZoneHeight;
    }

}
