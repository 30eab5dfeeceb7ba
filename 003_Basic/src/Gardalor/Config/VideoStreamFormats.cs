namespace Gardalor.Config
{
    /// <summary>
    /// Coding format of a video stream. Names that differ only in spelling (MJPEG, MJpeg, Mjpeg) stand for
    /// one format.
    /// </summary>
    public enum VideoStreamFormats
    {
        None = 0,
        Undefined,
        Invalid,
        Unsupported,
        Default,
        H264,
        H265,
        h264 = H264,
        H_264 = H264,
        HEVC = H265,
        Hevc = H265,
        MJPEG,
        MJpeg = MJPEG,
        Mjpeg = MJPEG,
        mjpeg = MJPEG,
        MjPeg = MJPEG,
        MJpg = MJPEG,
        Mjpg = MJPEG,
        MJPG = MJPEG,
        MotionJPEG = MJPEG,
        MOTIONJPEG = MJPEG,
        JPEG,
        Jpeg = JPEG,
        jpeg = JPEG,
        jpg = JPEG,
        Jpeg2000,
        MPEG4,
        Mpeg4 = MPEG4,
        Mp4 = MPEG4,
        mpeg4 = MPEG4,
        MPeg4 = MPEG4,
        MPEG_4 = MPEG4,
        Mpeg2,
        MPEG2 = Mpeg2,
        MpegPS,
        MP4,
        MxPEG,
        MxPeg = MxPEG,
        MXPEG = MxPEG,
        RFC5109,
    }
}
