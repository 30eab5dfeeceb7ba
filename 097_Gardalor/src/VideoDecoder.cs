/*
 * Defines an abstract video decoder contract. Subclasses supply initialization with extradata,
 * three decode variants that fill a FrameTransferData, and the SpecInitData and IsInitialized
 * state. The class also holds protected frame geometry fields and an assignable FrameImageDecoder
 * output sink.
 */
using Gardalor;
using QuabeTec.Decoders.Video.Common;

public abstract class VideoDecoder : VideoDecoderBase2
{
    // Поля
    protected int Width;
    protected int Height;
    protected McPixelFormats PixelFormat;
    protected int Stride;
    protected int FrameCount;

    // Свойства
    public abstract byte[] SpecInitData
    {
        get;
    }

    public abstract bool IsInitialized
    {
        get;
    }

    public FrameImageDecoder OutputSink
    {
        get;
        set;
    }

    /// <summary>
    /// Always returns true, and subclasses cannot override it because it is not virtual.
    /// </summary>
    public bool IsDecodingSupported
    {
        get { return true; }
    }

    // Методы
    public abstract int Initialize(byte[] specInitData);
    public abstract DecodeStatus Decode(VideoPacket packet, VideoFormatInfo format, ref FrameTransferData transferData);
    public abstract DecodeStatus DecodeFrame(VideoPacket packet, VideoFormatInfo format, ref FrameTransferData transferData);
    public abstract DecodeStatus DecodeAndFlush(VideoPacket packet, VideoFormatInfo format, ref FrameTransferData transferData);
}
