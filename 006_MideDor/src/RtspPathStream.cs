/*
 * Plays an RTSP stream on the standard RTSP port 554, choosing path "/0" for the main stream and
 * "/1" for the extra stream.
 */
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;



internal class RtspPathStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
	public RtspPathStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override string GetMediaPath()
	{
		string result = null;
		if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
		{
			result = "/0";
		}
		else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
		{
			result = "/1";
		}
		// Any other stream type returns null.
		return result;
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
