/*
 * Wraps a video frame decoder as a counted reference and exposes its timestamp, format, render
 * size, bytes and image data through the decoded-frame interfaces. CreateReference and the copy
 * methods add a consumer and wrap the same decoder. Dispose releases one consumer, but only when
 * the decoder reports that it is reference-counted.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class ReferencedVideoFrame : IDisposable, IByteSegmentSource, IDecodedFrame, IReferencedData
{
    private FrameImageDecoder vFrame;
    private volatile bool isDisposed = false;

    public ReferencedVideoFrame(FrameImageDecoder vFrame)
    {
        if (vFrame == null)
            throw new ArgumentNullException("vFrame");
        this.vFrame = vFrame;
    }

    /// <summary>
    /// For a decoder that is not reference-counted nothing changes: the flag stays false and the
    /// field is kept. For a counted decoder, the flag limits the release to one call, and the field
    /// is null afterwards.
    /// </summary>
    public void Dispose()
    {
        if (!isDisposed && vFrame.IsReferenceCounted)
        {
            isDisposed = true;
            vFrame.DelConsumers(1);
            vFrame = null;
        }
    }

    /// <summary>
    /// The constructor adds no consumer, so the count is taken here and the new wrapper owns it;
    /// the count is added even when the decoder is not reference-counted.
    /// </summary>
    public ReferencedVideoFrame CreateReference()
    {
        vFrame.AddConsumers(1);
        return new ReferencedVideoFrame(vFrame);
    }

    public IDecodedFrame CreateTypedCopy()
    {
        return (IDecodedFrame)CreateReferencedCopy();
    }

    public IReferencedData CreateReferencedCopy()
    {
        return CreateReference();
    }

    public DateTime ReceivedTime
    {
        get { return vFrame.TimeStamp; }
    }

    public bool HasDependencies
    {
        // Derived from the encoding format on each read rather than stored.
        get { return FrameFormatHelper.HasDependencies(vFrame.EncodingFormat); }
    }

    public FrameEncodingFormats EncodingFormat
    {
        get { return vFrame.EncodingFormat; }
    }

    public int Width
    {
        get { return vFrame.RenderWidth; }
    }

    public int Height
    {
        get { return vFrame.RenderHeight; }
    }

    public byte[] GetEncodedBytes()
    {
        return vFrame.GetProcessedBytes();
    }

    public byte[] GetDecodedBytes()
    {
        return vFrame.GetRawBytes();
    }

    public FrameId Id
    {
        get { return vFrame.id; }
    }

    public Guid SourceId
    {
        get { return vFrame.SourceId; }
    }

    public ImageData GetImageData()
    {
        return vFrame.GetImageData(true);
    }

    public VideoRequiredTypes RequiredTypes
    {
        get { return vFrame.OutputRequirement; }
    }
}
