/// <summary>
/// Parses a sender report on top of the inherited header parse. It sets channel to 200, reads the
/// big-endian SSRC from bytes 4 to 7, and sizes ReportBlocks by the inherited reserved count.
/// </summary>
public class SenderReportPacket2 : RtpInterleavedHeader {
    public int Ssrc;
    public long NtpTimestamp;
    public int RtpTimestamp;
    public int PacketCount;
    public int OctetCount;
    public RtpPacketHeader2[] ReportBlocks;

    public SenderReportPacket2(byte[] buffer, int offset, int length) : base(buffer, offset, length) {
        channel = 200;
        Ssrc = (int)((uint)buffer[offset + 4] << 24 | (uint)buffer[offset + 5] << 16 | (uint)buffer[offset + 6] << 8 | buffer[offset + 7]);
        ReportBlocks = new RtpPacketHeader2[(int)reserved];
    }
}
