/// <summary>
/// Parses receiver report packets on top of the inherited header parse and builds single-block
/// receiver reports. Parsing reads the sender SSRC and then one 24-byte report block per count held
/// in the inherited reserved field. Building writes a fixed 32-byte packet with every multi-byte
/// field in big-endian order.
/// </summary>
public class ReceiverReportPacket : RtpInterleavedHeader {
    public int Ssrc;
    public RtpPacketHeader2[] ReportBlocks;

    public ReceiverReportPacket(byte[] buffer, int offset, int length) : base(buffer, offset, length) {
        channel = ReceiverReportType;
        // The sender SSRC follows the 4-byte common header in bytes 4 to 7 and is read big-endian.
        Ssrc = (int)((uint)buffer[offset + 4] << 24 | (uint)buffer[offset + 5] << 16 | (uint)buffer[offset + 6] << 8 | buffer[offset + 7]);
        // With a count of zero the array is empty and the loop below does not run.
        ReportBlocks = new RtpPacketHeader2[(int)reserved];
        int blockOffset = offset + 8;
        for (int i = 0; i < reserved; i++) {
            ReportBlocks[i] = new RtpPacketHeader2(buffer, blockOffset);
            // Block i starts at offset + 8 + 24 × i, so the buffer must hold 8 + 24 × count bytes
            // from offset.
            blockOffset += 24;
        }
    }

    public static byte[] BuildReceiverReport(uint senderSsrc, uint sourceSsrc, byte fractionLost, int cumulativeLost, uint highestSequence, uint jitter, uint lastSenderReport, uint delaySinceLastReport) {
        byte version = 2;
        byte padding = 0;
        byte reportCount = 1;
        // The length field counts 32-bit words minus one: 7 words gives 7 × 4 + 4 = 32 bytes,
        // which is an 8-byte header with the SSRC plus one 24-byte block.
        int lengthInWords = 7;
        byte[] packet = new byte[lengthInWords * 4 + 4];
        // The version goes in the top two bits, padding in bit 5 and the report count in the low
        // five bits: 2 << 6 | 1 gives 0x81.
        packet[0] = (byte)(version << 6 | padding << 5 | (reportCount & 31));
        packet[1] = ReceiverReportType;
        packet[2] = (byte)((lengthInWords & 65280) >> 8);
        packet[3] = (byte)(lengthInWords & 255);
        packet[4] = (byte)(senderSsrc >> 24);
        packet[5] = (byte)((senderSsrc & 16711680U) >> 16);
        packet[6] = (byte)((senderSsrc & 65280U) >> 8);
        packet[7] = (byte)(senderSsrc & 255U);
        packet[8] = (byte)(sourceSsrc >> 24);
        packet[9] = (byte)((sourceSsrc & 16711680U) >> 16);
        packet[10] = (byte)((sourceSsrc & 65280U) >> 8);
        packet[11] = (byte)(sourceSsrc & 255U);
        packet[12] = fractionLost;
        // Only the low 24 bits of cumulativeLost are written, so 0x01000005 becomes 00 00 05, and
        // a negative value keeps its two's-complement low bits.
        packet[13] = (byte)((cumulativeLost & 16711680) >> 16);
        packet[14] = (byte)((cumulativeLost & 65280) >> 8);
        packet[15] = (byte)(cumulativeLost & 255);
        packet[16] = (byte)(highestSequence >> 24);
        packet[17] = (byte)((highestSequence & 16711680U) >> 16);
        packet[18] = (byte)((highestSequence & 65280U) >> 8);
        packet[19] = (byte)(highestSequence & 255U);
        packet[20] = (byte)(jitter >> 24);
        packet[21] = (byte)((jitter & 16711680U) >> 16);
        packet[22] = (byte)((jitter & 65280U) >> 8);
        packet[23] = (byte)(jitter & 255U);
        packet[24] = (byte)(lastSenderReport >> 24);
        packet[25] = (byte)((lastSenderReport & 16711680U) >> 16);
        packet[26] = (byte)((lastSenderReport & 65280U) >> 8);
        packet[27] = (byte)(lastSenderReport & 255U);
        packet[28] = (byte)(delaySinceLastReport >> 24);
        packet[29] = (byte)((delaySinceLastReport & 16711680U) >> 16);
        packet[30] = (byte)((delaySinceLastReport & 65280U) >> 8);
        packet[31] = (byte)(delaySinceLastReport & 255U);
        return packet;
    }

    /// <summary>
    /// The same static value is written into byte 1 of built reports and stored in channel by the
    /// parsing constructor.
    /// </summary>
    public static byte ReceiverReportType = 201;
}
