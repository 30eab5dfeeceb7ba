using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;

/// <summary>
/// h.264 I frame decoder.
/// </summary>
internal class IntraFrameDecoder : VideoFrameDecoderBase
{
    /// <summary>
    /// Frames that reach this rule must first have been decoded partly; both lists name only
    /// FrameDecodings.Partly, tying the full output to that stage.
    /// </summary>
    private static readonly FrameDecodingRule PrimaryRule = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding,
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
        { return FrameEncodingFormats.H264IFrame; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IntraFrameDecoder"/> class.
    /// </summary>
    /// <param name="referencedBytes">The container of the encoding.</param>
    public IntraFrameDecoder(IReferencedBytes referencedBytes)
        : base(referencedBytes)
    {
        // Both rules go to the same callback, so one method handles the partial stage and the
        // final one alike.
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
        // Any frame that is not BFrameData is turned away with Fail rather than an
        // exception.
        var frameData = frame as BFrameData;
        if (frameData == null)
            return DecodeStatus.Fail;
        // Reference data must be applied before the shared routine runs, because that routine sees
        // only the frame; it may still be null here if never assigned.
        this.ApplyReferenceBytes(frameData, this.ReferenceBytes);
        return this.DecodeFrameInternal(frameData, VideoCodecFrameType.Iframe);
    }
}
