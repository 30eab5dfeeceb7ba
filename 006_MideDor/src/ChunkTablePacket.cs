/// <summary>
/// Parses and builds packets of type 201. The constructor lets the base decode the common header,
/// sets PacketType to TypeCode and reads Timestamp from bytes 4–7. It then parses ReportCount
/// ChunkDescriptor records from byte 8 onward, 24 bytes each, so a ReportCount of 3 reads bytes 8
/// through 79 past offset, without checking length. BuildFixedHeader is independent of parsing and
/// returns a 32-byte array. Its first byte is 0x81 (version 2 shifted left by 6, plus count 1),
/// followed by type 201 and length word 7, since (7 + 1) * 4 = 32. After that come the sender and
/// source identifiers, fractionLost, only the low 24 bits of cumulativeLost, and four 32-bit
/// values, all big-endian.
/// </summary>
public class ChunkTablePacket : RtpPacketBase
{
    public static byte TypeCode = 201;
    public int Timestamp;
    public ChunkDescriptor[] Entries;

    public ChunkTablePacket(byte[] buffer, int offset, int length)
        : base(buffer, offset, length)
    {
        PacketType = ChunkTablePacket.TypeCode;
        Timestamp = buffer[offset + 4] << 24 | buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
        Entries = new ChunkDescriptor[ReportCount];
        int position = offset + 8;
        for (int i = 0; i < ReportCount; i++)
        {
            Entries[i] = new ChunkDescriptor(buffer, position);
            position += 24;
        }
    }

    public static byte[] BuildFixedHeader(uint senderSsrc, uint sourceSsrc, byte fractionLost, int cumulativeLost, uint highestSequence, uint jitter, uint lastSenderReport, uint delaySinceLastSenderReport)
    {
        byte version = 2;
        byte padding = 0;
        byte reportCount = 1;
        int length = 7;
        byte[] packet = new byte[length * 4 + 4];

        packet[0] = (byte)((version << 6 | padding << 5 | (reportCount & 31)));
        packet[1] = ChunkTablePacket.TypeCode;
        packet[2] = (byte)((length & 0xff00) >> 8);
        packet[3] = (byte)(length & 0xff);
        packet[4] = (byte)(senderSsrc >> 24);
        packet[5] = (byte)((senderSsrc & 0xff0000) >> 16);
        packet[6] = (byte)((senderSsrc & 0xff00) >> 8);
        packet[7] = (byte)(senderSsrc & 0xff);
        packet[8] = (byte)(sourceSsrc >> 24);
        packet[9] = (byte)((sourceSsrc & 0xff0000) >> 16);
        packet[10] = (byte)((sourceSsrc & 0xff00) >> 8);
        packet[11] = (byte)(sourceSsrc & 0xff);
        packet[12] = fractionLost;
        packet[13] = (byte)((cumulativeLost & 0xff0000) >> 16);
        packet[14] = (byte)((cumulativeLost & 0xff00) >> 8);
        packet[15] = (byte)(cumulativeLost & 0xff);
        packet[16] = (byte)(highestSequence >> 24);
        packet[17] = (byte)((highestSequence & 0xff0000) >> 16);
        packet[18] = (byte)((highestSequence & 0xff00) >> 8);
        packet[19] = (byte)((highestSequence & 0xff));
        packet[20] = (byte)(jitter >> 24);
        packet[21] = (byte)((jitter & 0xff0000) >> 16);
        packet[22] = (byte)((jitter & 0xff00) >> 8);
        packet[23] = (byte)((jitter & 0xff));
        packet[24] = (byte)(lastSenderReport >> 24);
        packet[25] = (byte)((lastSenderReport & 0xff0000) >> 16);
        packet[26] = (byte)((lastSenderReport & 0xff00) >> 8);
        packet[27] = (byte)(lastSenderReport & 0xff);
        packet[28] = (byte)(delaySinceLastSenderReport >> 24);
        packet[29] = (byte)((delaySinceLastSenderReport & 0xff0000) >> 16);
        packet[30] = (byte)((delaySinceLastSenderReport & 0xff00) >> 8);
        packet[31] = (byte)(delaySinceLastSenderReport & 0xff);

        return packet;
    }
}
