/*
 * Provides an RTSP frame provider whose resolution scale is "1/1" for the High stream type and
 * "1/2" for every other type, with port 554 as the default.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using RtspStreamBase2 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

class MjpegSubStream : RtspStreamBase2
{
	public MjpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {}

    protected string GetResolutionScale()
    {
		return this.subParams.StreamType != Gardalor.StreamTypes.High ? "1/2" : "1/1";
	}

    protected int GetDefaultPort()
    {
	    return 554;
    }
}
