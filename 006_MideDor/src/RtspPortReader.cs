using System.Net;
using System.Text.RegularExpressions;

public static class RtspPortReader {
    private const int DefaultRtspPort = 554;

    /// <summary>
    /// Опрашивает камеру для получения значения её RTSP порта
    /// </summary>
    /// <returns>value of rtsp port</returns>
    public static int GetRtspPort(string b, NetworkCredential c) {
        // The response is read up to the first CRLF line and waits at most 15000 ms.
        var response = HttpDeviceHelper.GetTextWithOptions(c, b, false, true, null, "\r\n", false, 15000);
        if(string.IsNullOrEmpty(response)) {
            Logger.LogError("8813E58D-71AE-45DA-B66A-CF8C45FDD46C");
            return DefaultRtspPort;
        }

        // Takes the digits that follow RTSP.Port=" in the reply. If nothing matches or the value
        // does not parse, 554 is used.
        return Basic.ConvertHelper.StringToInt(Regex.Match(response, "(?<=RTSP.Port=\")(\\d+)").ToString(), DefaultRtspPort);
    }
}
