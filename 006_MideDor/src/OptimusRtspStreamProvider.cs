/*
 * Supplies RTSP settings for Optimus cameras. The constructor makes the inherited client try TCP
 * before HTTP. The overrides give the media path by stream type and the fixed TCP port 554.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.RtspRtp.Rtsp;

internal class OptimusRtspStreamProvider : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
	public OptimusRtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		this.client.ConnectionOrder = Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.FirstTCPThenHTTP;
	}

	protected override string GetMediaPath()
	{
		// Only Main gets /ch01/0; every other stream type gets /ch01/1.
		return this.subParams.StreamType != Gardalor.StreamTypes.Main ? "/ch01/1" : "/ch01/0";
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
