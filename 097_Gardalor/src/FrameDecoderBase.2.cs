/*
 * Abstract MediaDecoder base for frame decoders. Derived classes implement decoding, reading and
 * extra-data handling. This class holds the frame geometry fields and a helper that copies a
 * decoded image from FrameInput into the RawFrameData output buffer.
 */
using System;
using Gardalor;
using Gardalor.Config;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using CommonTools.Logs;

public abstract class FrameDecoderBase: MediaDecoder
{
    /// <summary>
    /// Defaults to Rgb24, and CopyFrameToOutput derives bytes per pixel from it.
    /// </summary>
    protected Gardalor.McPixelFormats PixelFormat = Gardalor.McPixelFormats.Rgb24;
    /// <summary>
    /// Nothing in this class assigns Width, Height, Stride or RowCount, so derived classes must set
    /// them before they call CopyFrameToOutput.
    /// </summary>
    protected int Width;
    protected int Height;
    protected int Stride;
    protected int RowCount;
    private DecodedFrameBuffer _outputBuffer; 

    public DecodedFrameBuffer OutputBuffer
    {
        get
        {
            return _outputBuffer;
        }
        set
        {
            _outputBuffer = value;
        }
    }
    public override bool SupportsPartialFrames
    {
        get { return true; }
    }

    /// <summary>
    /// The default returns false and leaves packet and packetSize unchanged.
    /// </summary>
    public virtual bool TryGetNextPacket(ref byte[] packet, ref int packetSize, DecodingSubscriber subscriber)
    {
        return false;    
    }

    public abstract byte[] ExtraData
    {
        get;
    }


    public abstract bool HasExtraData
    {
        get;
    }

    public abstract int ApplyExtraData(byte[] spareDataStream);
    

    public abstract bool TryDecodeFrame(Gardalor.IReferencedBytes data, ref Gardalor.VideoRequiredTypes requiredTypes, ref FrameInput input, ref RawFrameData output, DecodingSubscriber subscriber);
    public abstract bool TryReadFrame(Gardalor.IReferencedBytes data, ref Gardalor.VideoRequiredTypes requiredTypes, ref FrameInput input, ref RawFrameData output, DecodingSubscriber subscriber);



    protected void CopyFrameToOutput(FrameInput input, ref RawFrameData output)
    {
        int bytesPerPixel = StreamMath.GetBytesPerPixel(PixelFormat);
        // The segment's Buffer is written back into output.Data through ref, so the caller gets
        // whatever array the helper returns, whether or not it replaced the old one.
        BufferSegment segment = FrameByteOps.EnsureBuffer(output.Data, Width, Height, bytesPerPixel);
        output.Data = segment.Buffer;
        int alignedStride = segment.AlignedStride;

        // Source rows are read with Stride for RowCount rows, and destination rows use the
        // segment's aligned stride, which can differ from Stride.
        BufferCopier.CopyPlane(input.ImageData, output.Data, 0, Stride, RowCount, FrameByteOps.GetLineWidth(Stride, bytesPerPixel), Width, Height, alignedStride);
    }
}
