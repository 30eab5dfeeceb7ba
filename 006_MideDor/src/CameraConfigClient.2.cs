/*
 * Queries a camera's CGI endpoints over HTTP using the connection parameters given at
 * construction, and turns the plain-text key=value replies into stream paths, the RTSP port, the
 * model name and audio codec objects. Each public method builds its own request through
 * WebRequestFactory and sends it with the shared CgiWebClient, and the class keeps no per-call
 * state of its own. GetStreamUrl takes stream_info text such as FetchStreamInfo returns and uses
 * ParseProfiles to pair profile names with URLs, then picks one by stream type and format. Missing
 * stream data raises ConnectionException, while the port, model and audio config fall back to a
 * default, an empty string or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.RTSP;
using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core;

internal class CameraConfigClient
{
    private readonly ConnectionParameters _conParams;
    private const int _minimalStandardVideoProfileCount = 1;
    private readonly CgiWebClient _httpHelper = new CgiWebClient(false);

    public CameraConfigClient(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    /// <summary>
    ///     Запрашивает все доступные камере видеопрофили
    /// </summary>
    /// <returns></returns>
    public string FetchStreamInfo()
    {
        var webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(_conParams, "/config/stream_info.cgi"));
        var response = _httpHelper.DownloadString(webRequest);

        if (string.IsNullOrEmpty(response))
        {
            throw new ConnectionException("Ошибка при получении видео профилей");
        }

        // HTML entities are decoded so that the profile patterns in ParseProfiles match the plain
        // names and URLs.
        return ResponseDecoder.HtmlDecode(response);
    }

    /// <summary>
    ///     Разбирает ответ от устройства с оборудованием
    /// </summary>
    public List<StreamProfile> ParseProfiles(string response, DLink_NIPCA_ProfileType profileType)
    {
        char profileTypeCh;
        // Any profile type other than Audio uses the video prefix.
        switch (profileType)
        {
            case DLink_NIPCA_ProfileType.Video:
                profileTypeCh = 'v';
                break;
            case DLink_NIPCA_ProfileType.Audio:
                profileTypeCh = 'a';
                break;
            default:
                profileTypeCh = 'v';
                break;
        }

        // The \k backreference pairs each name line with the URL line that has the same number. In
        // "profileurl?" only the final l is optional, so both profileur and profileurl keys match.
        // Under Singleline the greedy .* reaches the last URL line with that number, and the next
        // match resumes after it.
        var pattern = $"{profileTypeCh}profile(?<profileIndex>\\d+)=(?<profileName>.+?)$.*{profileTypeCh}profileurl?(\\k<profileIndex>)=(?<profileUrl>.*?)$";

        var profileRegex = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Singleline);
        var profileMatches = profileRegex.Matches(response);

        // Fallback for responses where indexed pairing finds nothing. This pattern has no
        // profileIndex group, so every match gets index 1; each name pairs with the next URL line.
        if (profileMatches.Count == 0)
        {
            pattern = "(?s)" + profileTypeCh + @"profile\d+=(?<profileName>.+?)$.*?" + profileTypeCh + @"profileurl?\d+=(?<profileUrl>.*?)$";

            profileRegex = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Singleline);
            profileMatches = profileRegex.Matches(response);
        }

        var profiles = new List<StreamProfile>();

        foreach (Match match in profileMatches)
        {
            var index = Basic.ConvertHelper.StringToInt(match.Groups["profileIndex"].Value, 1);
            // Names are upper-cased and their dots are removed, so "h.264" becomes "H264". Callers
            // must pass format in this form, because GetStreamUrl compares names with
            // case-sensitive Equals.
            var name = match.Groups["profileName"].Value.ToUpper().Replace(".", "");
            var url = match.Groups["profileUrl"].Value;

            profiles.Add(new StreamProfile(index, name, url, profileType));
        }

        return profiles;
    }

    /// <summary>
    ///     Выбирает путь, по которому из видеопрофилей, предоставленных камерой,
    ///     выбирается нужный и получает путь для запроса потоков
    /// </summary>
    public string GetStreamUrl(string response, string format, StreamTypes streamType)
    {
        var profiles = ParseProfiles(response, DLink_NIPCA_ProfileType.Video);

        if (profiles.Count == 0)
        {
            throw new ConnectionException("На камере не удалось обнаружить ни одного видео профиля");
        }

        // Stays null for stream types other than MainStream and AlternativeStream; only the
        // extra-profile search below can fill it for them.
        string result = null;

        switch (streamType)
        {
            case StreamTypes.MainStream:
                // Only list position counts here: the first parsed profile serves the main stream,
                // and only if its name equals format exactly.
                if (profiles[0].Name.Equals(format))
                {
                    result = profiles[0].Url;
                }
                break;

            case StreamTypes.AlternativeStream:
                // The alternative stream needs a second profile, and a missing one throws before
                // any name is compared.
                if (profiles.Count < 2)
                {
                    throw new ConnectionException($"Ошибка при попытке получить альтернативный поток с камеры: на камере присутствует всего один видео профиль. Формат: {format}");
                }
                if (profiles[1].Name.Equals(format))
                {
                    result = profiles[1].Url;
                }
                break;
        }

        // Если путь не был найден, ищем любой профиль с индексом 3+
        if (string.IsNullOrEmpty(result) && profiles.Count > 2)
        {
            // Index is the camera's own profile number, not the list position. For example, with
            // format "MJPEG" and profiles 1=H264, 2=H264, 3=MJPEG, the main-stream check fails and
            // profile 3 is found here.
            var extraProfile = profiles.FirstOrDefault(x => x.Name.Equals(format) && x.Index > 2);
            if (extraProfile != null)
            {
                result = extraProfile.Url;
            }
        }

        if (string.IsNullOrEmpty(result))
        {
            throw new ConnectionException($"Не подобрать подходящий профиль. На камере отствует профиль с требуемым форматом {format}");
        }

        // A URL without a leading slash is made host-relative, so "live1.sdp" becomes
        // "/live1.sdp". A URL that already starts with '/' is kept as it is.
        if (!IsSameHost.IsMatch(result))
        {
            result = @"/" + result;
        }

        return result;
    }

    /// <summary>
    /// The key is matched case-insensitively and spaces around '=' are allowed, so "RTSPPort =
    /// 8554" gives 8554.
    /// </summary>
    private static readonly Regex RtspPort = new Regex(@"rtspport\s*=\s*(?<rtspPort>\d+)", RegexOptions.IgnoreCase);
    /// <summary>
    /// Without Singleline the capture stops at the end of the line, so each urlentry line gives one
    /// match, in reply order.
    /// </summary>
    private static readonly Regex RtspUrls = new Regex(@"urlentry=(?<rtspUrl>.*)", RegexOptions.IgnoreCase);
    private static readonly Regex IsSameHost = new Regex("^/.*");

    /// <summary>
    ///     Подбирает нужный rtsp-url
    /// </summary>
    public string GetRtspUrl(StreamTypes streamType)
    {
        var webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(_conParams,
            "/config/rtspurl.cgi"));
        var response = _httpHelper.DownloadString(webRequest);

        if (string.IsNullOrEmpty(response))
        {
            throw new ConnectionException(
                "Не удалось получить rtsp-url C0438B5E-B362-488B-9EAC-F3C270B86CF5");
        }

        var wordMatches = RtspUrls.Matches(response);

        if (wordMatches.Count == 0)
        {
            throw new ConnectionException(
                "На камере не найдено ни одного rtsp-url");
        }

        // Stays empty for stream types other than the two handled below, and the empty check then
        // rejects it.
        var urlBuilder = string.Empty;

        switch (streamType)
        {
            case StreamTypes.MainStream:
                // The first urlentry line is used for the main stream and the second for the
                // alternative stream.
                urlBuilder = wordMatches[0].Groups["rtspUrl"].Value;
                break;
            case StreamTypes.AlternativeStream:
                if (wordMatches.Count < 2)
                {
                    throw new ConnectionException(
                        $"На камере отсутствует rtsp-url для альтернативного потока B1B8FE97-4E57-4FD7-8474-E3EF5D2EB8F4");
                }
                urlBuilder = wordMatches[1].Groups["rtspUrl"].Value;
                break;
        }

        if (string.IsNullOrEmpty(urlBuilder))
        {
            throw new ConnectionException("Выбранный rtsp-url пуст 23A1B63C-E2EE-46BC-82D8-48F91ACE72E6");
        }

        if (!IsSameHost.IsMatch(urlBuilder))
        {
            urlBuilder = @"/" + urlBuilder;
        }

        return urlBuilder;
    }

    /// <summary>
    ///     Разбирает ответ на запрос о сетевых конфигурациях и возвращает порт, на котором работает rtsp-сервер
    /// </summary>
    public int GetRtspPort()
    {
        var webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(_conParams, "/config/network.cgi"));
        var response = _httpHelper.DownloadString(webRequest);

        if (string.IsNullOrEmpty(response))
        {
            // 554 is the standard RTSP port. It is also passed as the default below, for when no
            // rtspport key is found and the group value is empty.
            return 554;
        }

        var port = RtspPort.Match(response).Groups["rtspPort"].Value;
        return Basic.ConvertHelper.StringToInt(port, 554);
    }

    private static readonly Regex ModelNames = new Regex(@"model=(?<modelName>.*)", RegexOptions.IgnoreCase);

    /// <summary>
    ///     Запрашивает имя модели камеры
    /// </summary>
    public string GetModelName()
    {
        var webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(_conParams, "/common/info.cgi"));
        var response = _httpHelper.DownloadString(webRequest);

        if (string.IsNullOrEmpty(response))
        {
            return string.Empty;
        }

        // Takes the rest of the first model= line, matched case-insensitively.
        var match = ModelNames.Match(response);

        if (match.Success)
        {
            return match.Groups["modelName"].Value;
        }

        return string.Empty;
    }

    /// <summary>
    ///     Подбирает нужный формат аудио
    /// </summary>
    public CodecBase GetAudioCodecConfig()
    {
        // Only the audio configuration of profile 1 is requested.
        var webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(_conParams, "/config/audio.cgi?profileid=1"));
        var response = _httpHelper.DownloadString(webRequest);

        if (string.IsNullOrEmpty(response))
        {
            Logger.LogError("Не удалось получить конфигурацию аудиокодеков");
            // A missing audio config is not fatal: it is logged and null is returned, as for an
            // unknown codec.
            return null;
        }

        return ParseAudioCodecConfig(response);
    }

    /// <summary>
    /// '.' matches any character, and $ allows only trailing whitespace after 711, so "G.711"
    /// matches but "G.711A" does not.
    /// </summary>
    private static readonly Regex G711 = new Regex(@"G.711\s*$", RegexOptions.IgnoreCase);
    private static readonly Regex G711A = new Regex(@"G.711A", RegexOptions.IgnoreCase);

    internal static readonly Regex g726CodecRegex = new Regex(@"G.726", RegexOptions.IgnoreCase);

    /// <summary>
    /// Singleline lets .* cross lines, so codecName holds everything between codec= and
    /// samplerate=, usually including the line break. The \s*$ in the G.711 pattern absorbs that
    /// break.
    /// </summary>
    internal static readonly Regex codecInfoRegex = new Regex(@"codec=(?<codecName>.*)samplerate=(?<samplerate>\d+).*channel=(?<channelsCount>\d+).*bitrate=(?<bitrate>\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    internal static CodecBase ParseAudioCodecConfig(string response)
    {
        // If any of the four fields is missing, the match fails, its groups are empty and
        // int.Parse throws FormatException instead of returning null.
        var pattern = codecInfoRegex.Match(response);
        var encoding = pattern.Groups["codecName"].Value;
        // Both rates are multiplied by 1000, so a reply with samplerate=8 and bitrate=32 gives
        // 8000 and 32000.
        var samplerate = int.Parse(pattern.Groups["samplerate"].Value) * 1000;
        var channelsCount = int.Parse(pattern.Groups["channelsCount"].Value);
        var bitRate = int.Parse(pattern.Groups["bitrate"].Value) * 1000;

        if (G711.IsMatch(encoding))
        {
            return new G711UCodec(samplerate, channelsCount);
        }
        if (G711A.IsMatch(encoding))
        {
            return new G711ACodec(samplerate, channelsCount);
        }
        if (g726CodecRegex.IsMatch(encoding))
        {
            // For G.726 the parsed sample rate and channel count are ignored. The codec gets the
            // parsed bit rate, big-endian bit order and a fixed 8000.
            return new G726Codec(bitRate, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000);
        }

        return null;
    }

    public OutputSoundCodec GetOutputSoundCodec()
    {
        var webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(_conParams, "/config/stream_info.cgi"));
        // The same endpoint as FetchStreamInfo is read here line by line and without HTML
        // decoding.
        var response = _httpHelper.ReadResponseLines(webRequest);

        if (response == null)
        {
            throw new ConnectionException("Не удалось получить информацию о поддерживаемых камерой параметрах");
        }

        // The first line containing "audios" (case-sensitive) is taken as the list of supported
        // audio formats.
        var audioFormats = response.FirstOrDefault(x => x.IndexOf("audios", StringComparison.Ordinal) != -1);

        if (audioFormats == null)
        {
            throw new ConnectionException("Не найдена информация о поддерживаемых звуковых кодеках");
        }

        // G.726 is the only output codec accepted, and the check ignores case.
        if (audioFormats.IndexOf("G.726", StringComparison.InvariantCultureIgnoreCase) != -1)
        {
            return new G726OutputSoundCodec(32000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 1024);
        }

        throw new ParsingException("Не найден ни один подходящий звуковой кодек");
    }
}
