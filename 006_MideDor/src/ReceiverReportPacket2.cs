/// <summary>
/// Reads and writes RTCP receiver reports. The constructor lets the base decode the common header
/// and then sets PayloadType to 201. It reads the reporter's SSRC big-endian from bytes 4–7 and
/// decodes one 24-byte report block per header item count, starting at byte 8, so three items span
/// bytes 8–79. The caller must supply that many bytes. BuildReceiverReport always emits a 32-byte
/// packet with one block: version 2, no padding, count 1 and a length field of 7, which is the
/// number of 32-bit words after the first (7 * 4 + 4 = 32). Multi-byte fields are written most
/// significant byte first. Only the low 24 bits of cumulativeLost are written, into bytes 13–15.
/// </summary>
public class ReceiverReportPacket2 : RtcpPacket {
	public static byte ReceiverReportType = 201;

	public int SourceSsrc;

	public RtcpReportBlock[] ReportBlocks;

	public ReceiverReportPacket2(byte[] buffer, int offset, int length) : base(buffer, offset, length) {
		PayloadType = ReceiverReportType;
		SourceSsrc = buffer[offset + 4] << 24 | buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
		ReportBlocks = new RtcpReportBlock[(int)ItemCount];
		int position = 8;
		for (int i = 0; i < ItemCount; i++) {
			ReportBlocks[i] = new RtcpReportBlock(buffer, offset + position);
			position += 24;
		}
	}

	public static byte[] BuildReceiverReport(uint senderSsrc, uint sourceSsrc, byte fractionLost, int cumulativeLost, uint highestSequence, uint jitter, uint lastSenderReport, uint delaySinceLastSenderReport) {
		byte version = 2;
		byte padding = 0;
		byte reportCount = 1;
		int lengthWords = 7;
		byte[] packet = new byte[lengthWords * 4 + 4];
		packet[0] = (byte)(version << 6 | padding << 5 | reportCount & 31);
		packet[1] = ReceiverReportType;
		packet[2] = (byte)((lengthWords & 65280) >> 8);
		packet[3] = (byte)(lengthWords & 255);
		packet[4] = (byte)(senderSsrc >> 24);
		packet[5] = (byte)((senderSsrc & 16711680u) >> 16);
		packet[6] = (byte)((senderSsrc & 65280u) >> 8);
		packet[7] = (byte)(senderSsrc & 255u);
		packet[8] = (byte)(sourceSsrc >> 24);
		packet[9] = (byte)((sourceSsrc & 16711680u) >> 16);
		packet[10] = (byte)((sourceSsrc & 65280u) >> 8);
		packet[11] = (byte)(sourceSsrc & 255u);
		packet[12] = fractionLost;
		packet[13] = (byte)((cumulativeLost & 16711680) >> 16);
		packet[14] = (byte)((cumulativeLost & 65280) >> 8);
		packet[15] = (byte)(cumulativeLost & 255);
		packet[16] = (byte)(highestSequence >> 24);
		packet[17] = (byte)((highestSequence & 16711680u) >> 16);
		packet[18] = (byte)((highestSequence & 65280u) >> 8);
		packet[19] = (byte)(highestSequence & 255u);
		packet[20] = (byte)(jitter >> 24);
		packet[21] = (byte)((jitter & 16711680u) >> 16);
		packet[22] = (byte)((jitter & 65280u) >> 8);
		packet[23] = (byte)(jitter & 255u);
		packet[24] = (byte)(lastSenderReport >> 24);
		packet[25] = (byte)((lastSenderReport & 16711680u) >> 16);
		packet[26] = (byte)((lastSenderReport & 65280u) >> 8);
		packet[27] = (byte)(lastSenderReport & 255u);
		packet[28] = (byte)(delaySinceLastSenderReport >> 24);
		packet[29] = (byte)((delaySinceLastSenderReport & 16711680u) >> 16);
		packet[30] = (byte)((delaySinceLastSenderReport & 65280u) >> 8);
		packet[31] = (byte)(delaySinceLastSenderReport & 255u);
		return packet;
	}
}
