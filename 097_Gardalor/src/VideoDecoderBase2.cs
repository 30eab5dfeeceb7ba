/*
 * The base TryDecodeFrame returns false without touching the buffer or stride.
 */
using Gardalor;

public abstract class VideoDecoderBase2 : DecoderBase
{
    public virtual bool TryDecodeFrame(ref byte[] buffer, ref int stride, Int32Size size)
    {
        return false;
    }
}
