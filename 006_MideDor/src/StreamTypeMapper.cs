using Gardalor;
using Gardalor.IpDevices;

/// <summary>
/// The MJPEG stream a camera's stream is also served on (MilesightPlugin): the main, extra, second and third extra
/// stream on the first to fourth MJPEG stream; any other on the first.
/// </summary>
static class StreamTypeMapper
{
    public static ChannelStreamTypes GetAssociatedMotionJpegStreamType(StreamTypes streamType)
    {
        switch (streamType)
        {
            case StreamTypes.Extra: return ChannelStreamTypes.MjpegSecondary;
            case StreamTypes.Extra2: return ChannelStreamTypes.ExtendedMjpeg;
            case StreamTypes.Extra3: return ChannelStreamTypes.ExtendedMjpegSecondary;
            default: return ChannelStreamTypes.Mjpeg;
        }
    }
}
