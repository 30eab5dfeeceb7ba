/*
 * Declares a contract for querying a decoder's resolution, acceleration, codec, interlacing and
 * scaling support.
 */
using Gardalor;

public interface IDecoderCapabilities
{
    bool IsResolutionSupported(Int32Size size);
    bool IsHardwareAccelerated();
    bool SupportsCodec();
    bool SupportsInterlacing();
    bool SupportsScaling();
}
