/*
 * Before the base RtspFrameProvider opens the stream, this reads the RTSP port from the device's
 * portset CGI page and sets the audio path suffix for the main or extra stream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using System.Threading;

public class PortSetSecondaryStream : RtspFrameProvider
{
	
	
	public PortSetSecondaryStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base (conParams, subParams) 
	{
	}
	
	
	protected override bool OpenStream(CancellationToken cancellationToken)
	{
		// The query URL is built from port, so the HTTP port 80 must be in place before it. The
		// detected RTSP port then overwrites it.
		base.SetServerAndPort(80);
		
		string portSetUrl = string.Format("http://{0}:{1}{2}", ipAddress, port, "/cgi-bin/portset.cgi");
		port = RtspPortDetector.DetectRtspPort(portSetUrl, credentials);
		
		// Stream types other than main and additional keep the current auxiliaryText.
		switch (subParams.StreamType)
		{
			case Gardalor.StreamTypes.Main:
				auxiliaryText = "/g711";
				break;
			case Gardalor.StreamTypes.Extra:
				auxiliaryText = "/g711v2";
				break;
		}
		
		return base.OpenStream(cancellationToken);
	}
}
