internal class RtspStream : CameraStreamBase
{
    public RtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        // Primary maps to /ch2. Every other stream type, including secondary, maps to /ch3.
        if (SubParams.StreamType == Gardalor.StreamTypes.Primary)
            return "/ch2";
        else
            return "/ch3";
    }

    protected override int GetDefaultPort()
    {
        // This is the standard RTSP port.
        return 554;
    }
}
