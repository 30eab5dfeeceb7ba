/// <summary>
/// Decodes one 24-byte RTCP report block at a given offset, reading each field as a big-endian
/// integer.
/// </summary>
public class ReportBlock4
{
	public int SourceSsrc;
	public byte FractionLost;
	public int CumulativeLost;
	public int SequenceNumber;
	public int Jitter;
	public int LastSenderReport;
	public int DelaySinceLastReport;

	public ReportBlock4(byte[] buffer, int offset)
	{
		// The 32-bit value is cast back to int, so an SSRC with its high bit set becomes negative.
		SourceSsrc = (int)((long)((ulong)buffer[offset] << 24) | (long)((ulong)buffer[offset + 1] << 16) | (long)((ulong)buffer[offset + 2] << 8) | (long)((ulong)buffer[offset + 3]));
		FractionLost = buffer[offset + 4];
		// The 24-bit loss count is assembled without sign extension, so it always lands in
		// 0..16777215.
		CumulativeLost = (int)((long)((ulong)buffer[offset + 5] << 16) | (long)((ulong)buffer[offset + 6] << 8) | (long)((ulong)buffer[offset + 7]));
		// Only bytes 10–11, the low 16 bits of the extended sequence, are read; bytes 8–9 are
		// skipped.
		SequenceNumber = (int)((long)(buffer[offset + 10] << 8) | (long)((ulong)buffer[offset + 11]));
		Jitter = (int)((long)((ulong)buffer[offset + 12] << 24) | (long)((ulong)buffer[offset + 13] << 16) | (long)((ulong)buffer[offset + 14] << 8) | (long)((ulong)buffer[offset + 15]));
		LastSenderReport = (int)((long)((ulong)buffer[offset + 16] << 24) | (long)((ulong)buffer[offset + 17] << 16) | (long)((ulong)buffer[offset + 18] << 8) | (long)((ulong)buffer[offset + 19]));
		DelaySinceLastReport = (int)((long)((ulong)buffer[offset + 20] << 24) | (long)((ulong)buffer[offset + 21] << 16) | (long)((ulong)buffer[offset + 22] << 8) | (long)((ulong)buffer[offset + 23]));
	}
}
