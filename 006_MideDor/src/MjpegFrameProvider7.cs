/*
 * Receives MJPEG video over HTTP from the "/video?submenu=mjpg" path and passes each received
 * chunk straight to the video source with the configured video codec.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System.Collections.Generic;

class MjpegFrameProvider7 : HttpMediaStreamProviderBase
{
	public MjpegFrameProvider7(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }
	protected override string GetMediaPath() => "/video?submenu=mjpg";

	protected override void ProcessChunk(ByteDataChunk b, string a, Dictionary<string, string> c)
	{
		videoSource.Submit(b, true, videoCodec);
	}
}
