namespace Gardalor.ClientServer.Rtsp.MediaSources
{
    /// <summary>
    /// The kind of frame an RTP stream carries, by which a media track tells whether it takes the frame. An
    /// H.264 key frame is the default.
    /// </summary>
    public enum RtpFrameTypes
    {
        H264I = 0,
        H264P,
        H264B,
        H264Pbe,
        H265I,
        H265P,
        H265VID,
        Mjpeg,
        G711U,
    }
}
