using Gardalor.IpDevices;
using Gardalor.IpDevices.Codecs.VideoStreamTypes.H26x;
using Gardalor.IpDevices.FormatProcessing;
using Gardalor.RealTimeFrameProviding;



internal class RtspPathStream : CameraStreamBase
{
	public RtspPathStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	/// <summary>
	/// The main stream gets "/0" and the sub-stream gets "/1"; any other stream type returns null.
	/// </summary>
	protected override string GetMediaPath()
	{
		string result = null;
		if (subParams.StreamType == StreamTypes.MainStream)
		{
			result = "/0";
		}
		else if (subParams.StreamType == StreamTypes.SubStream)
		{
			result = "/1";
		}
		return result;
	}

	protected override int GetPort()
	{
		// The RTSP port is fixed at 554 and ignores any port in the connection parameters.
		return 554;
	}
}
