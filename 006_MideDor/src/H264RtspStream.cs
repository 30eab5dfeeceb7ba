using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

internal class H264RtspStream : RtspFrameProvider
{
    public H264RtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Both streams, video and sound, are switched on before the base class uses StreamOptions4.
        StreamOptions4.UseVideo = true;
        StreamOptions4.UseAudio = true;
    }

    #region params
    protected override string GetMediaPath()
    {
        return "/h264_stream";
    }

    protected override int GetTcpPort()
    {
        // Fixed at the standard RTSP port 554; a camera configured for another port is not
        // reached.
        return 554;
    }
    #endregion
}
