/*
 * Plays a camera's stream over RTSP, with the media path and the TCP port both taken from a
 * MediaPathBuilder built from the connection parameters.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Codecs.VideoStreamTypes.H26x;
using Gardalor.IpDevices.FormatProcessing;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
// The path builder of this pair (MediaPathBuilder.cs; the left-out Plugin.cs's older pair builds on it too).
using ArecontUrlBuilder = MediaPathBuilder;



public class ArecontRtspStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
	private readonly ArecontUrlBuilder _urlBuilder;

	public ArecontRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_urlBuilder = new ArecontUrlBuilder(conParams);
		// Set after the base constructor has created client, so the session uses TCP transport
		// only.
		client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
	}

	protected override string GetMediaPath()
	{
		return _urlBuilder.CreateMediaPath(base.conParams, base.subParams);
	}

	protected override int GetTcpPort()
	{
		return _urlBuilder.GetRtspPort();
	}
}
