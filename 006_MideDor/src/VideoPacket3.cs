/*
 * Reads a video packet's fields relative to offset e: a big-endian timestamp in bytes 0–3, kind,
 * rate and quality in 4–6, and a 6-byte hardware address in 24–29. The payload starts 32 +
 * HeaderLength bytes after e. For example, HeaderLength 12 and f 200 give 156 bytes.
 */
using System;

public class VideoPacket3
{
    public PacketHeader2 Header;
    public readonly UInt32 Timestamp;
    public readonly Byte Kind;
    public readonly Byte Rate;
    public readonly Byte Quality;
    public readonly Byte[] HardwareAddress;
    public readonly Byte[] Payload;

        public VideoPacket3(PacketHeader2 b, Byte[] c, Int32 e, Int32 f)
        {
            Header = b;

            Int32 start = PayloadOffset - PacketHeader2.HeaderSize + Header.HeaderLength;
            // f is the byte count available from e and must cover the skipped prefix of 32 +
            // HeaderLength bytes.
            if (c == null || e < 0 || e > c.Length || f < start || c.Length - e < f)
                throw new ArgumentOutOfRangeException("f");

            Timestamp = (UInt32)(c[e + 0] << 24 | c[e + 1] << 16 | c[e + 2] << 8 | c[e + 3]);
            Kind = c[e + 4];
            Rate = c[e + 5];
            Quality = c[e + 6];
            HardwareAddress = new Byte[] { c[e + 24], c[e + 25], c[e + 26], c[e + 27], c[e + 28], c[e + 29] };
            Payload = new Byte[f - PayloadOffset + PacketHeader2.HeaderSize - Header.HeaderLength];

            Buffer.BlockCopy(c, e + PayloadOffset - PacketHeader2.HeaderSize + Header.HeaderLength, Payload, 0, Payload.Length);

        }

        public static readonly Int32 PayloadOffset = 44;
}
