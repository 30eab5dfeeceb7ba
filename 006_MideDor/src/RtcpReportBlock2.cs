/// <summary>
/// Reads one RTCP report block from a byte array at a given offset, building each multi-byte field
/// from big-endian bytes by shifting and OR-ing them.
/// </summary>
public class RtcpReportBlock2
{
	public int Ssrc;
	public byte FractionLost;
	public int CumulativeLost;
	public int SequenceNumber;
	public int LastSr;
	public int DelaySinceLastSr;
	public int SourceTimestamp;

	public RtcpReportBlock2(byte[] data, int offset)
	{
		Ssrc = ((int)data[offset] << 24) | ((int)data[offset + 1] << 16) | ((int)data[offset + 2] << 8) | (int)data[offset + 3];

		FractionLost = data[offset + 4];

		// The loss count is 24 bits wide, so bytes 5 to 7 give at most 16,777,215.
		CumulativeLost = ((int)data[offset + 5] << 16) | ((int)data[offset + 6] << 8) | (int)data[offset + 7];

		// Only the low 16 bits of the extended highest sequence number are taken, from bytes 10
		// and 11.
		SequenceNumber = ((int)data[offset + 10] << 8) | (int)data[offset + 11];
		LastSr = ((int)data[offset + 16] << 24) | ((int)data[offset + 17] << 16) | ((int)data[offset + 18] << 8) | (int)data[offset + 19];
		DelaySinceLastSr = ((int)data[offset + 20] << 24) | ((int)data[offset + 21] << 16) | ((int)data[offset + 22] << 8) | (int)data[offset + 23];
		SourceTimestamp = ((int)data[offset + 20] << 24) | ((int)data[offset + 21] << 16) | ((int)data[offset + 22] << 8) | (int)data[offset + 23];
	}
}
