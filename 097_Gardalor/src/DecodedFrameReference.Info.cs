using System;
using Gardalor;

/// <summary>
/// The frame-info, decoded-frame and byte-access members of the reference, in the property form the decoding
/// system reads them (its own methods of the same names stay), over the shared decoded frame.
/// </summary>
public partial class DecodedFrameReference
{
    int IVideoFrameInfo.Width { get { return _frame.Width; } }

    int IVideoFrameInfo.Height { get { return _frame.Height; } }

    int IVideoFrameInfo.Stride { get { return _frame.Stride; } }

    McPixelFormats IVideoFrameInfo.Format { get { return _frame.Format; } }

    DateTime IVideoFrameInfo.TimeStamp { get { return _frame.TimeStamp; } }

    Guid IVideoFrameInfo.SourceId { get { return _frame.SourceId; } }

    bool IVideoFrameInfo.IsKeyFrame { get { return FrameFormatHelper.IsKey(_frame.EncodingFormat); } }

    FrameEncodingFormats IVideoFrameInfo.EncodingFormat { get { return _frame.EncodingFormat; } }

    int IVideoFrameInfo.DependenciesCount { get { return _frame.DependenciesCount; } }

    int IVideoFrameInfo.Sequence { get { return (int)_frame.id.NumInSeq; } }

    VideoRequiredTypes IVideoFrameInfo.OptionalTypes { get { return _frame.InputRequirement; } }

    DateTime IDecodedFrame.ReceivedTime { get { return _frame.ReceivedTime; } }

    bool IDecodedFrame.HasDependencies { get { return FrameFormatHelper.HasDependencies(_frame.EncodingFormat); } }

    FrameEncodingFormats IDecodedFrame.EncodingFormat { get { return _frame.EncodingFormat; } }

    public byte[] ToBytes()
    {
        return Payload();
    }

    public byte[] GetDecodedData()
    {
        return Payload();
    }

    public int GetWidth()
    {
        return _frame.Width;
    }

    public int GetHeight()
    {
        return _frame.Height;
    }

    public int GetStride()
    {
        return _frame.Stride;
    }
}

/// <summary>
/// A counted copy of a decoded frame reference (DecodedFrameReference.CopyReference): disposed once, like the
/// reference it was made from.
/// </summary>
public interface IFrameCopy : IReferencedData
{
}

/// <summary>
/// The decoded frame's picture as DecodedFrameReference takes it: its own pixel bytes (as GetImageData(false)
/// gives them), shared with the frame or, with cloneMemory, copied so the image outlives the frame.
/// </summary>
internal static class FrameImageDecoderImageExtensions
{
    public static ImageData ToImageData(this FrameImageDecoder frame, bool cloneMemory)
    {
        if (!cloneMemory)
            return frame.GetImageData(false);
        var data = (byte[])frame.DecodedItem;
        return new ImageData(frame.Width, frame.Height, data == null ? null : (byte[])data.Clone(), frame.TimeStamp, 24, BitMath.CalculateStride(frame.Width, 24));
    }
}
