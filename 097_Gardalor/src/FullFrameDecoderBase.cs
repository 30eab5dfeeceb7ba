using Gardalor;

/// <summary>
/// Base class of h.265 frame decoders.
/// </summary>
internal abstract class FullFrameDecoderBase : PartialFrameDecoder
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FullFrameDecoderBase"/> class.
    /// </summary>
    /// <param name="referencedBytes">The container of the encoding.</param>
    protected FullFrameDecoderBase(IReferencedBytes referencedBytes)
        : base(referencedBytes)
    {
    }
}
