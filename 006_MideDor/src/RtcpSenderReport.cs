/// <summary>
/// Lets the base constructor parse the common header, then sets PacketType to 200, reads the sender
/// SSRC from bytes 4 to 7 and sizes ReportBlocks from ReportCount.
/// </summary>
public class RtcpSenderReport : RtcpPacket4
{
	public int Ssrc;
	public long NtpTimestamp;
	public int RtpTimestamp;
	public int PacketCount;
	public int OctetCount;
	public RtcpReportBlock2[] ReportBlocks;

	public RtcpSenderReport(byte[] data, int offset, int length) : base(data, offset, length)
	{
		PacketType = 200;
		Ssrc = ((int)data[offset + 4] << 24) | ((int)data[offset + 5] << 16) | ((int)data[offset + 6] << 8) | (int)data[offset + 7];
		ReportBlocks = new RtcpReportBlock2[ReportCount];
	}
}
