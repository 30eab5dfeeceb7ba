/*
 * Opens an RTSP stream on port 554, picking the media path from the requested substream type: main
 * uses /ch0.h264 and alternative uses /ch1.h264.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

public class PathSelectingRtspStream : RtspFrameProvider
{
	public PathSelectingRtspStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken b)
	{
		base.SetServerAndPort(554);
		// Any other stream type leaves auxiliaryText as it was before the base open.
		if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
		{
			this.auxiliaryText = "/ch0.h264";
		}
		else if (this.subParams.StreamType == Gardalor.StreamTypes.Alternative)
		{
			this.auxiliaryText = "/ch1.h264";
		}
		return base.OpenStream(b);
	}
}
