/*
 * Serializable payloads for the heat-map feature: three command classes that each carry one
 * setting (color scheme, scale, show flag) through a read-write property, and four RawEvent
 * subclasses. The background frame and the database dump carry EventSaveable and numbered field
 * attributes that fix the order of their stored fields. The dump is what HeatMapBuilder reads
 * back, with the aggregation period carried as text in Comment. The motion-map event holds
 * compressed map bytes with their size and time, and the on-screen event holds a JPEG copied out
 * of a memory stream.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace HeatMaps.Common
{
    [Serializable]
    [GardalorSerializable]
    public class HeatMapChangeColorSchemeCommand
    {
        private ImageColorScheme _scheme;
        public ImageColorScheme Scheme
        {
            get { return _scheme; }
            set { _scheme = value; }
        }

        public HeatMapChangeColorSchemeCommand(ImageColorScheme scheme)
        {
            _scheme = scheme;
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class HeatMapChangeScaleCommand
    {
        private Scale _scale;

        public Scale Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public HeatMapChangeScaleCommand(Scale scale)
        {
            _scale = scale;
        }
    }
    
    [Serializable]
    [GardalorSerializable]
    public class HeatMapChangeShowCommand
    {
        private bool _show;

        public bool Show
        {
            get { return _show; }
            set { _show = value; }
        }

        public HeatMapChangeShowCommand(bool show)
        {
            _show = show;
        }
    }

    /// <summary>
    /// This Guid is the same value HeatMapImageProvider keeps in bckEventTypeId.
    /// </summary>
    [Serializable]
    [EventSaveable(
        EventSaveMode.Never,
        "HeatMapBackground",
        EventGenerationFrequency.Middle)]
    [Guid("FD3429DE-17BF-40E6-B30D-B1B04811926A")]
    [GardalorSerializable]
    public class HeatMapBackgroundEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0, false)]
        public int Width;
        [EventFieldSaveableOrScenariesUsable(1, false)]
        public int Height;
        [EventFieldSaveableOrScenariesUsable(2, false)]
        public int Stride;
        [EventFieldSaveableOrScenariesUsable(3, false)]
        public int BitPerPixel;
        [EventFieldSaveableOrScenariesUsable(4, false)]
        public byte[] Data;
        /// <summary>
        /// Copies the image's size, stride and bits per pixel, and keeps a reference to the same
        /// Data array.
        /// </summary>
        public HeatMapBackgroundEvent(ImageData image)
        {
            Width = image.Width;
            Height = image.Height;
            Stride = image.Stride;
            BitPerPixel = image.BitsPerPixel;
            Data = image.Data;
        }
    }
    
    [Serializable]
    [EventSaveable(
        EventSaveMode.Never,
        "HeatMapDb",
        EventGenerationFrequency.Middle)]
    [Guid("0CE8C85E-1ABE-4687-B075-2DDE61F164F7")]
    [GardalorSerializable]
    public class HeatMapDbDumpEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0, false)]
        public byte[] SerializedAggregator;
        [EventFieldSaveableOrScenariesUsable(1, false)]
        public int Width;
        [EventFieldSaveableOrScenariesUsable(2, false)]
        public int Height;
        [EventFieldSaveableOrScenariesUsable(3, false)]
        public int HourNum;
        [EventFieldSaveableOrScenariesUsable(4, false)]
        public int DayOfWeek;

        public HeatMapDbDumpEvent(MotionActivity<byte> serializedAggregator)
        {
            // Field is stored as is, and HeatMapBuilder reads it back as a Width by Height grid
            // indexed row by row.
            SerializedAggregator = serializedAggregator.Field;
            Width = serializedAggregator.Width;
            Height = serializedAggregator.Height;
            // HourNum (0 to 23) and DayOfWeek (0 for Sunday to 6 for Saturday) come from the local
            // clock when the event is built, not from the aggregated data.
            HourNum = DateTime.Now.Hour;
            DayOfWeek = (int) DateTime.Now.DayOfWeek;
            // Period is stored as text in the inherited Comment. HeatMapBuilder parses it with
            // Convert.ToInt32 and refuses Time normalization when it is null.
            Comment = serializedAggregator.Period.ToString();
        }
    }

    [Serializable]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(false, true)]
    [Guid("3BF22D27-D437-4C3B-B324-2584030AC19E")]
    public class HeatMapProcessMotionMapEvent : RawEvent
    {
        public HeatMapProcessMotionMapEvent(byte[] compressedMotionObjectMapBytes, int height, int width, DateTime timeStamp)
        {
            CompressedMotionObjectMapBytes = compressedMotionObjectMapBytes;
            Height = height;
            Width = width;
            TimeStamp = timeStamp;
        }

        public byte[] CompressedMotionObjectMapBytes { get; }

        public int Height { get; }

        public int Width { get; }

        /// <summary>
        /// Unlike the other members, TimeStamp can be changed after construction.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }
    [Serializable]
    [GardalorSerializable]
    [Guid("4A8D32D0-6B30-402B-96AF-7C669B7EB858")]
    public class HeatMapShowOnScreenEvent : RawEvent
    {
        public HeatMapShowOnScreenEvent(System.IO.MemoryStream jpgImageMemoryStream)
        {
            jpgImageMemoryStream.Position = 0;
            var length = (int)jpgImageMemoryStream.Length;
            JpgImage = new byte[length];
            // GetBuffer can be longer than the written data, so only Length bytes are copied. The
            // cast to int limits the image to int.MaxValue bytes.
            Array.Copy(jpgImageMemoryStream.GetBuffer(), 0, JpgImage, 0, length);
        }

        public byte[] JpgImage { get; set; }
    }
}
