/// <summary>
/// Reads the common RTCP header and the sender's SSRC of a sender report (type 200), then sizes
/// ReportBlocks by ReportCount.
/// </summary>
public class SenderReport3 : RtcpPacket2
{
	public int Ssrc;
	public long NtpTimestamp;
	public int RtpTimestamp;
	public int PacketCount;
	public int OctetCount;
	public ReportBlock4[] ReportBlocks;

	public SenderReport3(byte[] buffer, int offset, int length) : base(buffer, offset, length)
	{
		// Пакет принимается от сервера (к нам на ПК)
		PacketType = 200;
		Ssrc = (int)((long)(buffer[offset + 4] << 24) | (long)(buffer[offset + 5] << 16) | (long)(buffer[offset + 6] << 8) | (long)buffer[offset + 7]);

		// The array entries stay null; only the array itself is sized here.
		ReportBlocks = new ReportBlock4[(int)ReportCount];
	}
}
