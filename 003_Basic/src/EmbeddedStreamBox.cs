/*
 * Defers a box body to its source stream: construction notes where the body starts, and writing
 * copies Size minus HeaderSize bytes from there, then restores the source position.
 */
using System;

public class EmbeddedStreamBox : Mp4Box
{
	public EmbeddedStreamBox(UInt32 a, UInt32 b, UInt64 d, BoxStream f)
		:base(a, b, d)
	{
		Source = f;
		Position = f.Position;
	}

	#region Methods

	public override void WriteBody(BoxStream a)
	{
		if (Source == null || Size < 8)
			throw new Exception("FAILURE");

		var b = Source.Position;

		Source.Seek(Position);

		var f = (Int32)Size - HeaderSize;

		Source.CopyTo(a, f);
		Source.Seek(b);
	}
	
	#endregion

	#region Properties

	public Int64 Position { get; private set; }
	public BoxStream Source { get; private set; }

	#endregion
}
