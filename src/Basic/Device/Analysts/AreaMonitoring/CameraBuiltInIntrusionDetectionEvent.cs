/*
 * Intrusion event from a camera's built-in analyst. It also serves as the base for the
 * area-monitoring events, which keep its storage and replace its text. The area's normalized
 * points are split into one X array and one Y array, and each array is stored as the raw bytes of
 * its floats so that it can be saved as a plain field. GetNormalizedCoordinates reverses this by
 * turning each byte array back into floats and pairing them by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.AreaMonitoring
{
    [Serializable]
    [GardalorSerializable]
    [Guid("5F86E9CE-BAF7-4414-9323-D0FC6CBD49C6")]
    [EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraIntrusionDetectionEvent")]
    [EventSaveable(EventSaveMode.ScenariesEnable | EventSaveMode.DataStorage, "CameraIntrusionDetection", EventGenerationFrequency.NotPeriodically)]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
    [EventIsUsedInHttpApi]
    public class CameraBuiltInIntrusionDetectionEvent : RawEvent
    {
        /// <summary>
        /// Each float takes 4 bytes in the machine's byte order. The X and Y arrays are saved under
        /// indexes 0 and 1.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(index: 0, isConversionAvailable: false)]
        [EventFieldIsUsedInHttpApi]
        protected readonly byte[] NormalizedXCoordinates;

        [EventFieldSaveableOrScenariesUsable(index: 1, isConversionAvailable: false)]
        [EventFieldIsUsedInHttpApi]
        protected readonly byte[] NormalizedYCoordinates;

        public CameraBuiltInIntrusionDetectionEvent(List<PointF> areaNormalizedCoordinates)
        {
            // The X values and Y values are taken from the same list in the same order, so both
            // arrays have the same length and element i of each belongs to point i. An empty list
            // gives two empty arrays.
            var x = areaNormalizedCoordinates.Select(point => point.X).ToArray();
            NormalizedXCoordinates = SerializeCoordinates(x);
            var y = areaNormalizedCoordinates.Select(point => point.Y).ToArray();
            NormalizedYCoordinates = SerializeCoordinates(y);
        }

        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            string analystText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            string eventText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.IntrusionDetected");

            return new EventTextDescription(
                analystText + ". " + eventText);
        }

        public List<PointF> GetNormalizedCoordinates()
        {
            var xCoordinates = DeserializeCoordinates(NormalizedXCoordinates);
            var yCoordinates = DeserializeCoordinates(NormalizedYCoordinates);
            // Zip pairs the values by index and stops at the shorter array. Because the
            // constructor writes equal lengths, every point is rebuilt.
            return xCoordinates.Zip(yCoordinates, (x, y) => new PointF(x, y)).ToList();
        }

        private static byte[] SerializeCoordinates(float[] coordinates)
        {
            // Example: 3 points give 12 bytes per array, because BlockCopy copies whole floats
            // byte by byte.
            var serializedCoordinates = new byte[coordinates.Length * 4];
            Buffer.BlockCopy(coordinates, 0, serializedCoordinates, 0, serializedCoordinates.Length);

            return serializedCoordinates;
        }

        private static float[] DeserializeCoordinates(byte[] serializedCoordinates)
        {
            // The float count is the byte length divided by 4. A length that is not a multiple of
            // 4 makes BlockCopy throw, because the float array would hold fewer bytes than it is
            // asked to copy.
            var coordinates = new float[serializedCoordinates.Length / 4];
            Buffer.BlockCopy(serializedCoordinates, 0, coordinates, 0, serializedCoordinates.Length);

            return coordinates;
        }
    }
}
