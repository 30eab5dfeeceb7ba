/*
 * Configures the base RTSP frame provider to fetch the camera's stream from media path "/avc" on
 * TCP port 554, inheriting all other behaviour unchanged.
 */
using Gardalor.RealTimeFrameProviding;
using RtspStreamBase2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

internal class BrilavioPrimeProvider : RtspStreamBase2
{
    public BrilavioPrimeProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override string GetMediaPath()
    {
        return "/avc";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
