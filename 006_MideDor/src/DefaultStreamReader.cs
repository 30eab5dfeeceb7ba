using Basic.Device.Ip.Cameras.Common.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The MicroDigital AH recorder's stream (MicroDigitalPlugin's AH type, its RTSP port descriptor): RTSP over TCP, the
/// recorder's channel chosen in the path (channels counted from 0). Port and paths as the other version's AH reader
/// (ChannelRtspSource) gives them.
/// </summary>
internal class DefaultStreamReader : RtspFrameProvider
{
    public DefaultStreamReader(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }

    protected override int GetTcpPort()
    {
        return 5445;
    }

    protected override string GetMediaPath()
    {
        string format = (subParams.StreamType == Gardalor.StreamTypes.Main) ? "/Live/Channel={0}" : "/Stream1/Channel={0}";
        return string.Format(format, conParams.ChannelNum - 1);
    }
}
