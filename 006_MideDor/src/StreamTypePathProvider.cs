/*
 * Maps the selected stream type to an RTSP media path on TCP port 554: Main to /main, Extra to
 * /sub and Third to /third.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Device.Ip.Cameras.Common.Rtp;

class StreamTypePathProvider : RtspFrameProvider
{
	public StreamTypePathProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override string GetMediaPath()
	{
		switch (subParams.StreamType)
		{
			case Gardalor.StreamTypes.Main:
				return "/main";
			case Gardalor.StreamTypes.Extra:
				return "/sub";
			case Gardalor.StreamTypes.Third:
				return "/third";
			// Any other stream type fails the connection with a ConnectionException.
			default:
				throw new ConnectionException("Unknown video stream is selected. Camera supports only three video streams.");
		}
	}

	protected override int GetTcpPort()
	{
		return 554;
	}
}
