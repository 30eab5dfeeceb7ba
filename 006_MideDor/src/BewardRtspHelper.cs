/*
 * Supplies the RTSP port and stream path that the stream providers use to open a camera stream.
 * The port is asked from the device's RTSP CGI over HTTP. The path is built from the stream type
 * and channel number.
 */
using System.Text.RegularExpressions;
using System.Net;

using Gardalor;


internal static class BewardRtspHelper
{
    private const int SingleChannelIndex = 0;
    private const int MainStreamIndex = 0;
    private const int ExtraStreamIndex = 1;

    /// <summary>
    /// Определить номер порта, на котором находится устройство.
    /// </summary>
    /// <param name="credentials">Пользователь.</param>
    /// <param name="address">IP-строка.</param>
    /// <returns>Номер порта.</returns>
    public static int GetRtspPort(NetworkCredential credentials, string address)
    {
        string uri = string.Format("http://{0}/cgi-bin/rtsp_cgi?action=get&user={1}&pwd={2}", address, System.Uri.EscapeDataString(credentials.UserName ?? string.Empty), System.Uri.EscapeDataString(credentials.Password ?? string.Empty));
        string response = HttpDeviceHelper.GetTextWithOptions(credentials, uri, false, true, null, "\r\n", false, 15000);

        // если ответ пуст или null, то возвращает порт 554.
        if (string.IsNullOrEmpty(response))
        {
            return 554;
        }

        // The first run of digits anywhere in the reply becomes the port. For example, a reply
        // containing "port=8554" gives 8554. The conversion is called with 554 as its fallback
        // value.
        string match = DigitsRegex.Match(response).Value;
        return Basic.ConvertHelper.StringToInt(match, 554);
    }

    public static string BuildStreamPath(StreamTypes streamType, bool isMultiChannel, int channelNum)
    {
        // Any stream type other than Main or Extra keeps index 0, the same as the main stream.
        int streamIndex = 0;
        switch (streamType)
        {
            // если главный поток
            case StreamTypes.Main:
                streamIndex = MainStreamIndex;
                break;

            // если доп. поток
            case StreamTypes.Extra:
                streamIndex = ExtraStreamIndex;
                break;
        }

        int channelIndex;
        if (isMultiChannel)
        {
            // Multi-channel servers number channels from one. So channel 3 with the Extra stream
            // gives /av2_1, while single-channel devices always use channel index 0.
            channelIndex = channelNum - 1;
        }
        else
        {
            channelIndex = SingleChannelIndex;
        }

        string path = string.Format("/av{0}_{1}", channelIndex, streamIndex);
        return path;
    }

    private static readonly Regex DigitsRegex = new Regex(@"\d+");
}
