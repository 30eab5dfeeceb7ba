/*
 * Builds a 20-byte RTCP source-description packet for one source. The header has version 2, count
 * 1 and a length of 4 words (4 * 4 + 4 = 20). The SSRC goes in bytes 4–7, the item type and length
 * in bytes 8–9, and the text from byte 10 on.
 */
using System;

public class SourceDescriptionPacket5 : RtcpPacket {
	public static byte SourceDescriptionType = 202;

	public SourceDescriptionItem Items;

	public SourceDescriptionPacket5(byte[] buffer, int offset, int length) : base(buffer, offset, length) {
		PayloadType = SourceDescriptionType;
	}

	public static byte[] BuildSourceDescription(uint ssrc, byte itemType, byte itemLength, string text) {
		byte version = 2;
		byte padding = 0;
		byte sourceCount = 1;
		int lengthWords = 4;
		byte[] packet = new byte[lengthWords * 4 + 4];
		packet[0] = (byte)(version << 6 | padding << 5 | sourceCount & 31);
		packet[1] = SourceDescriptionType;
		packet[2] = (byte)((lengthWords & 65280) >> 8);
		packet[3] = (byte)(lengthWords & 255);
		packet[4] = (byte)(ssrc >> 24);
		packet[5] = (byte)((ssrc & 16711680u) >> 16);
		packet[6] = (byte)((ssrc & 65280u) >> 8);
		packet[7] = (byte)(ssrc & 255u);
		packet[8] = itemType;
		packet[9] = itemLength;
		byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(text.ToCharArray(), 0, text.Length);
		// The text copied is the shortest of itemLength, the text length and the 10 bytes left.
		// For example, itemLength 20 with six characters copies 6 bytes, and a 15-character text
		// is cut to 10. Unused bytes stay zero.
		int count = System.Math.Min(System.Math.Min((int)itemLength, text.Length), packet.Length - 10);
		int position = 10;
		for (int i = 0; i < count; i++) {
			packet[position] = textBytes[i];
			position++;
		}
		return packet;
	}
}
