/// <summary>
/// Picks the RTSP media path by stream type, "/ch2" for Primary and "/ch3" for any other, on fixed
/// TCP port 554.
/// </summary>
internal class RtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public RtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
            return "/ch2";
        else
            return "/ch3";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
