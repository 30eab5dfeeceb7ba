using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.RtspRtp.Rtsp;

internal class OptimusRtspStreamProvider : RtspStreamBase2
{
	public OptimusRtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// The stream can be fetched over plain RTP or tunnelled through HTTP.
		this.ConnectionTypes = new List<ConnectionType>() { ConnectionType.Rtp, ConnectionType.RtpOverHttp };
	}

	protected override string GetStreamPath()
	{
		// Any stream type other than Main gets the secondary path /ch01/1.
		return this.subParams.StreamType != StreamTypes.Main ? "/ch01/1" : "/ch01/0";
	}

	protected override int DefaultPort()
	{
		return 554;
	}
}
