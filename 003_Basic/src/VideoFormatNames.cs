/*
 * Maps VideoStreamFormats values to display names kept as public constants, so callers can compare
 * against the same strings that GetString returns.
 */
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class VideoFormatNames
{
    public const string HevcName       = "HEVC - H.265";
    public const string H264Name       = "H264";
    public const string Mpeg4Name      = "MPEG4";
    public const string MjpegName      = "MJPEG";
    public const string MxpegName      = "MxPEG";

    public static string GetString(VideoStreamFormats videoFormat)
    {
        switch (videoFormat)
        {
            case VideoStreamFormats.H265:
                return HevcName;
            case VideoStreamFormats.H264:
                return H264Name;
            case VideoStreamFormats.MJPEG:
                return MjpegName;
            case VideoStreamFormats.MPEG4:
                return Mpeg4Name;
            case VideoStreamFormats.MxPEG:
                return MxpegName;
            // Any other enum value, including an undefined integer cast to the enum, yields "Not
            // Selected" rather than an exception.
            default:
                return "Not Selected";
        }
    }
}
