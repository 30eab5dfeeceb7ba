/*
 * Decoder kinds with explicit codes; FFmpegH264Hw and FFmpegH264Sw have none given, so they become
 * 203 and 204.
 */
namespace Gardalor
{
    public enum FrameDecoderTypes
    {
        IntelH264Ipp61 = 101,
        FFmpegH264Lav53 = 202,
        FFmpegH264Hw,
        FFmpegH264Sw,
        FFmpegHevc = 502,
        IntelMpeg4Ipp61 = 104,
        FFmpegMpeg4Lav53 = 205,
        NMjpegDecoder = 601,
        FFmpegMjpegDecoder = 602,
        IntelMjpegDecoder = 106,
        FFmpegMxPegDecoder = 702
    }
}
