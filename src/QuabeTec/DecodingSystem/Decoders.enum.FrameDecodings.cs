/*
 * Byte-sized decoding extents; Count, after Another, equals 6, the number of members before it.
 */
namespace QuabeTec.DecodingSystem
{
	public enum FrameDecodings : byte
	{
		Full,
		Partly,
		OnlyDetection,
		PartlyIntersected,
		PartlyIncluded,
		Another,
		Count
	}
}
