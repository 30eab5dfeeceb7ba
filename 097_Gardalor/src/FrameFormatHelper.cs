using Gardalor;

/// <summary>
/// What kind of data a frame encoding carries: a video stream's frames (the codecs whose frames follow on each
/// other, and MJPEG) or a single picture (still image and bitmap formats). Sound formats are neither.
/// </summary>
public static class FrameFormatHelper
{
    public static bool IsVideoFormat(FrameEncodingFormats format)
    {
        switch (format)
        {
            case FrameEncodingFormats.BFrame:
            case FrameEncodingFormats.FfmpegIFrame:
            case FrameEncodingFormats.FfmpegPFrame:
            case FrameEncodingFormats.FullBFrame:
            case FrameEncodingFormats.H264B:
            case FrameEncodingFormats.H264I:
            case FrameEncodingFormats.H264IFrame:
            case FrameEncodingFormats.H264P:
            case FrameEncodingFormats.H264PFrame:
            case FrameEncodingFormats.H264_B_FRAME:
            case FrameEncodingFormats.H264_I_FRAME:
            case FrameEncodingFormats.H264_P_FRAME:
            case FrameEncodingFormats.H265IFrame:
            case FrameEncodingFormats.H265PFrame:
            case FrameEncodingFormats.HEVC_B_FRAME:
            case FrameEncodingFormats.HEVC_I_FRAME:
            case FrameEncodingFormats.HEVC_P_FRAME:
            case FrameEncodingFormats.HevcB:
            case FrameEncodingFormats.HevcI:
            case FrameEncodingFormats.HevcP:
            case FrameEncodingFormats.MJPEG:
            case FrameEncodingFormats.Mjpeg:
            case FrameEncodingFormats.MPEG4_I_FRAME:
            case FrameEncodingFormats.MPEG4_P_FRAME:
            case FrameEncodingFormats.Mpeg4I:
            case FrameEncodingFormats.Mpeg4P:
            case FrameEncodingFormats.MX_PEG_I_FRAME:
            case FrameEncodingFormats.MX_PEG_P_FRAME:
            case FrameEncodingFormats.MxPegI:
            case FrameEncodingFormats.MxPegP:
            case FrameEncodingFormats.VC_I:
            case FrameEncodingFormats.VC_II:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The frame depends on frames before it (a P or B frame of its codec).
    /// </summary>
    public static bool HasDependencies(FrameEncodingFormats format)
    {
        switch (format)
        {
            case FrameEncodingFormats.BFrame:
            case FrameEncodingFormats.FfmpegPFrame:
            case FrameEncodingFormats.FullBFrame:
            case FrameEncodingFormats.H264B:
            case FrameEncodingFormats.H264P:
            case FrameEncodingFormats.H264PFrame:
            case FrameEncodingFormats.H264_B_FRAME:
            case FrameEncodingFormats.H264_P_FRAME:
            case FrameEncodingFormats.H265PFrame:
            case FrameEncodingFormats.HEVC_B_FRAME:
            case FrameEncodingFormats.HEVC_P_FRAME:
            case FrameEncodingFormats.HevcB:
            case FrameEncodingFormats.HevcP:
            case FrameEncodingFormats.MPEG4_P_FRAME:
            case FrameEncodingFormats.Mpeg4P:
            case FrameEncodingFormats.MX_PEG_P_FRAME:
            case FrameEncodingFormats.MxPegP:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// A video frame that holds its whole picture: a key frame of its codec, or an MJPEG picture.
    /// </summary>
    public static bool IsKey(FrameEncodingFormats format)
    {
        return IsVideoFormat(format) && !HasDependencies(format);
    }

    public static bool IsPng(FrameEncodingFormats format)
    {
        return format == FrameEncodingFormats.Png;
    }

    /// <summary>
    /// A format the video card decodes and shows in place (the GPU decoders' H.264).
    /// </summary>
    public static bool IsDirectViewFormat(FrameEncodingFormats format)
    {
        switch (format)
        {
            case FrameEncodingFormats.H264B:
            case FrameEncodingFormats.H264I:
            case FrameEncodingFormats.H264IFrame:
            case FrameEncodingFormats.H264P:
            case FrameEncodingFormats.H264PFrame:
            case FrameEncodingFormats.H264_B_FRAME:
            case FrameEncodingFormats.H264_I_FRAME:
            case FrameEncodingFormats.H264_P_FRAME:
                return true;
            default:
                return false;
        }
    }

    public static bool IsMjpeg(FrameEncodingFormats format)
    {
        return format == FrameEncodingFormats.MJPEG || format == FrameEncodingFormats.Mjpeg;
    }

    public static bool IsPictureFormat(FrameEncodingFormats format)
    {
        switch (format)
        {
            case FrameEncodingFormats.BMP:
            case FrameEncodingFormats.Bgr24:
            case FrameEncodingFormats.ImageFormat2:
            case FrameEncodingFormats.ImageFormat3:
            case FrameEncodingFormats.IntensityBitmap:
            case FrameEncodingFormats.Jpeg:
            case FrameEncodingFormats.YUV420:
                return true;
            default:
                return false;
        }
    }
}
