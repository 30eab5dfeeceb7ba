/*
 * Opens an RTSP stream after asking the device's portset CGI page for its RTSP port. It also picks
 * an audio path suffix from the stream type, then hands the opening itself to the base
 * RtspFrameProvider.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;
using System.Threading;

public class PortSetQueryStream : RtspFrameProvider
{
	
	
	public PortSetQueryStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base (conParams, subParams) 
	{
	}
	
	
	protected override bool OpenStream(CancellationToken cancellationToken)
	{
		// Port 80 must be set first because the query URL below is built from ipAddress and port.
		// The port found by the query then replaces it.
		base.SetServerAndPort(80);
		
		port = RtspPortDetector.DetectRtspPort(string.Format("http://{0}:{1}{2}", ipAddress, port, "/cgi-bin/portset.cgi?get=49.32249560859054"), credentials);
		
		// Other stream types leave auxiliaryText unchanged.
		if  (subParams.StreamType == Gardalor.StreamTypes.Main)
		{
			auxiliaryText = "/g711";
		}
		else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
		{
			auxiliaryText = "/g711v2";
		}
		
		bool result = base.OpenStream(cancellationToken);
		
		return result;
	}
}
