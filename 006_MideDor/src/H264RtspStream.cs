using Gardalor.RealTimeFrameProviding;

internal class H264RtspStream : RtspStreamBase2
{
    public H264RtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Both stream options are switched on before the base class uses StreamOptions4.
        StreamOptions4.SetPrimaryOption(true);
        StreamOptions4.SetSecondaryOption(true);
    }

    #region params
    protected override string GetStreamPath()
    {
        return "/h264_stream";
    }

    protected override int GetRtspPort()
    {
        // Fixed at the standard RTSP port 554; a camera configured for another port is not
        // reached.
        return 554;
    }
    #endregion
}
