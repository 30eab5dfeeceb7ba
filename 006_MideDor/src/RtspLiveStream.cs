/*
 * Supplies the RTSP path and port for live video. Any non-main stream type maps to "1", and the
 * zero-based channel becomes one-based, so channel 0 on the main stream gives /ch1/0 on port 554.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class RtspLiveStream : RtspFrameProvider
{
	public RtspLiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override string GetMediaPath()
	{
		string stream = subParams.StreamType == Gardalor.StreamTypes.Main ? "0" : "1";
		int ch = conParams.ChannelNum + 1;

		string url = String.Format("/ch{0}/{1}", ch, stream);
		return url;
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
