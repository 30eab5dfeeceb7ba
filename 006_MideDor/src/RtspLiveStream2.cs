using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

internal class RtspLiveStream2 : RtspFrameProvider
{
	public RtspLiveStream2(ConnectionParameters conParams, SubStreamParameters subParams) : 
		base(conParams, subParams)
	{ }

	protected override string GetMediaPath()
	{
	    // MJPEG takes priority over stream type, so both main and secondary MJPEG streams use the
	    // same jpeg path.
	    if (SubParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
	    {
	        return "/live/jpeg";
	    }
	    
	    if (SubParams.StreamType == Gardalor.StreamTypes.Main)
	    {
	        return "/live/main";
	    }
	    
	    return "/live/sub";
	}

	/// <summary>
	/// The RTSP port is always 554, whatever port settings are configured.
	/// </summary>
	protected override int GetTcpPort()
	{
		return 554;
	}
}
