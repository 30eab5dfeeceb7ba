/*
 * Plain data holder pairing one decoding with the decodings it requires and those it may use; the
 * constructor stores the given arrays as passed.
 */
using QuabeTec.DecodingSystem;

public class FrameDecodingRule
{
    public FrameDecodings Decoding;
    public FrameDecodings[] RequiredDecodings;
    public FrameDecodings[] OptionalDecodings;

    public FrameDecodingRule(FrameDecodings mainDecodings, FrameDecodings[] requiredDecodings, FrameDecodings[] optionalDecodings)
    {
        Decoding = mainDecodings;
        RequiredDecodings = requiredDecodings;
        OptionalDecodings = optionalDecodings;
    }
}
