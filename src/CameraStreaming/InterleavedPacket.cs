/*
 * Defines a packet type tagged with a shared default payload type, plus a builder that writes a
 * fixed 20-byte packet: header byte, type, length, big-endian SSRC, one item type and length, then
 * text bytes.
 */
using System;

namespace CameraStreaming
{

    public class InterleavedPacket : PacketBase2
    {
        /// <summary>
        /// This is static and writable, so changing it alters the type of packets built afterwards
        /// and of every array BuildPacket returns.
        /// </summary>
        public static byte DefaultPayloadType = 202;

        public InterleavedPayload Payload;

        public InterleavedPacket(byte[] buffer, int offset, int length) : base(buffer, offset, length)
        {
            packetType = DefaultPayloadType;
        }

        public static byte[] BuildPacket(uint ssrc, byte itemType, byte itemLength, string text)
        {
            byte version = 2;
            byte padding = 0;
            byte sourceCount = 1;
            int length = 4;
            // With length 4 this is 4*4+4 = 20 bytes; bytes after the copied text stay zero.
            byte[] packet = new byte[length * 4 + 4];
            // Version 2, padding 0 and count 1 give 0x80 | 0x01 = 129.
            packet[0] = (byte)(version << 6 | padding << 5 | (sourceCount & 0x1F));
            packet[1] = DefaultPayloadType;
            packet[2] = (byte)((length & 0xFF00) >> 8);
            packet[3] = (byte)(length & 0xFF);
            // The SSRC is stored high byte first, so 0x01020304 becomes 1, 2, 3, 4 at bytes 4 to
            // 7.
            packet[4] = (byte)(ssrc >> 24);
            packet[5] = (byte)((ssrc & 0xFF0000)>>16);
            packet[6] = (byte)((ssrc & 0xFF00) >> 8);
            packet[7] = (byte)(ssrc & 0xFF);
            packet[8] = itemType;
            packet[9] = itemLength;
            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length);
            // The copy is capped by itemLength and the UTF-8 byte count.
            // Text longer than 10 bytes is cut to fit the 20-byte buffer.
            int count = Math.Min(Math.Min(itemLength, textBytes.Length), packet.Length - 10);
            int offset = 10;
            for (int i = 0; i < count; i++)
            {
                packet[offset] = textBytes[i];
                offset++;
            }
            return packet;
        }
    }
}
