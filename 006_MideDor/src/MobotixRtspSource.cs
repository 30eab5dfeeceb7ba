using Gardalor.RealTimeFrameProviding;

internal class MobotixRtspSource : RtspStreamBase2
{
	public MobotixRtspSource(
		ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override string GetTransportFormurlationSql()
	{
		// Any stream type other than main maps to the sub path.
		return subParams.StreamType != Gardalor.StreamTypes.main ? "/sub" : "/main";
	}
	
	protected override int GetPort()
	{
		// Standard RTSP port, always used.
		return 554;
	}
}
