/*
 * Builds a fixed 20-byte RTCP packet with type 0xCA, the SDES type in RFC 3550, holding an SSRC,
 * two caller bytes and a truncated name. The constructor passes the raw bytes to the base class
 * and tags the instance with the same type.
 */
using System;

namespace CameraStreaming
{
    public class RtcpAppPacket : RtcpPacketBase
    {
        public RtcpPacket Packet;

        public RtcpAppPacket(byte[] aaRAW, int nCSRC, int nHeader) : base(aaRAW, nCSRC, nHeader)
        {
            PacketType = (byte)(SdesPayloadType);
        }

        public static byte[] BuildRtcpAppPacket(uint ssrc, byte payload, byte CSRCLen, string compName)
        {
            const byte version = 2;
            const byte isPaddingEnabled = 0;
            const byte isExtensionEnabled = 1;
            const int LengthInWords = 4;

            // A length field of 4 words plus the 4-byte header gives 20 bytes; unused tail bytes
            // stay zero.
            byte[] buffer = new byte[LengthInWords * 4 + 4];

            // Version 2 in the top two bits, padding clear and 1 in the low five bits give 0x81.
            buffer[0] = (byte)(version << 6 | isPaddingEnabled << 5 | (isExtensionEnabled & 0x1F));
            buffer[1] = SdesPayloadType;
            buffer[2] = (byte)((LengthInWords & 0xFF00) >> 8);
            buffer[3] = (byte)((LengthInWords & 0x00FF) >> 0);

            buffer[4] = (byte)(ssrc >> 24);
            buffer[5] = (byte)((ssrc & 0x00FF0000) >> 16);
            buffer[6] = (byte)((ssrc & 0x0000FF00) >> 8);
            buffer[7] = (byte)((ssrc & 0x000000FF) >> 0);

            buffer[8] = payload;
            buffer[9] = CSRCLen;

            byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(compName.ToCharArray(), 0, compName.Length);
            // The copy count is capped by CSRCLen, the name length and the 10 bytes left after the
            // header; for "cam01" with CSRCLen 3, bytes 10 to 12 get "cam".
            int maxLength = Math.Min(Math.Min(CSRCLen, compName.Length), buffer.Length - 10);

            int pos = 10;
            for (int i = 0; i < maxLength; i++)
            {
                buffer[pos] = utf8Bytes[i];
                pos++;
            }

            return buffer;
        }

        public static byte SdesPayloadType = 0xCA;
    }
}
