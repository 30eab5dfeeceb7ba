using Gardalor.RealTimeFrameProviding;

internal class RtspLiveStream2 : RtspStreamBase2
{
	public RtspLiveStream2(ConnectionParameters conParams, SubStreamParameters subParams) : 
		base(conParams, subParams)
	{ }

	protected override string GetUrlForConnection()
	{
	    // MJPEG takes priority over stream type, so both main and secondary MJPEG streams use the
	    // same jpeg path.
	    if (SubParams.StreamFormat == Gardalor.Config.VideoStreamFormats.VS_MJPEG)
	    {
	        return "/live/jpeg";
	    }
	    
	    if (SubParams.StreamType == Gardalor.StreamTypes.STREAM_MAIN)
	    {
	        return "/live/main";
	    }
	    
	    return "/live/sub";
	}

	/// <summary>
	/// The RTSP port is always 554, whatever port settings are configured.
	/// </summary>
	protected override int GetPort()
	{
		return 554;
	}
}
