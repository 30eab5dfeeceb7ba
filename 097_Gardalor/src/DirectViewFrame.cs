/*
 * Wraps a decoded FrameImageDecoder so it can be shown, copied and read as a frame snapshot. Every
 * copy method funnels into CreateMemoryFrameCopy, which adds a consumer to the shared decoder
 * frame before wrapping it again, and Dispose removes one consumer. Each wrapper of a
 * reference-counted frame therefore holds one reference while it is alive. Display goes through
 * the direct-view decoder service taken from the frame's decoder at construction, while the
 * metadata properties read straight from the wrapped frame.
 */
using Gardalor;
using Gardalor.DirectView.Base;
using Gardalor.DirectView.Decoder;
using System;
using System.Drawing;
using System.Windows;

internal partial class DirectViewFrame : IDisposable, IDecodedFrame, IVideoFrameInfo, IReferencedData, IFrameSnapshot, IDisplayableFrame
{
    private readonly IDirectViewDecoderService _decoderService;

    public IDirectViewDeviceBuffer GetDirectViewBuffer(Int32Rect viewPortRect)
    {
        // Gives null when the decoder offers no direct-view extension.
        return _decoderService?.QueryFrame(viewPortRect);
    }

    public DirectViewFrame(FrameImageDecoder vFrame)
    {
        if (vFrame == null)
            throw new ArgumentNullException(nameof(vFrame));

        _vFrame = vFrame;

        // Construction fails if the frame's decoder is not an ExtendableDecoderBase; the direct-view service
        // may still be null, and then GetDirectViewBuffer returns null.
        var decoderBase = _vFrame.GetInput() as ExtendableDecoderBase;
        if (decoderBase == null)
            throw new NullReferenceException(nameof(decoderBase));
        _decoderService = (IDirectViewDecoderService)decoderBase.GetExtension(typeof(IDirectViewDecoderService));
    }

    public void Dispose()
    {          
        // Repeated Dispose calls release the reference only once; frames that are not reference
        // counted keep their wrapped frame.
        if (_disposed || !_vFrame.IsReferenceCounted)
            return;

        _disposed = true;
        _vFrame.DelConsumers(1);
        // After this, any later property read on this wrapper throws NullReferenceException.
        _vFrame = null;
    }

    public IDecodedFrame CloneAsReferenced()
    {
        return (IDecodedFrame)CreateReferencedCopy();
    }

    public IReferencedData CreateReferencedCopy()
    {
        return (IReferencedData)CreateReferenceCopy();
    }

    public int FrameNumber => _vFrame.ReferenceWidth;
    public int FrameCount => _vFrame.ReferenceHeight;

    public IFrameSnapshot CreateFreshReference()
    {
        return CreateMemoryFrameCopy();
    }

    public bool DisplayOn(IFrameDisplay display)
    {
        // The viewport spans the whole frame from the origin, so the full decoded image is
        // requested.
        Int32Rect viewPortRect = new Int32Rect(0, 0, Width, Height);
        var buffer = GetDirectViewBuffer(viewPortRect);
        // With no direct-view buffer nothing is shown, and the caller gets false.
        if (buffer == null)
            return false;
        return display.DisplayTexture(TimeStamp, buffer);
    }

    public IFrameSnapshot CloneWithOptions(CloneOptions options)
    {
        return CreateMemoryFrameCopy();
    }

    public bool IsReady => true;
    public int FrameWidth => _vFrame.Width;
    public int FrameHeight => _vFrame.Height;
    public int Stride => _vFrame.Stride;
    public McPixelFormats PixelFormat => _vFrame.Format;
    public Guid SourceId => _vFrame.SourceId;
    public DateTime CaptureTime => _vFrame.TimeStamp;
    public bool IsCompressed => FrameFormatHelper.IsKey(_vFrame.EncodingFormat);
    public DateTime ReceivedTime => _vFrame.ReceivedTime;
    public byte[] RawData => _vFrame.DecodedItem as byte[];
    public Bitmap ToBitmap()
    {
        return _vFrame.ToBitmap();
    }
    public FrameEncodingFormats EncodingFormat => _vFrame.EncodingFormat;
    public int BufferSize => _vFrame.DependenciesCount;

    public IVideoFrameInfo CreateReferenceCopy()
    {
        return CreateMemoryFrameCopy();
    }

    public VideoRequiredTypes VideoRequiredType => _vFrame.OutputRequirement;
    public VideoRequiredTypes DecodeRequiredType => _vFrame.InputRequirement;
    /// <summary>
    /// True only when the encoding is a direct-view format and the ShouldLayoutFlip bit is set in
    /// the output requirement; other bits in the mask do not change the result.
    /// </summary>
    public bool UsesDecodingFlag => FrameFormatHelper.IsDirectViewFormat(_vFrame.EncodingFormat) && ((_vFrame.OutputRequirement & VideoRequiredTypes.ShouldLayoutFlip) == VideoRequiredTypes.ShouldLayoutFlip);

    /// <summary>
    /// Non-direct-view formats and decoders that are not an ExtendableDecoderBase both give 0.
    /// </summary>
    public double ScaleX =>
        FrameFormatHelper.IsDirectViewFormat(_vFrame.EncodingFormat)
            ? (_vFrame.GetInput() as ExtendableDecoderBase)?.ScaleX ?? 0
            : 0.0d;
    /// <summary>
    /// Follows the same rule as ScaleX, reading the decoder's vertical scale.
    /// </summary>
    public double ScaleY =>
        FrameFormatHelper.IsDirectViewFormat(_vFrame.EncodingFormat)
            ? (_vFrame.GetInput() as ExtendableDecoderBase)?.ScaleY ?? 0
            : 0.0d;
    public int PayloadLength => _vFrame.Bytes.Length;

    private DirectViewFrame CreateMemoryFrameCopy()
    {
        // The consumer count is raised before the new wrapper is built, so the shared frame stays
        // alive for the copy.
        _vFrame.AddConsumers(1);
        return new DirectViewFrame(_vFrame);
    }

    private FrameImageDecoder _vFrame;
    /// <summary>
    /// Volatile so that the flag written by Dispose is read fresh on any thread.
    /// </summary>
    private volatile bool _disposed;
}
