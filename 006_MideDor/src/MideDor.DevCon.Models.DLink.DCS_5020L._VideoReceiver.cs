/*
 * Supplies an MJPEG video stream read from /mjpeg.cgi, with one stream-settings option enabled.
 */
using Gardalor.RealTimeFrameProviding;

internal class MjpegStream : VideoStreamBase3
{
	public MjpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		StreamSettings.SetOption(true);
	}

	protected override string GetStreamPath()
	{
		return "/mjpeg.cgi";
	}
}
