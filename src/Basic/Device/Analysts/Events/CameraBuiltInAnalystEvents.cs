/*
 * Events raised by built-in camera analytics: intrusion detection with area entrance and exit
 * subtypes, and a high-temperature alarm. Each event builds its text as "analyst title. event
 * title" from two LocalizationHelper.Translate calls. Intrusion events store the area polygon as
 * two byte arrays of packed floats, one for X and one for Y. The constructor writes these arrays
 * and GetNormalizedCoordinates reads them back. The thermal event stores the temperature and the
 * alarm rectangle as separate doubles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.Events
{
    /// <summary>Встроенная камерная аналитика: Событие "Вход в зону"</summary>
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraAreaEntranceEvent")]
    [EventSaveable(EventSaveMode.Yes, "CameraAreaEntrance", EventGenerationFrequency.FewTimesPerSecond)]
    [Serializable]
    [GardalorSerializable]
    [Guid("CDDF2325-6964-42AC-8E99-78C43E040158")]
    public class CameraBuiltInAreaEntranceEvent : CameraBuiltInIntrusionDetectionEvent
    {
        /// <summary>Создает экземпляр класса <see cref="CameraBuiltInAreaEntranceEvent"/></summary>
        public CameraBuiltInAreaEntranceEvent(List<PointF> areaNormalizedCoordinates)
            : base(areaNormalizedCoordinates)
        {
        }

        /// <inheritdoc/>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // Entrance and exit differ from the base intrusion event only in the event-title key.
            // Their coordinates are stored by the base constructor.
            var analystTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var eventTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.AreaEntranceDetected");
            var description = string.Format("{0}. {1}", analystTitle, eventTitle);

            return new EventTextDescription(description);
        }
    }

    /// <summary>Встроенная камерная аналитика: Событие "Покинул зону"</summary>
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraAreaExitingEvent")]
    [EventSaveable(EventSaveMode.Yes, "CameraAreaExiting", EventGenerationFrequency.FewTimesPerSecond)]
    [Serializable]
    [GardalorSerializable]
    [Guid("A13BF94A-5519-4D29-AE17-27454272373D")]
    public class CameraBuiltInAreaExitingEvent : CameraBuiltInIntrusionDetectionEvent
    {
        /// <summary>Создает экземпляр класса <see cref="CameraBuiltInAreaExitingEvent"/></summary>
        public CameraBuiltInAreaExitingEvent(List<PointF> areaNormalizedCoordinates)
            : base(areaNormalizedCoordinates)
        {
        }

        /// <inheritdoc/>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            // The result has the same form as entrance, with the exit title after the analyst
            // title.
            var analystTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var eventTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.AreaExitingDetected");
            var description = string.Format("{0}. {1}", analystTitle, eventTitle);

            return new EventTextDescription(description);
        }
    }

    /// <summary>Встроенная камерная аналитика: Событие "Сработка детектора"</summary>
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraIntrusionDetectionEvent")]
    [EventSaveable(EventSaveMode.Yes, "CameraIntrusionDetection", EventGenerationFrequency.FewTimesPerSecond)]
    [Serializable]
    [GardalorSerializable]
    [Guid("5F86E9CE-BAF7-4414-9323-D0FC6CBD49C6")]
    public class CameraBuiltInIntrusionDetectionEvent : RawEvent
    {
        /// <summary>Создает экземпляр класса <see cref="CameraBuiltInIntrusionDetectionEvent"/></summary>
        public CameraBuiltInIntrusionDetectionEvent(
            List<PointF> areaNormalizedCoordinates
        )
        {
            // X and Y are split into parallel arrays so that each one packs into a single byte
            // field. For example, a list of 4 points gives two arrays of 16 bytes each. A null
            // list throws from Select, and an empty list gives empty arrays.
            var normalizedX = areaNormalizedCoordinates.Select(point => point.X).ToArray();
            NormalizedXCoordinates = SerializeCoordinates(normalizedX);
            var normalizedY = areaNormalizedCoordinates.Select(point => point.Y).ToArray();
            NormalizedYCoordinates = SerializeCoordinates(normalizedY);
        }

        /// <inheritdoc/>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analystTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var eventTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.IntrusionDetected");
            var description = string.Format("{0}. {1}", analystTitle, eventTitle);

            return new EventTextDescription(description);
        }

        /// <summary>Возвращает список нормализованных координат области обрамления</summary>
        public List<PointF> GetNormalizedCoordinates()
        {
            // This reads back from the same protected fields, so an entrance or exit instance
            // returns the points passed to its constructor.
            var normalizedX = DeserializeCoordinates(NormalizedXCoordinates);
            var normalizedY = DeserializeCoordinates(NormalizedYCoordinates);
            // Zip pairs X[i] with Y[i] and stops at the shorter array. Because the constructor
            // writes arrays of equal length, the original points come back in their original
            // order.
            var normalizedCoordinates = normalizedX.Zip(normalizedY, (x, y) => new PointF(x, y)).ToList();

            return normalizedCoordinates;
        }

        private static byte[] SerializeCoordinates(float[] coordinates)
        {
            // The byte length is the element count times four. BlockCopy copies the raw bytes of
            // the floats in the machine's byte order, so reading them back needs the same layout.
            var serializedCoordinates = new byte[coordinates.Length * sizeof(float)];
            Buffer.BlockCopy(coordinates, 0, serializedCoordinates, 0, serializedCoordinates.Length);

            return serializedCoordinates;
        }

        private static float[] DeserializeCoordinates(byte[] serializedCoordinates)
        {
            // The length is expected to be a multiple of four, which is what SerializeCoordinates
            // produces. For example, 8 bytes become 2 floats.
            var coordinates = new float[serializedCoordinates.Length / sizeof(float)];
            Buffer.BlockCopy(serializedCoordinates, 0, coordinates, 0, serializedCoordinates.Length);

            return coordinates;
        }

        /// <summary>
        /// These fields are readonly and set only in the constructor. Being protected, they are
        /// shared by the entrance and exit subclasses.
        /// </summary>
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(0, hasClippingException: false)]
        protected readonly byte[] NormalizedXCoordinates;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(1, hasClippingException: false)]
        protected readonly byte[] NormalizedYCoordinates;
    }

    /// <summary>Событие высокой температуры</summary>
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.ThermalAlarmEvent")]
    [EventSaveable(EventSaveMode.Yes, "camerathermalalarm", EventGenerationFrequency.FewTimesPerSecond)]
    [Serializable]
    [GardalorSerializable]
    [Guid("CB5E718F-7B57-4F36-8D9D-E7239C5269C3")]
    public class CameraBuiltInThermalAlarmEvent : RawEvent
    {
        /// <summary>Создает экземпляр класса <see cref="CameraBuiltInThermalAlarmEvent"/></summary>
        public CameraBuiltInThermalAlarmEvent(
            double temperature,
            System.Windows.Rect rect
        )
        {
            // For an empty System.Windows.Rect, Left and Top are positive infinity and Width and
            // Height are negative infinity, and these values are stored as they are.
            Temperature = temperature;
            AlarmZoneLeft = rect.Left;
            AlarmZoneTop = rect.Top;
            AlarmZoneWidth = rect.Width;
            AlarmZoneHeight = rect.Height;
        }

        /// <inheritdoc/>
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var analystTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            var eventTitle = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.HighTemperatureDetected");

            // A value below double.Epsilon means zero or negative, and then the reading is left
            // out. For example, 0 gives "analyst. title", while 36.64 gives "analyst. title. label
            // 36.6°". N1 rounds to one decimal using the current culture's separators.
            if (Temperature < double.Epsilon)
            {
                var description = string.Format("{0}. {1}", analystTitle, eventTitle);

                return new EventTextDescription(description);
            }
            else
            {
                // The reading is added to the event title first, and the analyst prefix is put in
                // front of the result afterwards.
                var temperatureString = LocalizationHelper.Translate("Plugins.Cameras.Analysts.Events.ActualTemperature");
                var eventTitleWithTemperature = string.Format("{0}. {1} {2:N1}°",
                    eventTitle, temperatureString, Temperature);
                var description = string.Format("{0}. {1}", analystTitle, eventTitleWithTemperature);

                return new EventTextDescription(description);
            }
        }

        /// <summary>
        /// Only Temperature passes alwaysSaveEvent: true. The zone fields, with indices 1 to 4,
        /// pass false.
        /// </summary>
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(0, hasClippingException: false, alwaysSaveEvent: true)]
        [EventFieldLocalizedName("Plugins.Cameras.Analysts.Events.ActualTemperature")]
        public readonly double Temperature;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(1, hasClippingException: false, alwaysSaveEvent: false)]
        public readonly double AlarmZoneLeft;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(2, hasClippingException: false, alwaysSaveEvent: false)]
        public readonly double AlarmZoneTop;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(3, hasClippingException: false, alwaysSaveEvent: false)]
        public readonly double AlarmZoneWidth;

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(4, hasClippingException: false, alwaysSaveEvent: false)]
        public readonly double AlarmZoneHeight;
    }
}
