/*
 * A video frame reported as ImageFormat3 that registers two decoding routes, both of which call
 * TryLoadFrame in non-merged mode. The first route decodes partly, with a frame descriptor, and
 * the second decodes without one. A reload request from the decoder is collected in partialDone.
 * The routes are static, built once, and shared by every instance.
 */
using Gardalor;
using QuabeTec.DecodingSystem;
using Gardalor.Util;

internal class FilterForcedRGBFlip420 : DoublingFrameBase
{
    static DecodingRoute mInfoMergedYCbCr;
    static DecodingRoute mInfoNotMergedYCbCr;

    /// <summary>
    /// Passed by reference to TryLoadFrame. It becomes true when the decoder's output flags are
    /// nonzero and is never reset in this class.
    /// </summary>
    bool partialDone;

    static FilterForcedRGBFlip420( )
    {
        // The first route starts at BaseDecoding with DefaultDecoding in both arrays, and the
        // second starts at DefaultDecoding with empty arrays.
        DecodingRoute FormatMergedYCbCr = new DecodingRoute(DecodingBase.BaseDecoding, new[] { FrameDefaults.DefaultDecoding }, new[] { FrameDefaults.DefaultDecoding });
        DecodingRoute FormatNotMergedYCbCr = new DecodingRoute(FrameDefaults.DefaultDecoding, new FrameDecodings[0], new FrameDecodings[0]);
        mInfoMergedYCbCr = FormatMergedYCbCr;
        mInfoNotMergedYCbCr = FormatNotMergedYCbCr;
    }

    public bool PartialDone
    {
        get
        {
            return partialDone;
        }
    }

    public FilterForcedRGBFlip420( IReferencedBytes headerFrame )
        : base( headerFrame )
    {
        // isNotMerged false makes partly true, so the first route fills the frame descriptor and
        // the second does not.
        RegisterDecoder(mInfoMergedYCbCr, item => GetColorMerged420(item, false));
        RegisterDecoder(mInfoNotMergedYCbCr, item => GetColorMerged420(item, true));
    }

    public override bool HasDecodedData
    {
        get
        {
            return IsDecodedIn(FrameDefaults.DefaultDecoding);
        }
    }

    /// <summary>
    /// Starts a decode to DefaultDecoding rather than only querying the current state.
    /// </summary>
    public override bool IsPartlyDecoded()
    {
        return TryDecode(FrameDefaults.DefaultDecoding);
    }

    bool GetColorMerged420(DecoderSession item, bool isNotMerged)
    {
        // The cast throws if the session is not a VideoDecoderBase, and merged is always false
        // here.
        var r = (VideoDecoderBase) item;{
            return TryLoadFrame(r, false, !isNotMerged, ref partialDone);
        }
    }

    public override FrameTypes FrameType
    {
        get { return FrameTypes.Video; }
    }

    public override FrameEncodingFormats EncodingFormat
    {
        get
        {
            return FrameEncodingFormats.ImageFormat3;
        }
    }
}
