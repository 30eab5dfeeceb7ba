/// <summary>
/// Decodes a stream header from a packet at a given offset, reading little-endian words at bytes
/// 0–7, kind and flags bytes at 40 and 44, and a 24-bit length at 48–50; StreamInfo separately
/// holds stream settings.
/// </summary>
public class StreamHeader
{
    public readonly int FirstWord, SecondWord, PayloadLength;
    public readonly byte Flags;
    public readonly int EndOffset;
    public readonly byte Kind;

    public StreamHeader(byte[] Packet, int Offset, int Extra)
    {
        FirstWord = Packet[Offset] | (Packet[Offset + 1] << 8) | (Packet[Offset + 2] << 16) | (Packet[Offset + 3] << 24);
        SecondWord = Packet[Offset + 4] | (Packet[Offset + 5] << 8) | (Packet[Offset + 6] << 16) | (Packet[Offset + 7] << 24);
        // Big-endian, unlike the two words above: bytes 00 01 02 give 258.
        PayloadLength = ((Packet[Offset + 48]) << 16) | (Packet[Offset + 49] << 8) | Packet[Offset + 50];
        Flags = Packet[Offset + 44];
        // Counted from the header start, not from the packet start: a length of 258 gives 328.
        EndOffset = PayloadLength + DataOffset;
        Kind = Packet[Offset + 40];
    }

    public static readonly int DataOffset = 70, IdMask = 511;
    public static readonly byte[] FixedPrefix = new byte[4] { 0xff, 0x01, 0, 0 };
}

public class StreamInfo
{
    public MideDor.DevCon.GarvoLix.Video.GarvoLixStreamType StreamType;
    public MideDor.DevCon.GarvoLix.Video.AudioCodecType AudioCodec;
    public byte[] Preamble = new byte[] { 0x01, 0x02 };
    public byte[] Table = new byte[1];
}
