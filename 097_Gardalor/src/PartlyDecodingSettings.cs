/*
 * Exposes FrameDecodings.Partly as a static PartlyDecodingMode key on a DecodingPresets subclass.
 */
using QuabeTec.DecodingSystem;

internal class PartlyDecodingSettings : DecodingPresets
{
	public static FrameDecodings PartlyDecodingMode = FrameDecodings.Partly;
}
