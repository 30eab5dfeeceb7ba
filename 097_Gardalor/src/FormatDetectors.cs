/*
 * FrameDefaults supplies the decoding level used by the frame types, and PartlyDecodedFrame is a
 * video frame reported as ImageFormat2. Its two routes mirror FilterForcedRGBFlip420, but they
 * call TryLoadFrame in merged mode and first make sure the decoder was initialized with
 * CachedBytes. The reload flag from each decode is thrown away.
 */
using Gardalor;
using QuabeTec.DecodingSystem;
using Gardalor.Util;

internal class FrameDefaults : DecodingBase
{
    /// <summary>
    /// Public and writable. The static constructors read it when they build their routes, and
    /// HasDecodedData and IsPartlyDecoded read it on every call.
    /// </summary>
    public static FrameDecodings DefaultDecoding = FrameDecodings.Partly;
}

internal class PartlyDecodedFrame : DoublingFrameBase
{
    static DecodingRoute mInfoMergedYCbCr;
    static DecodingRoute mInfoNotMergedYCbCr;

    /// <summary>
    /// Initialization data for the decoder, compared against the decoder's SpecInitData before each
    /// decode.
    /// </summary>
    public byte[] CachedBytes;

    static PartlyDecodedFrame()
    {
        DecodingRoute FormatMergedYCbCr = new DecodingRoute(DecodingBase.BaseDecoding, new[] { FrameDefaults.DefaultDecoding }, new[] { FrameDefaults.DefaultDecoding });
        DecodingRoute FormatNotMergedYCbCr = new DecodingRoute(FrameDefaults.DefaultDecoding, new FrameDecodings[0], new FrameDecodings[0]);
        mInfoMergedYCbCr = FormatMergedYCbCr;
        mInfoNotMergedYCbCr = FormatNotMergedYCbCr;
    }

    public PartlyDecodedFrame(IReferencedBytes headerFrame)
        : base(headerFrame)
    {
        RegisterDecoder(mInfoMergedYCbCr, item => GetColorMerged420(item, false));
        RegisterDecoder(mInfoNotMergedYCbCr, item => GetColorMerged420(item, true));
    }

    public override bool HasDecodedData
    {
        get { return IsDecodedIn(FrameDefaults.DefaultDecoding); }
    }

    public override bool IsPartlyDecoded()
    {
        return TryDecode(FrameDefaults.DefaultDecoding);
    }

    bool GetColorMerged420(DecoderSession item, bool isNotMerged)
    {
        var r = (VideoDecoderBase) item;
        {
            ApplyRequestBytes(r);
            // The reload request is kept in a local and dropped once the call returns.
            bool needReloadFromUnmanaged = false;
            return TryLoadFrame(r, true, !isNotMerged, ref needReloadFromUnmanaged);
        }
    }

    void ApplyRequestBytes(VideoDecoderBase src)
    {
        // Re-initializes when the decoder is unavailable or holds different init data, so matching
        // data skips the cost of initializing again.
        if (!src.IsAvailable || !EqualityHelper.AreBytesEquals(src.SpecInitData, CachedBytes))
            src.Initialize(CachedBytes);
    }

    public override FrameTypes FrameType
    {
        get { return FrameTypes.Video; }
    }

    public override FrameEncodingFormats EncodingFormat
    {
        get
        {
            return FrameEncodingFormats.ImageFormat2;
        }
    }
}
