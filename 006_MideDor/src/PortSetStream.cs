/*
 * Looks up the RTSP port through the portset CGI page over HTTP and sets the g711 path suffix by
 * stream type. Only then does it let the base class open the stream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;
using System.Threading;

public class PortSetStream : RtspFrameProvider
{
	
	
	public PortSetStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base (conParams, subParams) 
	{
	}
	
	
	protected override bool OpenStream(CancellationToken cancellationToken)
	{
		// This sets the HTTP port 80 that the detection URL uses. The detected RTSP port replaces
		// it, so base.OpenStream connects to that port.
		base.SetServerAndPort(80);
		
		port = RtspPortDetector.DetectRtspPort(string.Format("http://{0}:{1}{2}", ipAddress, port, "/cgi-bin/portset.cgi"), credentials);
		
		// Main and additional streams map to separate paths; other types keep the current auxiliaryText.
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
