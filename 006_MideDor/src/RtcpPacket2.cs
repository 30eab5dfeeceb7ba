using System;

public abstract class RtcpPacket2
{
	public static int HeaderLength = 4;
	// Версия RTCP протокола (0,1,2)
	public byte Version;
	// Указывает на наличие дополнительных байт в конце пакета
	public byte Padding;
	public byte ReportCount;
	public byte PacketType;
	// Длина пакета
	public int Length;

	public RtcpPacket2(byte[] buffer, int offset, int length)
	{
		Version = (byte)(buffer[offset] >> 6);
		Padding = (byte)((buffer[offset] & 32) >> 5);
		ReportCount = (byte)(buffer[offset] & 31);
		PacketType = buffer[offset + 1];
		Length = (int)((long)(buffer[offset + 2] << 8) | (long)buffer[offset + 3]);
	}
}
