/*
 * Parses the fixed 12-byte header of a detection extension from a byte array, then the payload
 * that follows it.
 */
using MideDor.DevCon.Vivotek.Models.Vivotek_7xxx_8xxxCam.Detection;
using System;
using System.Text;

namespace MideDor.DevCon.Vivotek.Models.Vivotek_7xxx_8xxxCam.Detection
{
    public class DetectionExtensionHeader
    {
        public readonly String Signature;    //SCLevent 10 bytes
        public readonly ExtensionContentType ContentType;   //Content type - 1 byte
        public readonly ExtensionContentDataLenTag DataLenFlag;       //SCLevent data length extension tag - 1 bit
        public readonly Byte DataLength;      //SCLevent data length - 7 bits          
        public readonly DetectionExtensionPayload Payload;


        /// <summary>
        /// For example, a length byte of 0x85 gives DataLenFlag 1 and DataLength 5. The payload can
        /// therefore be 0 to 127 bytes and starts at offset + 12, right after the HeaderSize bytes.
        /// </summary>
        public DetectionExtensionHeader(byte[] data, int offset, int length)
        {
            Signature = System.Text.Encoding.ASCII.GetString(data, offset, 10);

            ContentType = (ExtensionContentType)data[offset + 10];
            DataLenFlag = (ExtensionContentDataLenTag)(byte)(data[offset + 11] >> 7);
            DataLength = (byte)(data[offset + 11] & 0x7f);
            Payload = new DetectionExtensionPayload(data, offset + 12, DataLength);
        }

        public static readonly Int32 HeaderSize = 12;
    }
}
