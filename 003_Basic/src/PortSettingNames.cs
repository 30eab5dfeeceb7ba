/// <summary>
/// Key strings naming the PTZ and RTSP port name and comment settings.
/// </summary>
public static class PortSettingNames
{
    public const string PtzPortNameKey = "PtzPortName";
    public const string PtzPortCommentKey = "PtzPortComment";
    public const string RtspPortNameKey = "RtspPortName";
    public const string RtspPortCommentKey = "RtspPortComment";
}
