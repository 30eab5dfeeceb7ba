/*
 * Frame sequence decoding direction; Unspecified is 0, the default value.
 */
namespace QuabeTec.DecodingSystem
{
	internal enum FramesSequenceDecodingDirection
	{
		Unspecified,
		ForwardDefault,
		Reverse
	}
}
