using Gardalor;
using Gardalor.RealTimeFrameProviding;


class RtspStreamFrameProvider : RtspStreamBase2
{
	public RtspStreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{ }

	/// <summary>
	/// Main streams use "/stream1", all others "/stream2", always on port 554.
	/// </summary>
	protected override string GetStreamPath() => subParams.StreamType == StreamTypes.Main ? "/stream1" : "/stream2"; protected override int GetRtspPort() => 554;
}
