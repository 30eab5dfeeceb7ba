/// <summary>
/// Реализация RTSP-интерфейса к универсальным RTSP-камерам
/// </summary>
public class RtspSession : RtspPlayRequest
{
	/// <summary>
	/// Passes every argument unchanged to the base. Scale defaults to "1.000", and the format list
	/// and range provider default to null.
	/// </summary>
	public RtspSession(RtspStreamSettings parameters, Gardalor.ITcpClientFactory clientFactory, System.DateTime startTime, System.DateTime finishTime, string scale = "1.000", string preferredVideoFormats = null, IPlayRange descriptionProvider = null) : base(parameters, clientFactory, startTime, finishTime, scale, preferredVideoFormats, descriptionProvider)
	{
	}

	/// <summary>
	/// Ignores videoFormat: VideoStreamInfo picks the codec parser itself from the track's rtpmap.
	/// </summary>
	protected override SdpTrackParser CreateRtspStreamInfo(Gardalor.Config.VideoStreamFormats videoFormat)
	{
		return new VideoStreamInfo();
	}
}
