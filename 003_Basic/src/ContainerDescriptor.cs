/*
 * Reads and writes a descriptor made of a 16-bit flags word, an optional length-prefixed UTF-8
 * URL, and then nested descriptors. The constructor splits the flags into the identifier and the
 * URL flag, then reads children until the reader returns null. WriteContent emits the same fields
 * in the same order, and each child writes itself.
 */
using System.Collections.Generic;
using System.Text;
using Basic.Parsing.ContentLevel.Mp4Parser;

public class ContainerDescriptor : BaseDescriptor {
	// type: u2 — name: odflags
	private ushort _identifier;
	public ushort Identifier { get { return _identifier; } set { _identifier = value; } }

	// type: list — name: sub_descriptors
	private List<BaseDescriptor> _children;
	public List<BaseDescriptor> Children { get { return _children; } set { _children = value; } }

	// type: str — name: url
	private string _url;
	public string Url { get { return _url; } set { _url = value; } }

	// type: b1 — name: url_flag

	private bool _hasUrl;
	public bool HasUrl { get { return _hasUrl; } set { _hasUrl = value; } }
	public ContainerDescriptor(BoxStream stream, Mp4DescriptorTag tag, uint headerSize, uint size) : base(tag, headerSize, size) {
		long start = stream.Position;
		ushort flags = stream.ReadUInt16();
		// The top 10 bits hold the identifier and bit value 32 is the URL flag; for example, flags
		// 96 give identifier 1 with HasUrl true.
		Identifier = (ushort) (flags >> 6);
		HasUrl = (flags & 32) != 0;
		if (HasUrl) {
			byte length = stream.ReadUInt8();
			// The buffer has 256 bytes, so index 255, the largest one-byte length, still fits the
			// terminator.
			byte[] buffer = new byte[256];
			stream.ReadBytes(buffer, length);
			buffer[length] = 0;
			Url = Encoding.UTF8.GetString(buffer, 0, length);
		}
		long position = stream.Position;
		Children = new List<BaseDescriptor>();
		DescriptorReader reader = new DescriptorReader();
		// Children are read only from the remaining size minus the bytes already consumed by the
		// flags and URL.
		LimitedStream limited = new LimitedStream(stream, position, size - (uint) (position - start));
		BaseDescriptor descriptor;
		while ((descriptor = reader.ReadDescriptor(limited)) != null) {
			Children.Add(descriptor);
		}
	}
	public override void WriteContent(BoxStream stream) {
		// 10-bit id, the URL flag, then 5 reserved bits set to 1.
		stream.WriteUInt16((ushort) ((Identifier << 6) | (HasUrl ? 32 : 0) | 31));
		if (HasUrl) {
			byte[] url = Encoding.UTF8.GetBytes(Url);
			// The length prefix is a single byte, so the URL must encode to at most 255 bytes.
			stream.WriteUInt8((byte) url.Length);
			stream.WriteBytes(url, url.Length);
		}
		foreach (BaseDescriptor child in Children) {
			child.Write(stream);
		}
	}
}
