/*
 * Real-time event that carries a heat-map JPEG as a byte array.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace HeatMaps
{
    [Serializable, Guid("4A8D32D0-6B30-402B-96AF-7C669B7EB858")]
    public class HeatMapShowOnScreenEvent : RawEvent
    {
        public HeatMapShowOnScreenEvent(MemoryStream jpgImageMemoryStream)
        {
            // Copies only Length bytes, because GetBuffer may return a larger backing array. The
            // stream must expose its buffer, otherwise GetBuffer throws.
            jpgImageMemoryStream.Position = 0;
            var length = (int)jpgImageMemoryStream.Length;
            JpgImage = new byte[length];
            Buffer.BlockCopy(jpgImageMemoryStream.GetBuffer(), 0, JpgImage, 0, length);
        }

        public byte[] JpgImage { get; set; }
    }
}
