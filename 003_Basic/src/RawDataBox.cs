/*
 * Keeps a descriptor's payload as an opaque byte array: the constructor reads exactly f bytes from
 * the stream, and writing emits them unchanged.
 */
using System;
using Basic.Parsing.ContentLevel.Mp4Parser;

public class RawDataBox : BaseDescriptor
{
	public RawDataBox(BoxStream a, Mp4DescriptorTag b, UInt32 d, UInt32 f)
		:base(b, d, f)
	{
		Data = new Byte[f];
		a.ReadBytes(Data, (Int32)f);
	}

	#region Methods

	public override void WriteContent(BoxStream a)
	{
		a.WriteBytes(Data, Data.Length);
	}
	
	#endregion
	
	#region Properties
	
	public Byte[] Data { get; private set; }
	
	#endregion
}
