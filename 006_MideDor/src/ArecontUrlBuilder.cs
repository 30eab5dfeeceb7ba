using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The paths and RTSP port of the Arecont Vision streams (006 ArecontJpegStream, ArecontRtspStream): nothing in the
/// build tells the camera's paths, so each format takes the plainest one, its name (<c>/mjpeg</c>, <c>/h264</c>).
/// </summary>
public class ArecontUrlBuilder
{
	private readonly ConnectionParameters _conParams;

	public ArecontUrlBuilder(ConnectionParameters conParams)
	{
		_conParams = conParams;
	}

	public string CreateMediaPath(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		return subParams.StreamFormat == VideoStreamFormats.H264 ? "/h264" : "/mjpeg";
	}

	/// <summary>The port the address names, else RTSP's 554.</summary>
	public int GetPort()
	{
		return ConnectionParametersExtensions.GetNetworkPortFromAddress(_conParams, 554);
	}
}
