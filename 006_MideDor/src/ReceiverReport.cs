/// <summary>
/// Parses and builds RTCP receiver reports (type 201). The constructor lets the base class read the
/// common four-byte header. It then reads the reporter's SSRC from bytes 4–7 and one 24-byte
/// ReportBlock4 per report count, starting at byte 8. BuildReceiverReport writes a fixed 32-byte
/// packet that carries exactly one report block.
/// </summary>
public class ReceiverReport : RtcpPacket2
{
	public int Ssrc;
	public ReportBlock4[] ReportBlocks;

	public ReceiverReport(byte[] buffer, int offset, int length) : base(buffer, offset, length)
	{
		PacketType = ReceiverReportType;
		// This is a big-endian 32-bit read, and the result is cast back to int, so an SSRC with
		// its top bit set comes out negative.
		Ssrc = (int)((long)(buffer[offset + 4] << 24) | (long)(buffer[offset + 5] << 16) | (long)(buffer[offset + 6] << 8) | (long)buffer[offset + 7]);
		// ReportCount is the low five bits of the first byte, so there are at most 31 blocks; the
		// buffer must hold 8 + 24 × count bytes from offset, or indexing throws.
		ReportBlocks = new ReportBlock4[(int)ReportCount];
		int position = offset + 8;
		for (int i = 0; i < (int)ReportCount; i++)
		{
			ReportBlocks[i] = new ReportBlock4(buffer, position);
			position += 24;
		}
	}

	public static byte[] BuildReceiverReport(uint ssrc, uint sourceSsrc, byte fractionLost, int cumulativeLost, uint extendedSequence, uint jitter, uint lastSenderReport, uint delaySinceLastReport)
	{
		byte version = 2;
		byte padding = 0;
		byte count = 1;
		// length counts 32-bit words minus one: 7 gives 7 × 4 + 4 = 32 bytes, which is an 8-byte
		// header plus one 24-byte block.
		int length = 7;
		byte[] packet = new byte[(int)(checked(length * 4 + 4))];
		// With version 2, no padding and count 1, the first byte is 2 << 6 | 1 = 129.
		packet[0] = (byte)(((int)version << 6) | ((int)padding << 5) | ((int)count & 31));
		packet[1] = ReceiverReportType;
		packet[2] = (byte)((length & 65280) >> 8);
		packet[3] = (byte)(length & 255);
		packet[4] = (byte)(ssrc >> 24);
		packet[5] = (byte)((ssrc & 16711680u) >> 16);
		packet[6] = (byte)((ssrc & 65280u) >> 8);
		packet[7] = (byte)(ssrc & 255u);
		packet[8] = (byte)(sourceSsrc >> 24);
		packet[9] = (byte)((sourceSsrc & 16711680u) >> 16);
		packet[10] = (byte)((sourceSsrc & 65280u) >> 8);
		packet[11] = (byte)(sourceSsrc & 255u);
		packet[12] = fractionLost;
		// Only the low 24 bits of cumulativeLost are written, so a negative value goes out in its
		// 24-bit two's-complement form.
		packet[13] = (byte)((cumulativeLost & 16711680) >> 16);
		packet[14] = (byte)((cumulativeLost & 65280) >> 8);
		packet[15] = (byte)(cumulativeLost & 255);
		packet[16] = (byte)(extendedSequence >> 24);
		packet[17] = (byte)((extendedSequence & 16711680u) >> 16);
		packet[18] = (byte)((extendedSequence & 65280u) >> 8);
		packet[19] = (byte)(extendedSequence & 255u);
		packet[20] = (byte)(jitter >> 24);
		packet[21] = (byte)((jitter & 16711680u) >> 16);
		packet[22] = (byte)((jitter & 65280u) >> 8);
		packet[23] = (byte)(jitter & 255u);
		packet[24] = (byte)(lastSenderReport >> 24);
		packet[25] = (byte)((lastSenderReport & 16711680u) >> 16);
		packet[26] = (byte)((lastSenderReport & 65280u) >> 8);
		packet[27] = (byte)(lastSenderReport & 255u);
		packet[28] = (byte)(delaySinceLastReport >> 24);
		packet[29] = (byte)((delaySinceLastReport & 16711680u) >> 16);
		packet[30] = (byte)((delaySinceLastReport & 65280u) >> 8);
		packet[31] = (byte)(delaySinceLastReport & 255u);
		return packet;
	}

	public static byte ReceiverReportType = 201;
}
