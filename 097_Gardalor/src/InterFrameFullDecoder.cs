using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;

/// <summary>
/// h.265 P frame decoder.
/// </summary>
internal class InterFrameFullDecoder : FullFrameDecoderBase
{
    /// <summary>
    /// Full decoding depends on a prior partial stage; both lists hold only FrameDecodings.Partly.
    /// </summary>
    private static readonly FrameDecodingRule PrimaryRule = new FrameDecodingRule(FrameDecodings.Full,
                                                                                  new FrameDecodings[] { FrameDecodings.Partly },
                                                                                  new FrameDecodings[] { FrameDecodings.Partly });
    /// <summary>
    /// Empty lists make this partial stage the starting point for a raw P frame.
    /// </summary>
    private static readonly FrameDecodingRule PartialRule = new FrameDecodingRule(FrameDecodings.Partly,
                                                                                  new FrameDecodings[] { },
                                                                                  new FrameDecodings[] { });

    /// <summary>
    /// Gets self supported encoding.
    /// </summary>
    public override Gardalor.FrameEncodingFormats EncodingFormat
    {
        get
        { return FrameEncodingFormats.H265PFrame; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InterFrameFullDecoder"/> class.
    /// </summary>
    /// <param name="referencedBytes">The container of the encoding.</param>
    public InterFrameFullDecoder(IReferencedBytes referencedBytes)
        : base(referencedBytes)
    {
        // One callback serves both rules, so a change to DecodeFrame reaches both stages.
        this.RegisterDecoding(PrimaryRule, new DecodeCallback(this.DecodeFrame));
        this.RegisterDecoding(PartialRule, new DecodeCallback(this.DecodeFrame));
    }

    /// <summary>
    /// Decodes given frame.
    /// </summary>
    /// <param name="frame">The frame to decode.</param>
    /// <returns>The result of decoding.</returns>
    private DecodeStatus DecodeFrame(DecoderBase frame)
    {
        // Frames must be FullBFrameData; any other type results in Fail.
        var frameData = frame as FullBFrameData;
        if (frameData == null)
            return DecodeStatus.Fail;
        return this.DecodeFrameInternal(frameData, VideoCodecFrameType.Pframe);
    }
}
