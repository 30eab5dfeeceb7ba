/*
 * Picks the RTSP media path by stream type, /main for the main stream and /sub for any other, on
 * fixed port 554.
 */
using Gardalor.RealTimeFrameProviding;

internal class MobotixRtspSource : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
	public MobotixRtspSource(
		ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override string GetMediaPath()
	{
		return subParams.StreamType != Gardalor.StreamTypes.Main ? "/sub" : "/main";
	}
	
	protected override int GetTcpPort()
	{
		return 554;
	}
}
