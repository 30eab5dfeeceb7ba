/*
 * Supports opening live RTSP streams. ReadRtspPort queries the camera's RTSP settings page and
 * takes the first run of digits in the reply as the port. BuildStreamPath forms the path from a
 * channel index and a stream index.
 */
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;

internal static class RtspHelper
{
  private static readonly Regex
    digitsPattern = new Regex(@"\d+");

  private const int MainStreamIndex = 0;
  private const int DefaultChannelIndex = 0;
  private const int SubStreamIndex = 1;

  public static int ReadRtspPort(NetworkCredential credentials, string address)
  {
    string getRootProp = string.Format(
      "http://{0}/cgi-bin/rtsp_cgi?action=get&user={1}&pwd={2}", address,
      System.Uri.EscapeDataString(credentials.UserName ?? string.Empty), System.Uri.EscapeDataString(credentials.Password ?? string.Empty));
    string response =
      HttpRequestSender.SendRequest(credentials,
        getRootProp, false, true, null, "\r\n", false, 15000);

    // An empty or null reply falls back to 554, the standard RTSP port.
    if (string.IsNullOrEmpty(response))
    {
      return 554;
    }
    string portString = digitsPattern.Match(response).Value;
    return Basic.ConvertHelper.StringToInt(portString, 554);
  }

  public static string BuildStreamPath(StreamTypes streamType, bool isMultiChannel, int channelNum)
  {
    int streamIndex = 0;
    // Stream types other than Archive and Subframe keep index 0, the main stream.
    switch (streamType)
    {
      case StreamTypes.Archive:
        streamIndex = MainStreamIndex;
        break;
      case StreamTypes.Subframe:
        streamIndex = SubStreamIndex;
        break;
    }
    // Channel numbers are one-based on multi-channel servers: channel 2 with the sub stream gives
    // /av1_1. Single-channel devices always use channel index 0.
    int channelIndex = isMultiChannel ? channelNum - 1 : DefaultChannelIndex;

    return string.Format("/av{0}_{1}", channelIndex, streamIndex);
  }
}
