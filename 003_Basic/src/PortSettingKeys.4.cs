/// <summary>
/// String keys for the PTZ and RTSP port name and comment settings.
/// </summary>
public static class PortSettingKeys
{
	public const string PtzPortNameKey = "PtzPortName";
	public const string PtzPortCommentKey = "PtzPortComment";

	public const string RtspPortNameKey = "RtspPortName";
	public const string RtspPortCommentKey = "RtspPortComment";
}
