/// <summary>
/// Decodes the common RTCP header and the sender SSRC from bytes 4–7, sets PayloadType to 200, and
/// sizes ReportBlocks to the header's item count.
/// </summary>
public class SenderReportPacket : RtcpPacket {
	public int SourceSsrc;

	public long NtpTimestamp;

	public int RtpTimestamp;

	public int PacketCount;

	public int OctetCount;

	public RtcpReportBlock[] ReportBlocks;

	public SenderReportPacket(byte[] buffer, int offset, int length) : base(buffer, offset, length) {
		PayloadType = 200;
		SourceSsrc = buffer[offset + 4] << 24 | buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
		ReportBlocks = new RtcpReportBlock[(int)ItemCount];
	}
}
