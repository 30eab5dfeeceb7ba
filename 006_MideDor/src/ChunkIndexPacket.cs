/// <summary>
/// The base parses the common 4-byte header. This class then sets PacketType to 200, reads a
/// big-endian Timestamp from bytes 4–7, and sizes Entries by ReportCount but leaves every slot
/// null. Position, Sequence, Interval and Duration are not filled here.
/// </summary>
public class ChunkIndexPacket : RtpPacketBase
{
    public int Timestamp;
    public long Position;
    public int Sequence; 
    public int Interval; 
    public int Duration; 
    public ChunkDescriptor[] Entries;

    public ChunkIndexPacket(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    {
        PacketType = 200;
        Timestamp = buffer[offset + 4] << 24 | buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
        Entries = new ChunkDescriptor[ReportCount];
    }
}
