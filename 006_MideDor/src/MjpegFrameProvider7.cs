using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System.Collections.Generic;

/// <summary>
/// Supplies MJPEG video from the camera's "/video?submenu=mjpg" path.
/// </summary>
class MjpegFrameProvider7 : MjpegFrameProviderBase
{
	public MjpegFrameProvider7(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }
	protected override string GetStreamPath() => "/video?submenu=mjpg";

	protected override void HandleData(ByteDataChunk b, string a, Dictionary<string, string> c)
	{
		// Every received chunk is passed to the frame receiver; the header name and header
		// dictionary are not used.
		FrameDispatcher2.Dispatch(b, true, FrameReceiver);
	}
}
