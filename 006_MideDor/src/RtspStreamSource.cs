using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Collections.Generic;

/// <summary>
/// Stream source that offers RTSP transports in a fixed order of preference.
/// </summary>
internal class RtspStreamSource : SubStreamSource
{
    public RtspStreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Listed in order: multicast UDP first, then TCP interleaved, then plain UDP.
        ConnectionTypes = new List<ConnectionType>() { ConnectionType.UDP_MULTICAST, ConnectionType.TCP_INTERLEAVED, ConnectionType.UDP };
    }
}
