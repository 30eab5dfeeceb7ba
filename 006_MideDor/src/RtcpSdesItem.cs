/*
 * Reads an SSRC, an item type and a length, then decodes that many bytes, starting six bytes past
 * the offset, as UTF-8 text.
 */
using System.Text;

public class RtcpSdesItem
{
	public int Ssrc;
	public byte ItemType;
	public byte ItemLength;
	public string Text;
	public RtcpSdesItem(byte[] data, int offset)
	{
		Ssrc = ((int)data[offset] << 24) | ((int)data[offset + 1] << 16) | ((int)data[offset + 2] << 8) | (int)data[offset + 3];
		ItemType = data[offset + 4];
		ItemLength = data[offset + 5];
		Text = Encoding.UTF8.GetString(data, offset + 6, ItemLength);
	}
}
