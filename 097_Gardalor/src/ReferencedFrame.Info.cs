using System;
using Gardalor;

/// <summary>
/// The frame-info, decoded-frame and byte-access members of the frame, in the property form the decoding system
/// reads them, over the same fields its methods return.
/// </summary>
internal partial class ReferencedFrame
{
    public int Width { get { return _width; } }

    public int Height { get { return _height; } }

    public int Stride { get { return _stride; } }

    public McPixelFormats Format { get { return _mcPixelFormat; } }

    public DateTime TimeStamp { get { return _requestTime; } }

    public DateTime ReceivedTime { get { return _receiveTime; } }

    public Guid SourceId { get { return _videoGuid; } }

    /// <summary>
    /// The frame holds its whole picture: it needs no frame before it.
    /// </summary>
    public bool IsKeyFrame { get { return true; } }

    public bool HasDependencies { get { return false; } }

    public int DependenciesCount { get { return 0; } }

    public int Sequence { get { return 0; } }

    public FrameEncodingFormats EncodingFormat { get { return _frameEncodingFormat; } }

    public VideoRequiredTypes RequiredTypes { get { return _codecIframeEncoding; } }

    public VideoRequiredTypes OptionalTypes { get { return _additionalIframeEncoding; } }

    public byte[] ToBytes()
    {
        return _buffer;
    }

    public byte[] GetDecodedData()
    {
        return _buffer;
    }
}
