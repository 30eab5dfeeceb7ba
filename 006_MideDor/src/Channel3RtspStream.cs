/*
 * Supplies an RTSP frame provider with the fixed media path /ch3.h264, forced to TCP-only
 * connections, using the address port or 554.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Protocols.RtspRtp.Rtsp;

public class Channel3RtspStream : RtspFrameProvider
{
	public Channel3RtspStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override NetworkStreamType GetStreamType()
	{
		// Set before delegating, so the TCP-only order is in place when the base type lookup runs.
		this.client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
		return base.GetStreamType();
	}

	protected override string GetMediaPath()
	{
		return "/ch3.h264";
	}

	protected override int GetTcpPort()
	{
		return this.conParams.GetNetworkPortFromAddress(554);
	}
}
