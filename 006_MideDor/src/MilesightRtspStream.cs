/// <summary>
/// Pulls RTSP media from port 8086 at path "/" over TCP only. It reuses the base RTSP frame
/// provider and overrides only the connection order, path and port.
/// </summary>
class MilesightRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public const int RtspPort = 8086;

    public MilesightRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        client.ConnectionOrder = Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.OnlyTCP;
    }


    protected override string GetMediaPath() => "/";

    protected override int GetTcpPort() => RtspPort;
}
