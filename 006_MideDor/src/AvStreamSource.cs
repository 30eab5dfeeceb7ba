/*
 * RTSP frame provider on port 554 that picks its media path by stream type.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;


internal class AvStreamSource: RtspFrameProvider
{
    public AvStreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

	
    protected override string GetMediaPath()
    {
        // Only Hd gets /av0_0; every other type gets /av0_1.
        if (base.SubParams.StreamType == Gardalor.StreamTypes.Hd)
            return "/av0_0";
        return "/av0_1";
    }


    protected override int GetTcpPort()
    {
        return 554;
    }
}
