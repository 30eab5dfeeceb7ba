/*
 * Parses a marker segment: a 2-byte tag and a 2-byte length, both big-endian, followed by the
 * detection extension header.
 */
using System;

namespace MideDor.DevCon.Vivotek.Models.Vivotek_7xxx_8xxxCam.Detection
{
    public class DetectionMarkerSegment
    {
        public readonly Int32 PacketTag;              //Application Marker number 2 bytes
        public readonly Int32 PayloadLength;                 //Length of following data - 2 bytes
        public readonly DetectionExtensionHeader Extension;

        public DetectionMarkerSegment(byte[] data, Int32 offset, Int32 length)
        {
            // Shift binds tighter than &, so bytes 0xFF 0xE2 give 0xFFE2, which is
            // ApplicationTagValue. The extension gets PayloadLength - 2, so the length includes
            // its own two bytes.
            PacketTag = 0xFF00 & data[offset] << 8 | 0xFF & data[offset + 1];
            PayloadLength = 0xFF00 & data[offset + 2] << 8 | 0xFF & data[offset + 3];
            Extension = new DetectionExtensionHeader(data, offset + 4, PayloadLength - 2);
        }

        public static readonly Int32 HeaderSize = 4;
        public static readonly Int32 ApplicationTagValue = 0xFFE2;
        public static readonly Byte[] ApplicationTagBytes = new Byte[2] { 0xff, 0xe2 };
    }
}
