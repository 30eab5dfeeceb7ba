/// <summary>
/// Decodes the common 4-byte header at offset: version from the top two bits, the padding bit, a
/// 5-bit ReportCount, the type byte and a 16-bit big-endian Length. Subclasses overwrite PacketType
/// with their own code.
/// </summary>
public abstract class RtpPacketBase
{
    public byte Version;
    public byte Padding;
    public byte ReportCount;
    public byte PacketType;
    public int Length;
    public RtpPacketBase(byte[] buffer, int offset, int length)
    {
    	Version = (byte)(buffer[offset] >> 6);
    	Padding = (byte)((buffer[offset] & 32) >> 5);
    	ReportCount = (byte)(buffer[offset] & 31);
    	PacketType = buffer[offset + 1];
    	Length = buffer[offset + 2] << 8 | buffer[offset + 3];
    }
}
