/// <summary>
/// Decodes one 24-byte RTCP report block at offset, reading each field big-endian. This covers the
/// reported SSRC, the fraction-lost byte, a 24-bit cumulative loss from bytes 5–7, and then the
/// sequence, jitter, last-report and delay fields. The caller must ensure that all 24 bytes are
/// present.
/// </summary>
public class RtcpReportBlock {
	public int SourceSsrc;

	public byte FractionLost;

	public int CumulativeLost;

	public int HighestSequence;

	public int Jitter;

	public int LastSenderReport;

	public int DelaySinceLastSenderReport;

	public RtcpReportBlock(byte[] buffer, int offset) {
		SourceSsrc = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
		FractionLost = buffer[offset + 4];
		CumulativeLost = buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
		HighestSequence = buffer[offset + 10] << 8 | buffer[offset + 11];
		Jitter = buffer[offset + 12] << 24 | buffer[offset + 13] << 16 | buffer[offset + 14] << 8 | buffer[offset + 15];
		LastSenderReport = buffer[offset + 16] << 24 | buffer[offset + 17] << 16 | buffer[offset + 18] << 8 | buffer[offset + 19];
		DelaySinceLastSenderReport = buffer[offset + 20] << 24 | buffer[offset + 21] << 16 | buffer[offset + 22] << 8 | buffer[offset + 23];
	}
}
