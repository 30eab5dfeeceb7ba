/*
 * Decodes one SDES item: a big-endian SSRC, a type byte, a length byte, then that many bytes read
 * as UTF-8 text.
 */
using System.Text;

public class SdesItem
{
	public int Ssrc;
	public byte ItemType;
	public byte ItemLength;
	public string Text;

	public SdesItem(byte[] buffer, int offset)
	{
		Ssrc = (int)((long)((ulong)buffer[offset] << 24) | (long)((ulong)buffer[offset + 1] << 16) | (long)((ulong)buffer[offset + 2] << 8) | (long)((ulong)buffer[offset + 3]));
		ItemType = buffer[offset + 4];
		ItemLength = buffer[offset + 5];
		Text = Encoding.UTF8.GetString(buffer, offset + 6, (int)ItemLength);
	}
}
