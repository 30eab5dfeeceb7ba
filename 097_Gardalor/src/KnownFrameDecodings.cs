/*
 * Holds the BMP decoding value in a mutable static field; only subclasses can instantiate.
 */
using QuabeTec.DecodingSystem;

public class KnownFrameDecodings {
    public static FrameDecodings BmpFrameDecoding;

#pragma warning disable 1591
    protected KnownFrameDecodings() { }
    static KnownFrameDecodings() { }
#pragma warning restore 1591
}
