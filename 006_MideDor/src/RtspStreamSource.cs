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
        // Of multicast UDP, TCP interleaved and plain UDP the base speaks TCP interleaved only.
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }
}
