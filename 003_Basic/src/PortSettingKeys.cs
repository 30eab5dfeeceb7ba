/*
 * Settings keys for the PTZ and RTSP port names and comments; each value equals its constant's
 * name.
 */
using System.Drawing.Imaging;

public static class PortSettingKeys
{
  public const string PtzPortNameKey = "PtzPortName";
  public const string PtzPortCommentKey = "PtzPortComment";
  public const string RtspPortNameKey = "RtspPortName";
  public const string RtspPortCommentKey = "RtspPortComment";
}
