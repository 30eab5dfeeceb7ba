/// <summary>
/// Reads the base header fields, then forces PayloadType to 200, takes RecordLength big-endian from
/// bytes 4 to 7, and sizes Samples by ExtensionBits (0 to 31) without filling it.
/// </summary>
public class ExtendedRtpPacket : RtpPacketHeader6
{
    public int RecordLength;

    public long BaseTimestamp;

    public int FirstSequence;

    public int LastSequence;

    public int Reserved;

    public SampleRecord[] Samples;

    public ExtendedRtpPacket(byte[] buffer, int offset, int length) : base(buffer, offset, length)
    {
        PayloadType = 200;
        RecordLength = ((int)buffer[offset + 4] << 24 | (int)buffer[offset + 5] << 16 | (int)buffer[offset + 6] << 8 | (int)buffer[offset + 7]);
        Samples = new SampleRecord[ExtensionBits];
    }
}
