/*
 * Builds the RTSP media path from the channel number and a substream index, and always uses TCP
 * port 554.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

public class RtspStreamClient5 : RtspFrameProvider
{
	public RtspStreamClient5(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override string GetMediaPath()
	{
		// The default stream type maps to 1 and any other to 2; channel 3 with a non-default type
		// gives /3/2.
		var substreamPath = subParams.StreamType == default(Gardalor.StreamTypes) ? 1 : 2;
		return string.Format("/{0}/{1}", conParams.ChannelNum, substreamPath);
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
