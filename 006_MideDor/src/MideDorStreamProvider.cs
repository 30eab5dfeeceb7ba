/*
 * Opens RTSP streams from a camera whose RTSP port and media path are read from its HTTP page
 * /cgi-bin/net.cgi. Both provider classes set server port 80, fetch that page with
 * CameraUrlHelper.MakeGetHtml, parse the port and path into the inherited port and auxiliaryText
 * fields, then call the base RtspFrameProvider.OpenStream. CameraUrlHelper turns any fetch or
 * parse failure into a fallback instead of an exception: null for the page, port 554 for the port,
 * and a /VideoInput/1 default path for the stream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Text.RegularExpressions;
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using System.Threading;

/// <summary>
/// Resolves the RTSP port and media path from the camera's web page just before each open.
/// </summary>
public class HttpFrameProvider : RtspFrameProvider
{
    public HttpFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Runs first so the server and port 80 are set before the page is fetched; the parsed RTSP
        // port then overwrites port.
        base.SetServerAndPort(80);

        // A null page is allowed here, because both parsers below return their defaults for null
        // or empty input.
        string page = CameraUrlHelper.MakeGetHtml(credentials, conParams.Address);

        port = CameraUrlHelper.ParseRtspPort(page);

        auxiliaryText = CameraUrlHelper.ParseMediaPath(page, subParams.StreamType, subParams.StreamFormat);

        // rtspPort and auxiliaryText must be set before the base connect uses them.
        return base.OpenStream(token);
    }
    
}

/// <summary>
/// Has the same body as HttpFrameProvider.
/// </summary>
public class HttpFrameProviderAlt : RtspFrameProvider
{
    public HttpFrameProviderAlt(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        base.SetServerAndPort(80);

        string page = CameraUrlHelper.MakeGetHtml(credentials, conParams.Address);

        port = CameraUrlHelper.ParseRtspPort(page);

        auxiliaryText = CameraUrlHelper.ParseMediaPath(page, subParams.StreamType, subParams.StreamFormat);

        return base.OpenStream(token);
    }
}

/// <summary>
/// Вспомогательный класс веба
/// </summary>
public static class CameraUrlHelper
{
    private const string baseStreamUrl = "/VideoInput/1";
    /// <summary>
    /// Fallback RTSP port, used whenever the page is missing, has no port entry or cannot be
    /// parsed.
    /// </summary>
    private const int stdPortValue = 554;

    /// <summary>
    /// Метод помощник реализующий GET запрос на адрес
    /// </summary>
    /// <param name="credentials">Авторизационные данные</param>
    /// <param name="url">Адрес камеры</param>
    public static string MakeGetHtml(System.Net.NetworkCredential credentials, string url)
    {
        try
        {
            string uri = String.Format("http://{0}{1}", url, "/cgi-bin/net.cgi");

            return HttpDeviceHelper.GetTextWithOptions(credentials, uri, false, true, null, "\r\n", false, 15000);
        }
        catch (ThreadAbortException)
        {
            // Any failure, including thread abort or interrupt, yields null rather than an
            // exception. Callers then fall back to their defaults.
            return null;
        }
        catch (ThreadInterruptedException)
        {
            return null;
        }
        catch (Exception exc)
        {
            Logger.WriteExceptionInfo(exc, "8A599F5A-111C-49ED-BD62-544163F73408");
            return null;
        }
    }

    /// <summary>
    /// Метод парсит RTSP порт из веб страницы
    /// </summary>
    /// <param name="stringToParse">Строка содержимого</param>
    public static int ParseRtspPort(string stringToParse)
    {
        try
        {
            if (String.IsNullOrEmpty(stringToParse))
                return stdPortValue;
            // Matches text such as rtsp_port" value="8554"; only digits are captured, so a
            // non-numeric value leaves the group empty.
            var m = Regex.Match(stringToParse, @"rtsp_port""\s*value=""(?<rtspPort>\d+)""");
            if (String.IsNullOrEmpty(m.Groups["rtspPort"].Value))
                return stdPortValue;
            // Passes stdPortValue as the fallback for conversion.
            return Basic.ConvertHelper.StringToInt(m.Groups["rtspPort"].Value, stdPortValue);
        }
        catch (ThreadAbortException)
        {
            return stdPortValue;
        }
        catch (ThreadInterruptedException)
        {
            return stdPortValue;
        }
        catch (Exception exc)
        {
            Logger.WriteExceptionInfo(exc, "99D70A7F-B992-4FDF-BFCB-2682AF20A29C");
            return stdPortValue;
        }
    }

    /// <summary>
    /// Метод парсящий адрес медиапотока
    /// </summary>
    /// <param name="stringToParse">Входная строка</param>
    /// <param name="streamType">Тип потока</param>
    /// <param name="streamFormat">Формат</param>
    public static string ParseMediaPath(string stringToParse, Gardalor.StreamTypes streamType, Gardalor.Config.VideoStreamFormats streamFormat)
    {
        // A Main stream uses index 1, and any other stream type uses 2.
        int streamIndex = (streamType == Gardalor.StreamTypes.Main) ? 1 : 2;
        if (String.IsNullOrEmpty(stringToParse))
            return CreateDefaultMediaPath(streamIndex, streamFormat);
        try
        {
            // Formats other than JPEG and MP4 keep this base path as the token prefix.
            var matchTokenName = baseStreamUrl;

            switch (streamFormat)
            {
                case (Gardalor.Config.VideoStreamFormats.JPEG):
                    matchTokenName = "j_stream";
                    break;
                case (Gardalor.Config.VideoStreamFormats.MP4):
                    matchTokenName = "h_stream";
                    break;
            }

            // For example, JPEG with a Main stream gives the pattern j_stream1"\s*value="(...)".
            // The lazy .+? stops at the first closing quote.
            matchTokenName += streamIndex + @"""\s*value=""(?<mediaPath>.+?)""";

            var m = Regex.Match(stringToParse, matchTokenName);

            var mediaPath = m.Groups["mediaPath"].Value;

            if (String.IsNullOrEmpty(mediaPath))
                return CreateDefaultMediaPath(streamIndex, streamFormat);
            // The page value has no leading slash, so one is added; "abc" becomes "/abc".
            return "/" + mediaPath;
        }
        catch (ThreadAbortException)
        {
            return CreateDefaultMediaPath(streamIndex, streamFormat);
        }
        catch (ThreadInterruptedException)
        {
            return CreateDefaultMediaPath(streamIndex, streamFormat);
        }
        catch (Exception exc)
        {
            Logger.WriteExceptionInfo(exc, "BFEAE7FE-D98A-462D-B299-368258ED4999");
            return CreateDefaultMediaPath(streamIndex, streamFormat);
        }
    }
    /// <summary>
    /// Метод создающий путь по умолчанию
    /// </summary>
    /// <param name="streamIndex">Номер потока</param>
    /// <param name="streamFormat">Формат</param>
    private static string CreateDefaultMediaPath(int streamIndex, Gardalor.Config.VideoStreamFormats streamFormat)
    {
        // For example, MP4 with a sub stream gives "/VideoInput/1/h264/2", and an unlisted format
        // with the main stream gives "/VideoInput/1/1".
        string result = baseStreamUrl;
        switch (streamFormat)
        {
            case (Gardalor.Config.VideoStreamFormats.JPEG):
                result += "/jpeg";
                break;
            case (Gardalor.Config.VideoStreamFormats.MP4):
                result += "/h264";
                break;
        }

        result += "/" + streamIndex;
        return result;
    }
}
