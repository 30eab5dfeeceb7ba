/// <summary>
/// RTSP on fixed port 8086 at the root path.
/// </summary>
class MilesightRtspStream : RtspStreamBase
{
    public const int RtspPort = 8086;

    public MilesightRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        // TCP is the only transport tried; UDP is never offered.
        ConnectionTypes = new System.Collections.Generic.List<Basic.Protocols.RtspRtp.Rtsp.ConnectionType>()
        {
            Basic.Protocols.RtspRtp.Rtsp.ConnectionType.TCP
        };
    }


    protected override string GetRequestPath() => "/";

    protected override int GetRtspPort() => RtspPort;
}
