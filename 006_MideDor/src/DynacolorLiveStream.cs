/*
 * Supplies the RTSP path and port for live video. The channel comes from the connection
 * parameters, and the main or secondary substream is chosen from the substream parameters.
 */
using System;
using Gardalor.RealTimeFrameProviding;

internal class DynacolorLiveStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
	public DynacolorLiveStream(
		ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override String GetMediaPath()
	{
		const String realmonitor_channel_subtype_ =
			"/cam/realmonitor?channel={0}&subtype={1}";

		// Channel 0 maps to 1. Channel 2 on a non-primary stream gives channel=2&subtype=1.
		var chan = ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum;

		if (subParams.StreamType == Gardalor.StreamTypes.Primary)
			return String.Format(realmonitor_channel_subtype_, chan, 0);
		else
			return String.Format(realmonitor_channel_subtype_, chan, 1);
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
