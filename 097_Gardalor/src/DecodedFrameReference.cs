/*
 * Wraps a FrameImageDecoder as one counted reference to it and exposes its size, format,
 * timestamps, payload and image data through several frame interfaces. Each wrapper holds one
 * consumer count on the decoder: CopyReference and CreateLease add a count before handing out a
 * new wrapper, and Dispose gives the count back once. Most accessors read straight from the
 * decoder, so they must not be called after Dispose has cleared it.
 */
using System;
using System.Drawing;
using System.Text;

public partial class DecodedFrameReference : IDisposable,
    BufferKey, IByteSegmentSource, IDecodedFrame, IVideoFrameInfo, Gardalor.IReferencedData, IFrameCopy
{
    #region Public & Private: Fields

    private FrameImageDecoder _frame;

    #endregion

    #region Public: Methods

    /// <summary>
    /// Adds no consumer itself; it takes over a count the caller has already added, as
    /// CopyReference does.
    /// </summary>
    public DecodedFrameReference(FrameImageDecoder vFrame)
    {
        if (vFrame == null)
            throw new ArgumentNullException(nameof(vFrame));

        _frame = vFrame;
    }
    /// <summary>
    /// A count is released only for a reference-counted decoder, and the _disposed check makes a
    /// later call return before it touches the cleared _frame.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed && _frame.IsReferenceCounted)
        {
            _disposed = true;
            _frame.DelConsumers(1);
            _frame = null;
        }
    }
    public IDecodedFrame CloneAsInterface()
    {
        return (IDecodedFrame)CreateReferencedCopy();
    }

    public Gardalor.IReferencedData CreateReferencedCopy()
    {
        return CopyReference();
    }
    public int OffsetX()
    {
        return _frame.ReferenceWidth;
    }

    public int OffsetY()
    {
        return _frame.ReferenceHeight;
    }

    public int Width()
    {
        return _frame.Width;
    }

    public int Height()
    {
        return _frame.Height;
    }

    public int Stride()
    {
        return _frame.Stride;
    }

    public Gardalor.McPixelFormats PixelFormat()
    {
        return _frame.Format;
    }

    public Guid FrameGuid()
    {
        return _frame.SourceId;
    }

    public DateTime Timestamp()
    {
        return _frame.TimeStamp;
    }

    public bool IsEncoded()
    {
        return FrameFormatHelper.IsKey(_frame.EncodingFormat);
    }

    public DateTime ReceivedTime()
    {
        return _frame.ReceivedTime;
    }

    /// <summary>
    /// Gives null when the decoded item is not a byte array.
    /// </summary>
    public byte[] Payload()
    {
        return _frame.DecodedItem as byte[];
    }

    public Bitmap ToBitmap()
    {
        return _frame.ToBitmap();
    }

    public Gardalor.FrameEncodingFormats Encoding()
    {
        return _frame.EncodingFormat;
    }

    public int Capacity()
    {
        return _frame.DependenciesCount;
    }

    /// <summary>
    /// Adds a consumer before wrapping, so the returned view and this reference each own one count
    /// on the same decoder.
    /// </summary>
    public BufferKey CreateLease()
    {
        _frame.AddConsumers(1);
        return new SharedFrameView(_frame);
    }

    public IFrameCopy CopyReference()
    {
        _frame.AddConsumers(1);
        return new DecodedFrameReference(_frame);
    }

    public IVideoFrameInfo CreateRequirementsLease()
    {
        return (IVideoFrameInfo)CreateLease();
    }

    public Gardalor.VideoRequiredTypes RequiredTypes
    {
        get
        {
            return _frame.OutputRequirement;
        }
    }
    /// <summary>
    /// Both explicit interface versions forward to the public RequiredTypes, so all three report
    /// the decoder's OutputRequirement.
    /// </summary>
    Gardalor.VideoRequiredTypes IByteSegmentSource.RequiredTypes
    {
        get { return RequiredTypes; }
    }
    Gardalor.VideoRequiredTypes IVideoFrameInfo.RequiredTypes
    {
        get { return RequiredTypes; }
    }

    public Gardalor.VideoRequiredTypes SourceRequiredTypes()
    {
        return _frame.InputRequirement;
    }

    /// <summary>
    /// Needs a video encoding and every bit of FullMetaInformation set in OutputRequirement; an
    /// output requirement with only some of those bits gives false.
    /// </summary>
    public bool HasAlphaChannel()
    {
        return FrameFormatHelper.IsVideoFormat(_frame.EncodingFormat) &&
               ((int)_frame.OutputRequirement & (int)Gardalor.VideoRequiredTypes.FullMetaInformation) == (int)Gardalor.VideoRequiredTypes.FullMetaInformation;
    }

    public double ScaleX()
    {
        return 0.0;
    }

    public double ScaleY()
    {
        return 0.0;
    }

    public int PayloadLength()
    {
        return _frame.Bytes.Length;
    }

    public int SequenceNumber()
    {
        return _frame.RenderWidth;
    }

    public int Flags()
    {
        return _frame.RenderHeight;
    }

    public byte[] GetMetadata()
    {
        return _frame.GetProcessedBytes();
    }

    public byte[] GetRawData()
    {
        return _frame.GetRawBytes();
    }

    public Gardalor.RealTimeFrameProviding.FrameId Id
    {
        get
        {
            return _frame.id;
        }
    }

    /// <summary>
    /// Requests the image with cloneMemory set, unlike PeekImage, which requests it without
    /// cloning.
    /// </summary>
    public Gardalor.ImageData TakeImage()
    {
        return _frame.ToImageData(cloneMemory: true);
    }
    public Gardalor.ImageData PeekImage()
    {
        return _frame.ToImageData(cloneMemory: false);
    }

    #endregion

    #region Private: Fields

    /// <summary>
    /// Set once a count has been released; later Dispose calls check it and return.
    /// </summary>
    private volatile bool _disposed;

    #endregion
}
