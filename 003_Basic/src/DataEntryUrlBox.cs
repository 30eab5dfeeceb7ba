/*
 * Reads and writes a data-entry URL box whose content is an optional UTF-8 location string,
 * present only when flag bit 1 is clear.
 */
using System;
using System.Text;

public class DataEntryUrlBox : FullBox
{
	#region Construction

	public DataEntryUrlBox()
		:base(12, Mp4BoxTypes.DataEntryUrlType, 0, 0, 1)
	{
	}

	public DataEntryUrlBox(UInt32 a, BoxStream b)
		:base(a, Mp4BoxTypes.DataEntryUrlType, 0, b)
	{
		if ((Flags & 1) == 0)
		{
			// The string fills whatever follows the 12 header bytes, so a 30-byte box yields 18
			// bytes of text.
			var c = (Int32)a - 12;
			if (c > 0)
			{
				var d = new Byte[c];
				b.ReadBytes(d, c);
				Location = Encoding.UTF8.GetString(d, 0, d.Length);
			}
		}
	}

	#endregion

	#region Methods

	public override void WriteContent(BoxStream a)
	{
		if ((Flags & 1) == 0 && Size > 12)
		{
			var b = Encoding.UTF8.GetBytes(Location);
			a.WriteBytes(b, b.Length + 1);
			var c = (Int32)Size - (12 + b.Length + 1);
			while (c-- > 0)
				a.WriteByte(0);
		}
	}

	#endregion

	#region Properties

	public String Location { get; private set; }

	#endregion
}
