/*
 * Defines a saveable media event that carries one raw frame: its width, height, stride, bits per
 * pixel and pixel bytes, copied field by field from an ImageData.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace HeatMaps.Logic
{
    [Serializable]
    [EventSaveable(EventSaveMode.Media, "HeatMapBackground", EventGenerationFrequency.Period)]
    [System.Runtime.InteropServices.Guid("FD3429DE-17BF-40E6-B30D-B1B04811926A")]
    public class HeatMapBackgroundEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0)]
        public int Width;

        [EventFieldSaveableOrScenariesUsable(1)]
        public int Height;

        [EventFieldSaveableOrScenariesUsable(2)]
        public int Stride;

        [EventFieldSaveableOrScenariesUsable(3)]
        public int BitPerPixel;

        [EventFieldSaveableOrScenariesUsable(4)]
        public byte[] Data;

        public HeatMapBackgroundEvent(ImageData image)
        {
            Width = image.Size.Width;
            Height = image.Size.Height;
            Stride = image.Stride;
            BitPerPixel = image.BitPerPixel;
            // Data shares the ImageData's array reference, so later changes to that buffer also
            // show in this event.
            Data = image.Data;
        }
    }
}
