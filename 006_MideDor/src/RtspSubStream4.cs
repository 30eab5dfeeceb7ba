/*
 * RTSP frame provider whose media path depends on the substream type and whose TCP port is fixed.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

class RtspSubStream4 : RtspFrameProvider
{
    public RtspSubStream4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        // Only Main selects /ch2; any other stream type falls through to /ch3.
        if (SubParams.StreamType == Gardalor.StreamTypes.Main)
            return "/ch2";
        return "/ch3";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
