/*
 * Streams RTSP on fixed port 554, using "/stream1" for the main stream and "/stream2" for any
 * other stream type.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;


class RtspStreamFrameProvider : RtspFrameProvider
{
	public RtspStreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{ }

	protected override string GetMediaPath() => subParams.StreamType == Gardalor.StreamTypes.Main ? "/stream1" : "/stream2"; protected override int GetTcpPort() => 554;
}
