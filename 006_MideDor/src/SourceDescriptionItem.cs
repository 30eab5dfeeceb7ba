/*
 * Reads one source-description entry: a big-endian SSRC, a type byte, a length byte, and then that
 * many bytes decoded as ASCII text.
 */
using System.Text;

public class SourceDescriptionItem {
	public int SourceSsrc;

	public byte ItemType;

	public byte ItemLength;

	public string ItemText;

	public SourceDescriptionItem(byte[] buffer, int offset) {
		SourceSsrc = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
		ItemType = buffer[offset + 4];
		ItemLength = buffer[offset + 5];
		ItemText = System.Text.Encoding.ASCII.GetString(buffer, offset + 6, (int)ItemLength);
	}
}
