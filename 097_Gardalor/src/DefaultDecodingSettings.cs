/*
 * Exposes a mutable static default decoding level, initially set to partial decoding.
 */
using QuabeTec.DecodingSystem;

class DefaultDecodingSettings : KnownFrameDecodings
{
    public static FrameDecodings DefaultDecodings = FrameDecodings.Partly;
}
