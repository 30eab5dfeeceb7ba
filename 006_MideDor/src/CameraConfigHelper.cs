using System.Net;

using Basic.Exceptions;

using Gardalor;
using Gardalor.Config;

/// <summary>
/// Запрос и разбор конфигурации камер D-Link
/// </summary>
internal static class CameraConfigHelper
{
    // Запрос конфигурации видео 
    public static string FetchVideoConfig(NetworkCredential credential, string address)
    {
        // The query asks for both the videoin and network groups because the media path and the
        // RTSP port are both parsed from this one reply.
        string url = string.Format("http://{0}{1}", address,
            "/cgi-bin/admin/getparam.cgi?videoin&network");

        string response = HttpDeviceHelper.GetTextWithOptions(
            credential, url, true, true, null, "\n", false, 15000);

        // An empty reply is raised as a connection failure, so callers never receive an empty
        // config to parse.
        if (string.IsNullOrEmpty(response))
            throw new ConnectionException("Не удалось запросить конфигурацию видео 074AB43B-D495-4FAA-8CEF-7A64DEC7D623");
        return response;
    }

    //----------------------------------------------------------------------
    //             Доступ к видеопотоку
    //----------------------------------------------------------------------

    // Шаблон RegEx для нахождения в выводе getparam.cgi?videoin&network 
    // RTSP порта для доступа к видеопотоку
    private static readonly System.Text.RegularExpressions.Regex RtspPortRegex = new System.Text.RegularExpressions.Regex(
        "network_rtsp_port='(?<rtspPort>\\d+)'",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    // Шаблон RegEx для нахождения в выводе getparam.cgi?videoin&network 
    // RTSP порта для доступа к видеопотоку для камер DCS-3415
    private static readonly System.Text.RegularExpressions.Regex Dcs3415RtspPortRegex = new System.Text.RegularExpressions.Regex(
        "network\\.rtspport\\s*=\\s*(?<rtspPort>\\d+)",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    // Шаблон RegEx для нахождения в выводе getparam.cgi?videoin&network 
    // медиапути для доступа к видеопотоку
    private static readonly System.Text.RegularExpressions.Regex Dcs3415MediaPathRegex = new System.Text.RegularExpressions.Regex(
       @"(?m)network\.accessname\s*=\s*(?<mediaPath>.*?)$",
       System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    // Медиапуть для доступа к видеопотоку
    public static string ParseMediaPath(string config, VideoStreamFormats streamFormat, StreamTypes streamType)
    {
        // определяем формат видео
        string protocol;

        // The protocol becomes part of the parameter name: Mjpeg reads the http access name and
        // MPEG4 reads the rtsp one.
        switch (streamFormat)
        {
            case VideoStreamFormats.Mjpeg:
                protocol = "http";
                break;
            case VideoStreamFormats.MPEG4:
                protocol = "rtsp";
                break;
            default:
                throw new ConnectionException(
                    "Задан неверный кодек для видео 915EB84B-ACAA-415E-82BC-0B19B8248FF5");
        }

        // определяем тип потока
        int streamIndex;
        // Main maps to stream s0 and Additional to s1.
        switch (streamType)
        {
            case StreamTypes.Main:
                streamIndex = 0;
                break;

            case StreamTypes.Extra:
                streamIndex = 1;
                break;

            default:
                throw new ConnectionException(
                    "Задан неверный тип потока для видео E4B24530-0ACB-4603-BC01-D9636EE3F220");
        }

        // Example: MPEG4 with the additional stream gives the key network_rtsp_s1_accessname, and
        // the text between the single quotes is captured.
        string pattern = string.Format(@"network_{0}_s{1}_accessname\s*=\s*'(?<mediaPath>.*?)'", 
            protocol, 
            streamIndex);

        string mediaPath = System.Text.RegularExpressions.Regex.Match(
                config, 
                pattern, 
                System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups["mediaPath"].Value;

        // пытаемся получить настройки для DCS-3415
        if (string.IsNullOrEmpty(mediaPath))
        {
            // Fallback for the DCS-3415 layout, where the value is unquoted and runs to the end of
            // the line; this form does not depend on stream format or stream type.
            mediaPath = Dcs3415MediaPathRegex.Match(config).Groups["mediaPath"].Value;

            if (string.IsNullOrEmpty(mediaPath))
                throw new ConnectionException(
                    "Не удалось распарсить медиапуть для видео 298E81CF-B1D0-4348-80A6-881A1F3058D2");
        }

        // A slash is always prepended, so "video.mjpg" in the config becomes "/video.mjpg".
        return "/" + mediaPath;
    }

    // Номер RTSP порта для доступя к медиапотоку
    public static int ParseRtspPort(string config)
    {
        // пытаемся получить настройки для стандартного конфига доступа
        string rtspPort = RtspPortRegex.Match(config).Groups["rtspPort"].Value;

        // пытаемся получить настройки для DSC-3415
        if (string.IsNullOrEmpty(rtspPort))
        {
            rtspPort = Dcs3415RtspPortRegex.Match(config).Groups["rtspPort"].Value;
        }

        // When neither pattern matches, 554 is passed as the fallback port instead of raising an
        // error.
        return Basic.ConvertHelper.StringToInt(rtspPort, 554);
    }

    //----------------------------------------------------------------------
    //             Доступ к PTZ
    //----------------------------------------------------------------------

    // Запрос конфигурации PTZ 
    public static string FetchPtzCapabilities(NetworkCredential credential, string address)
    {
        string url = string.Format("http://{0}{1}", address,
            "/cgi-bin/sysinfo.cgi");

        string response = HttpDeviceHelper.GetTextWithOptions(
            credential, url, true, true, null, "\n", false, 15000);

        // As with the video config, an empty reply is treated as a connection failure.
        if (string.IsNullOrEmpty(response))
            throw new ConnectionException("Не удалось запросить конфигурацию PTZ 98E4F747-C18C-4D49-B47F-05EE3A0FF28C");
        return response;
    }
}
