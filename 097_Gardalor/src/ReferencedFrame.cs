/*
 * Describes one video frame: a pixel buffer plus its geometry, pixel format, capture times, id and
 * encoding flags, exposed through several frame interfaces. All fields except the disposed flag
 * are set once in the constructor. Every copy or clone builds a new instance from the same field
 * values, so copies share one buffer array, and Dispose marks only the instance that it is called
 * on.
 */
using System;
using Gardalor;

// ReSharper disable once CheckNamespace
/// <summary>
/// Defines video data, contains references to image and initialization parameters
/// </summary>
internal partial class ReferencedFrame : IDisposable, BufferKey, IDecodedFrame, IVideoFrameInfo, IReferencedData
{
    private readonly byte[] _buffer;
    private readonly FrameEncodingFormats _frameEncodingFormat;
    private readonly VideoRequiredTypes _codecIframeEncoding;
    private readonly VideoRequiredTypes _additionalIframeEncoding;
    private readonly int _xOffset;
    private readonly int _yOffset;
    private readonly int _width;
    private readonly int _height;
    private readonly int _originalWidth;
    private readonly int _originalHeight;
    private readonly int _stride;
    private readonly McPixelFormats _mcPixelFormat;
    private readonly Guid _videoGuid;
    private readonly DateTime _requestTime;
    private readonly DateTime _receiveTime;
    private volatile bool _disposed;

    public byte[] GetPixelData()
    {
        return _buffer;
    }

    public FrameEncodingFormats GetEncodingFormat()
    {
        return _frameEncodingFormat;
    }

    public VideoRequiredTypes GetRequiredTypes()
    {
        return _codecIframeEncoding;
    }

    public VideoRequiredTypes GetPendingRequiredTypes()
    {
        return _additionalIframeEncoding;
    }

    /// <summary>
    /// A ReferencedFrame never reports itself as a copy, including instances made by CreateCopy,
    /// and never as a placeholder.
    /// </summary>
    public bool IsCopy()
    {
        return false;
    }

    /// <summary>
    /// Saturation and video-writer interval are not held by this type and are reported as zero.
    /// </summary>
    public double GetSaturation()
    {
        return 0;
    }

    public double GetVideoWriterFrameInterval()
    {
        return 0;
    }

    /// <summary>
    /// The scaled size reports the original width and height given to the constructor, while
    /// GetWidth and GetHeight report the area that starts at the crop offsets.
    /// </summary>
    public int GetScaledWidth()
    {
        return _originalWidth;
    }

    public int GetScaledHeight()
    {
        return _originalHeight;
    }

    public int GetCropX()
    {
        return _xOffset;
    }

    public int GetCropY()
    {
        return _yOffset;
    }

    public int GetWidth()
    {
        return _width;
    }

    public int GetHeight()
    {
        return _height;
    }

    public int GetStride()
    {
        return _stride;
    }

    public McPixelFormats GetPixelFormat()
    {
        return _mcPixelFormat;
    }

    public Guid GetFrameId()
    {
        return _videoGuid;
    }

    public DateTime GetCaptureStartTime()
    {
        return _requestTime;
    }

    public bool IsPlaceholder()
    {
        return false;
    }

    public DateTime GetCaptureEndTime()
    {
        return _receiveTime;
    }

    /// <summary>
    /// Values are stored as given without validation; codecIframeEncoding is returned by
    /// GetRequiredTypes and additionalIframeEncoding by GetPendingRequiredTypes.
    /// </summary>
    public ReferencedFrame(int xOffset, int yOffset, byte[] buffer, int width, int height, int stride, DateTime requestTime, DateTime receiveTime, Guid videoGuid, McPixelFormats mcPixelFormat, int originalWidth, int originalHeight, FrameEncodingFormats frameEncodingFormat, VideoRequiredTypes codecIframeEncoding, VideoRequiredTypes additionalIframeEncoding)
    {
        _xOffset = xOffset;
        _yOffset = yOffset;
        _buffer = buffer;
        _width = width;
        _height = height;
        _stride = stride;
        _requestTime = requestTime;
        _receiveTime = receiveTime;
        _videoGuid = videoGuid;
        _mcPixelFormat = mcPixelFormat;
        _originalWidth = originalWidth;
        _originalHeight = originalHeight;
        _frameEncodingFormat = frameEncodingFormat;
        _codecIframeEncoding = codecIframeEncoding;
        _additionalIframeEncoding = additionalIframeEncoding;
    }

    /// <summary>
    /// Only sets the volatile disposed flag; the buffer is left untouched and repeated calls return
    /// early.
    /// </summary>
    public void Dispose()
    {
        if(_disposed)
            return;

        _disposed = true; 
    }

    /// <summary>
    /// The copy holds the same byte array reference, so pixel writes through either instance are
    /// visible in both.
    /// </summary>
    public BufferKey CreateCopy()
    {
        return new ReferencedFrame(_xOffset, _yOffset, _buffer, _width, _height, _stride, _requestTime, _receiveTime,
            _videoGuid, _mcPixelFormat, _originalWidth, _originalHeight, _frameEncodingFormat, _codecIframeEncoding, _additionalIframeEncoding);
    }

    /// <summary>
    /// Every clone method goes through CreateCopy; the casts succeed because the copy is a
    /// ReferencedFrame implementing each interface.
    /// </summary>
    public IVideoFrameInfo CloneAsRawFrame()
    {
        return (IVideoFrameInfo)CreateCopy();
    }

    public IReferencedData CreateReferencedCopy()
    {
        return CreateCopy();
    }

    public IDecodedFrame CloneAsReferencedFrame()
    {
        return (IDecodedFrame)CreateReferencedCopy();
    }
}
