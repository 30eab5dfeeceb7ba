using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;

/// <summary>
/// h.265 I frame decoder.
/// </summary>
internal class IntraFrameFullDecoder : FullFrameDecoderBase
{
    /// <summary>
    /// The full decoding needs the partial stage first; both lists name only FrameDecodings.Partly.
    /// </summary>
    private static readonly FrameDecodingRule PrimaryRule = new FrameDecodingRule(FrameDecodings.Full,
                                                                                  new FrameDecodings[] { FrameDecodings.Partly },
                                                                                  new FrameDecodings[] { FrameDecodings.Partly });
    private static readonly FrameDecodingRule PartialRule = new FrameDecodingRule(FrameDecodings.Partly,
                                                                                  new FrameDecodings[] { },
                                                                                  new FrameDecodings[] { });

    /// <summary>
    /// Gets self supported encoding.
    /// </summary>
    public override Gardalor.FrameEncodingFormats EncodingFormat
    {
        get
        { return FrameEncodingFormats.H265IFrame; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IntraFrameFullDecoder"/> class.
    /// </summary>
    /// <param name="referencedBytes">The container of the encoding.</param>
    public IntraFrameFullDecoder(IReferencedBytes referencedBytes)
        : base(referencedBytes)
    {
        // Both stages go to one callback, so the same cast and reference step run for each.
        this.RegisterDecoding(PrimaryRule, new DecodeCallback(this.DecodeFrame));
        this.RegisterDecoding(PartialRule, new DecodeCallback(this.DecodeFrame));
    }

    public byte[] ReferenceBytes;

    /// <summary>
    /// Decodes given frame.
    /// </summary>
    /// <param name="frame">The frame to decode.</param>
    /// <returns>The result of decoding.</returns>
    private DecodeStatus DecodeFrame(DecoderBase frame)
    {
        // Only FullBFrameData is accepted here, unlike the h.264 decoders, which take
        // BFrameData; anything else gives Fail.
        var frameData = frame as FullBFrameData;
        if (frameData == null)
            return DecodeStatus.Fail;
        // Reference data is applied first because the shared routine gets only the frame; the
        // field may be null when unset.
        this.ApplyReferenceBytes(frameData, this.ReferenceBytes);
        return this.DecodeFrameInternal(frameData, VideoCodecFrameType.Iframe);
    }
}
