/// <summary>
/// Decodes a six-byte motion record at offset: little-endian zone id and duration, plus two bytes
/// each split into a 7-bit value and a top-bit flag; for example channel byte 0x83 gives Channel 3
/// and IsFinal 1.
/// </summary>
public class MotionData
{
    public readonly int ZoneId;
    public readonly byte Channel;
    public readonly byte IsFinal;
    public readonly int Duration;
    public readonly byte Confidence;
    public readonly byte IsValid;

    public MotionData(byte[] data, int offset, int length)
    {
        ZoneId = (data[offset + 1] << 8) | data[offset];

        byte channelByte = data[offset + 2];
        Channel = (byte)(channelByte & 0x7F);
        IsFinal = (byte)(channelByte >> 7);

        Duration = (data[offset + 4] << 8) | data[offset + 3];

        byte confidenceByte = data[offset + 5];
        Confidence = (byte)(confidenceByte & 0x7F);
        IsValid = (byte)(confidenceByte >> 7);
    }
}
