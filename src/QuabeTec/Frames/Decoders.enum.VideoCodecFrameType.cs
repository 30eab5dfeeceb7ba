/*
 * Video frame kinds I, P and B; None is 0, so default values mean None.
 */
namespace QuabeTec.Frames
{
	public enum VideoCodecFrameType
	{
		None,
		Iframe,
		Pframe,
		Bframe
	}
}
