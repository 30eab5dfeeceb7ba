/*
 * Builds RTSP stream paths: the primary stream maps to /av0_0 and any other stream type maps to
 * /av0_1.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;



internal class RtspStreamProvider2 : StreamProviderBase
{
    public RtspStreamProvider2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        return SubParams.StreamType == Gardalor.StreamTypes.Primary ? "/av0_0" : "/av0_1";
    }

    protected override int GetDefaultPort()
    {
        // 554 is the standard RTSP port.
        return 554;
    }
}
