/*
 * Gives a consumer a view of one decoded video frame that is shared and reference-counted. Each
 * view counts as one consumer. CreateConsumerCopy, and the clone methods built on it, add a
 * consumer and wrap the same frame, and Dispose gives that consumer back once. Most members read
 * straight through to the wrapped frame. Crop instead decodes a region again from the frame's
 * input decoder into a separate frame.
 */
using System;
using System.Drawing;

using Gardalor;


/// <summary>
/// Класс используем как обертку для Frames после декодирования
/// </summary>
partial class SharedFrameView : IDisposable, BufferKey, IDecodedFrame, IVideoFrameInfo, IReferencedData
{
    private FrameImageDecoder _vFrame;
    private volatile bool _isDisposed;

    public SharedFrameView(FrameImageDecoder vFrame)
    {
        if (vFrame == null) throw new ArgumentNullException("vFrame");

        _vFrame = vFrame;
    }


    /// <summary>
    /// Releases the consumer only for reference-counted frames, and only once. For other frames
    /// nothing changes. After a release the reference is cleared, so no other member may be used on
    /// this view.
    /// </summary>
    public void Dispose()
    {
        if (!_isDisposed && _vFrame.IsReferenceCounted)
        {
            _isDisposed = true;
            
            _vFrame.DelConsumers(1);
            _vFrame = null;
        }
    }


    public IDecodedFrame CloneAsInterface()
    {
        return (IDecodedFrame)CreateReferencedCopy();
    }

    public IReferencedData CreateReferencedCopy()
    {
        return CreateConsumerCopy();
    }

    public int OffsetX
    {
        get { return _vFrame.ReferenceWidth; }
    }

    public int OffsetY
    {
        get { return _vFrame.ReferenceHeight; }
    }

    public int Width
    {
        get { return _vFrame.Width; }
    }

    public int Height
    {
        get { return _vFrame.Height; }
    }

    public int Stride
    {
        get { return _vFrame.Stride; }
    }

    public McPixelFormats Format
    {
        get { return _vFrame.Format; }
    }

    public Guid SequenceId
    {
        get { return _vFrame.SourceId; }
    }

    public DateTime CaptureTime
    {
        get { return _vFrame.TimeStamp; }
    }

    public Boolean IsCompressed
    {
        get { return FrameFormatHelper.IsKey(_vFrame.EncodingFormat); }
    }

    public DateTime DecodeTime
    {
        get { return _vFrame.ReceivedTime; }
    }

    public byte[] Data
    {
        get { return _vFrame.DecodedItem as Byte[]; }
    }

    public Bitmap ToBitmap() { return _vFrame.ToBitmap(); }

    public FrameEncodingFormats EncodingFormat { get { return _vFrame.EncodingFormat; } }

    public int Quality
    {
        // Reports the frame's dependency count as its quality value.
        get { return _vFrame.DependenciesCount; }
    }

    public BufferKey Crop(Int32Size rect)
    {
        // Cropping needs a VideoDecoderBase2 input. Any other input, or a failed region decode,
        // returns null instead of a frame.
        VideoDecoderBase2 rvf = _vFrame.GetInput() as VideoDecoderBase2;

        if (rvf == null)
            return null;

        int withOffset = 0;
        byte[] data = null;

        // The decoder fills the buffer and an offset value for the requested size, and both are
        // handed on to the new frame.
        if (!rvf.TryDecodeFrame(ref data, ref withOffset, rect))
            return null;

        return new ReferencedFrame(OffsetX, OffsetY, data, rect.Width, rect.Height, withOffset,
                                   CaptureTime, DecodeTime, SequenceId, Format, Width, Height,
                                   EncodingFormat, RequiredTypes, OptionalTypes);
    }

    public BufferKey CreateConsumerCopy()
    {
        // Each new view owns one consumer count, which its own Dispose later removes. A copy that
        // is never disposed keeps the frame's count raised.
        _vFrame.AddConsumers(1);

        return new SharedFrameView(_vFrame);
    }

    public IVideoFrameInfo Clone()
    {
        return (IVideoFrameInfo)CreateConsumerCopy();
    }

    public VideoRequiredTypes RequiredTypes
    {
        get { return _vFrame.OutputRequirement; }
    }

    public VideoRequiredTypes OptionalTypes
    {
        get { return _vFrame.InputRequirement; }
    }

    public Boolean HasAlpha
    {
        get
        {
            // True only for video formats whose output requirement has the Mask bit set.
            return FrameFormatHelper.IsVideoFormat(_vFrame.EncodingFormat) &&
                   (_vFrame.OutputRequirement & VideoRequiredTypes.Mask) != 0;
        }
    }

    public Double StartTime
    {
        get { return 0.0; }
    }

    public Double EquipmentLongitude
    {
        get { return 0.0; }
    }

    public int DataLength { get { return _vFrame.Bytes.Length; } }

    public ImageData ToImageData()
    {
        return _vFrame.GetImageData(false);
    }
}
