/*
 * Provides an RTSP stream on fixed port 554 with TCP and UDP listed as connection types, in that
 * order, and uses path suffix /ch01/0 for the main stream and /ch01/1 for any other stream type.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

class ChannelRtspStream : BaseFrameProvider2
{
    public ChannelRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        connectionTypes = new List<ConnectionType>() { ConnectionType.Tcp, ConnectionType.Udp };
    }

    protected override string GetUrlSuffix()
    {
        if (subParams.StreamType != Gardalor.StreamTypes.Main)
        {
            return "/ch01/1";
        }

        return "/ch01/0";
    }

    protected override int GetPort()
    {
        return 554;
    }
}
