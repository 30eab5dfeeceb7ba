/*
 * Maps a video stream format to the display name used for it. HEVC, H264, MJPEG and MPEG4 each
 * have their own name, and any other value gets a fallback.
 */
using Gardalor.Config;

public class VideoFormatNames
{
    public const string H265Name = "HEVC - H.265";
    public const string H264Name = "H264";
    public const string Mpeg4Name = "MPEG4";
    public const string MjpegName = "MJPEG";

    public static string GetString(VideoStreamFormats videoFormat)
    {
        switch (videoFormat)
        {
            case VideoStreamFormats.HEVC:
                return H265Name;
            case VideoStreamFormats.H264:
                return H264Name;
            case VideoStreamFormats.MJPEG:
                return MjpegName;
            case VideoStreamFormats.MPEG4:
                return Mpeg4Name;
        }

        // Any value not matched above, including a numeric value the enum does not define, returns
        // this string.
        return "Not Selected";
    }
}
