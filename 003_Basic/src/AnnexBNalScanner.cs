/*
 * Configures the base splitter to find start codes with a 32-bit search, and maps each unit's
 * first header byte to its nal_unit_type, its low five bits.
 */
using System;

public class AnnexBNalScanner : BufferSplitterBase
{
	public AnnexBNalScanner() : 
		base(H264FrameBuilder.StartCodeMask, 4, new Func<byte[], int, int, uint, int>(ByteSearch.IndexOfUInt32), false)
	{
	}

	protected override int MapByte(int first_NAL_header_byte)
	{
		return first_NAL_header_byte & 31;
	}

	/// <summary>
	/// Only IDR and non-IDR slices and the STAP and FU packet types 24, 25, 28 and 29 count as
	/// significant.
	/// </summary>
	protected override bool IsSignificant(int nal_unit_type)
	{
		return nal_unit_type == 5 || nal_unit_type == 1 || nal_unit_type == 24 || nal_unit_type == 25 || nal_unit_type == 28 || nal_unit_type == 29;
	}
}
