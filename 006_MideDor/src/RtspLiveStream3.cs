/// <summary>
/// RTSP live stream provider that always uses TCP port 554 and builds its media path from the
/// channel number and the stream type.
/// </summary>
public class RtspLiveStream3 : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public RtspLiveStream3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {}

    protected override string GetMediaPath()
    {
        int a = conParams.ChannelNum;
        int b = (subParams.StreamType == Gardalor.StreamTypes.Primary) ? 1 : 2;
        // Channel 3 gives /Streaming/Unicast/channels/301 for the primary stream and 302 for any
        // other, since the stream digit is padded to two places.
        string s = $"/Streaming/Unicast/channels/{a}{b:00}";
        return s;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
