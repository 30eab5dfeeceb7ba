using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;

/// <summary>
/// h.264 P frame decoder.
/// </summary>
internal class InterFrameDecoder : VideoFrameDecoderBase
{
    /// <summary>
    /// Frames that reach this rule must first have been decoded partly; both lists hold only
    /// FrameDecodings.Partly.
    /// </summary>
    private static readonly FrameDecodingRule PrimaryRule = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding,
                                                                                  new FrameDecodings[] { FrameDecodings.Partly },
                                                                                  new FrameDecodings[] { FrameDecodings.Partly });
    /// <summary>
    /// Empty lists give the partial stage no dependencies, so a raw P frame starts here.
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
        { return FrameEncodingFormats.H264PFrame; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InterFrameDecoder"/> class.
    /// </summary>
    /// <param name="referencedBytes">The container of the encoding.</param>
    public InterFrameDecoder(IReferencedBytes referencedBytes)
        : base(referencedBytes)
    {
        // Both rules share one callback, so changing DecodeFrame changes both stages.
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
        // Input that is not BFrameData yields Fail instead of throwing.
        var frameData = frame as BFrameData;
        if (frameData == null)
            return DecodeStatus.Fail;
        return this.DecodeFrameInternal(frameData, VideoCodecFrameType.Pframe);
    }
}
