/*
 * Media stream provider that forces RTSP over TCP only on port 554. It asks for the main channel
 * path when the stream type is Main and for the sub-channel path for any other type.
 */
using Gardalor;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

public class KenoTcpStreamProvider : BaseAvStreamProvider
{
    public KenoTcpStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : 
        base(conParams, subParams)
    {
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }

    protected override string GetMediaPath()
    {
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            return @"/ch01.264?ptype=tcp";

        return @"/ch01_sub.264?ptype=tcp";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
