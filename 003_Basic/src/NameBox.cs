/*
 * Reads a box whose whole body is one UTF-8 name and writes that name back as raw bytes, with no
 * length prefix or terminator.
 */
using System;
using System.IO;
using System.Text;

public class NameBox : Mp4Box {
	// type: str — name: name
	private string _name;
	public string Name { get { return _name; } set { _name = value; } }
	public NameBox(uint size, BoxStream stream) : base(size, Mp4BoxTypes.NameType) {
		// A size smaller than the header would make the remaining count negative, so it is
		// rejected.
		if ((long) size < (long) HeaderSize) {
			throw new InvalidDataException("Box size is smaller than its header.");
		}
		long remaining = (long) size - HeaderSize;
		using (MemoryStream collected = new MemoryStream()) {
			// Chunks are capped at 65536 bytes, so large bodies are copied in pieces.
			byte[] chunk = new byte[(int) Math.Min(remaining, 65536L)];
			while (remaining > 0) {
				int count = (int) Math.Min(remaining, (long) chunk.Length);
				stream.ReadBytes(chunk, count);
				collected.Write(chunk, 0, count);
				remaining -= count;
			}
			byte[] data = collected.ToArray();
			Name = Encoding.UTF8.GetString(data, 0, data.Length);
		}
	}
	public override void WriteBody(BoxStream stream) {
		byte[] data = Encoding.UTF8.GetBytes(Name);
		stream.WriteBytes(data, data.Length);
	}
}
