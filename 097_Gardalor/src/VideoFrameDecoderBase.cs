using Gardalor;

/// <summary>
/// Base class of h.264 frame decoders.
/// </summary>
internal abstract class VideoFrameDecoderBase : PartialFrameDecoder
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoFrameDecoderBase"/> class.
    /// </summary>
    /// <param name="referencedBytes">The container of the encoding.</param>
    protected VideoFrameDecoderBase(IReferencedBytes referencedBytes)
        : base(referencedBytes)
    {
    }
}
