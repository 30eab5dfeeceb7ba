/*
 * Supplies an RTSP frame provider with its TCP port and media path, both taken from fresh CGI
 * queries to the camera. The path comes from fetching the video profiles and letting
 * CameraProfileResolver choose one for this stream's sub-stream parameters.
 */
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RTSP;
using Basic.Device.Ip.Cameras.Common.Rtp;

class WiseNetStreamSource : RtspFrameProvider
{
	#region Private Data Members
	private readonly CameraProfileResolver _substitution;
	private readonly CgiDeviceClient _queryProcessor;
	#endregion

	#region Constructor
	public WiseNetStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_substitution = new CameraProfileResolver(subParams);
		_queryProcessor = new CgiDeviceClient(conParams, null);
	}
	#endregion


	#region GetRtspPort
	protected override int GetTcpPort()
	{
		// Each call sends a new request, and 554 is used when the reply is empty or unparsable.
		int port = _queryProcessor.GetRtspPort();
		
		return port;
	}

	#endregion


	#region FormRtspUrlSubstitution
	protected override string GetMediaPath()
	{
		// A failed query gives an empty list, which the resolver turns into the default profile
		// path.
		List<VideoProfile2> videoProfiles = _queryProcessor.GetVideoProfiles();
		string url = _substitution.GetProfilePath(videoProfiles);

		return url;
	}
	#endregion
}
