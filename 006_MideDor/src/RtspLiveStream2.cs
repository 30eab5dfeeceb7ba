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

	/// <summary>
	/// Named by LtvCameraPlugin's fcgi recorders (their driver DvrVideoStreamProvider, joined here): the stream's
	/// resolution and frame rate set on the camera as the sister ITX driver CameraStreamProvider2 (MideDor.8.Itx.cs) does,
	/// the codec settings read from /cgi-bin/action.fcgi (action=get_setup&amp;menu=video.codec), the stream's
	/// resolutionN/fpsN (0 for the main stream, 1 otherwise) replaced and the settings posted back with set_setup.
	/// </summary>
	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		if (subParams.IsUsingCamResolutionSetting && subParams.IsUsingCamFrameRateSetting)
			return;
		var credential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
		string url = string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi");
		string number = subParams.StreamType == Gardalor.StreamTypes.Primary ? "0" : "1";
		string[] settings = HttpDeviceHelper.SendRequest(credential, url, "action=get_setup&menu=video.codec", System.Text.Encoding.ASCII).Split('&');
		for (int i = 0; i < settings.Length; i++)
		{
			if (!subParams.IsUsingCamResolutionSetting && settings[i].StartsWith("resolution" + number + "="))
				settings[i] = "resolution" + number + "=" + ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
			if (!subParams.IsUsingCamFrameRateSetting && settings[i].StartsWith("fps" + number + "="))
				settings[i] = "fps" + number + "=" + subParams.LiveFrameRate;
		}
		HttpDeviceHelper.SendRequest(credential, url, "action=set_setup&menu=video.codec&" + string.Join("&", settings), System.Text.Encoding.ASCII);
	}
}
