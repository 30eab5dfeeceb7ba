/// <summary>
/// Setting names under which port names and comments are stored.
/// </summary>
public static class PortSettingKeys
{
    public const string PtzPortNameKey = "PtzPortName";
    public const string PtzPortCommentKey = "PtzPortComment";
    public const string RtspPortNameKey = "RtspPortName";
    public const string RtspPortCommentKey = "RtspPortComment";
}
