/*
 * Decodes one extension content header from RTP packet bytes: a content type, a one-bit length tag
 * and a 7-bit data length. It then wraps the data that follows the header as an ExtensionPayload.
 */
namespace CameraStreaming
{
    using MideDor.DevCon.Vivotek.Basic.RTP.Core;
    using MideDor.DevCon.Vivotek.Models.VivotekCam.Detection;

    public class ExtensionContentHeader
    {
        public static readonly int HeaderSize = 4;
        public static readonly int MarkerOne = 0x5282;
        public static readonly int MarkerTwo = 0x3897;
        public static readonly int MarkerThree = 0x5532;
        
        public readonly ExtensionContentType ContentType;
        public readonly ExtensionContentDataLenTag LengthTag;
        public readonly byte DataLength;
        public readonly ExtensionPayload Payload;
        
        public ExtensionContentHeader(byte[] rtpContentBytes, int extensionHeaderOffset, int extensionLength)
        {
            // Bytes 0 and 1 of the header are not read here. Byte 2 is cast directly to the
            // content type.
            this.ContentType = (ExtensionContentType)rtpContentBytes[extensionHeaderOffset + 2];
            // Byte 3 holds the tag in its top bit and the length (0 to 127) in its low seven bits.
            // For example, 0x85 gives tag 1 and length 5.
            this.LengthTag = (ExtensionContentDataLenTag)(rtpContentBytes[extensionHeaderOffset + 3] >> 7);
            this.DataLength = (byte)(rtpContentBytes[extensionHeaderOffset + 3] & 0x7F);
            // The payload starts right after the 4-byte header and spans DataLength bytes.
            this.Payload = new ExtensionPayload(rtpContentBytes, extensionHeaderOffset + 4, this.DataLength);
        }

    }
}
