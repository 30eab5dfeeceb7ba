/*
 * Reads the common RTCP header of an SDES packet (type 202), leaving Item unset, and builds
 * single-item SDES packets whose UTF-8 text is cut to itemLength bytes.
 */
using System.Text;
using System;

public class SdesPacket : RtcpPacket2
{
	public SdesItem Item;

	public SdesPacket(byte[] buffer, int offset, int length) : base(buffer, offset, length)
	{
		PacketType = SdesPacketType;
	}

	public static byte[] BuildSdesPacket(uint ssrc, byte itemType, byte itemLength, string text)
	{
		byte version = 2;
		byte padding = 0;
		byte count = 1;
		// This is the word count minus one, at least 4: a 3-byte text gives max(4, 16 / 4 - 1) =
		// 4, so a 20-byte packet whose unused tail stays zero.
		int length = Math.Max(4, (Math.Min((int)itemLength, Encoding.UTF8.GetByteCount(text)) + 13) / 4 - 1);
		byte[] packet = new byte[(int)(checked(length * 4 + 4))];
		packet[0] = (byte)(((int)version << 6) | ((int)padding << 5) | ((int)count & 31));
		packet[1] = SdesPacketType;
		packet[2] = (byte)((length & 65280) >> 8);
		packet[3] = (byte)(length & 255);
		packet[4] = (byte)(ssrc >> 24);
		packet[5] = (byte)((ssrc & 16711680u) >> 16);
		packet[6] = (byte)((ssrc & 65280u) >> 8);
		packet[7] = (byte)(ssrc & 255u);
		packet[8] = itemType;
		packet[9] = itemLength;
		byte[] bytes = Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length);
		int textLength = Math.Min((int)itemLength, bytes.Length);
		int position = 10;
		for (int i = 0; i < textLength; i++)
		{
			packet[position] = bytes[i];
			position++;
		}
		return packet;
	}

	public static byte SdesPacketType = 202;
}
