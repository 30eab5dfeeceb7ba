/*
 * Holds a media header's five 32-bit values, parsed or given directly, and writes them in the
 * order the parser reads them.
 */
using System;

public class MediaHeaderBox : FullBox
{
	public MediaHeaderBox(UInt32 a, BoxStream b)
		:base(a, Mp4BoxTypes.MediaHeaderType, 0, b)
	{
		CreationTime = b.ReadUInt32();
		ModificationTime = b.ReadUInt32();
		Timescale = b.ReadUInt32();
		Duration = b.ReadUInt32();
		LanguageCode = b.ReadUInt32();
	}

	/// <summary>
	/// The fixed size 32 is the 12-byte full-box header plus five 4-byte fields.
	/// </summary>
	public MediaHeaderBox(UInt32 a, UInt32 b, UInt32 d, UInt32 f, UInt32 m)
		:base(32, Mp4BoxTypes.MediaHeaderType)
	{
		CreationTime = a;
		ModificationTime = b;
		Timescale = d;
		Duration = f;
		LanguageCode = m;
	}

	public override void WriteContent(BoxStream a)
	{
		// Field order here must match the parsing constructor, not the property declaration order
		// below.
		a.WriteUInt32(CreationTime);
		a.WriteUInt32(ModificationTime);
		a.WriteUInt32(Timescale);
		a.WriteUInt32(Duration);
		a.WriteUInt32(LanguageCode);
	}

	public UInt32 ModificationTime { get; private set; }
	public UInt32 Timescale { get; private set; }
	public UInt32 LanguageCode { get; private set; }
	public UInt32 Duration { get; private set; }
	public UInt32 CreationTime { get; private set; }
}
