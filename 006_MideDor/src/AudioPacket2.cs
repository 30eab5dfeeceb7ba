/*
 * Copies an audio packet's payload out of a buffer. From offset e it skips 16 bytes plus the
 * header's HeaderLength, and f is the byte count available from e. For example, HeaderLength 12
 * and f 100 give a 72-byte payload.
 */
using System;

public class AudioPacket2
{
    public PacketHeader2 Header;
    public readonly Byte[] Payload;

    public AudioPacket2(PacketHeader2 b, Byte[] c, Int32 e, Int32 f)
    {
        Header = b;

        Int32 start = PayloadOffset - PacketHeader2.HeaderSize + Header.HeaderLength;
        if (c == null || e < 0 || e > c.Length || f < start || c.Length - e < f)
            throw new ArgumentOutOfRangeException("f");

        Payload = new Byte[f - PayloadOffset + PacketHeader2.HeaderSize - Header.HeaderLength];

        Buffer.BlockCopy(c, e + PayloadOffset - PacketHeader2.HeaderSize + Header.HeaderLength, Payload, 0, Payload.Length);

    }

    public static readonly Int32 PayloadOffset = 12 + 4 + 4 + 6 + 2;
}
