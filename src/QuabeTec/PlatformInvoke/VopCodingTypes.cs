namespace QuabeTec.PlatformInvoke
{
	/// <summary>
	/// The coding type of an MPEG-4 video object plane as the native IPP decoders report it (IppH264Native.ToMpeg4FrameType):
	/// the standard's vop_coding_type (I 0, P 1, B 2) and the older decoders' letter codes (assumed: no file names them).
	/// </summary>
	public enum VopCodingTypes
	{
		I = 0,
		P = 1,
		B = 2,
		DeprecatedI = 'I',
		DeprecatedP = 'P',
		DeprecatedB = 'B'
	}
}
