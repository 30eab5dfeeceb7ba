/*
 * Works out, over the camera's CGI interface, which RTSP port and which media path a stream should
 * use. GetRtspPort reads the network settings page and falls back to 554 when the reply is empty
 * or has no port. GetMediaPath fetches the monitoring page, and ParseProfilesParams turns it into
 * SamsungVideoProfile records filtered by the configured codec. GetProfileNum then picks one of
 * those records, either by configured name or by resolution rank, and ConstructMediaPath formats
 * the path. A null path means no profile could be chosen, and the error has already been logged.
 */
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Control;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

/// <summary>
/// Every request goes through the one CgiClient, which is built from the same connection parameters
/// the resolver keeps.
/// </summary>
internal class StreamPathResolver
{
    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;
    private readonly CgiClient _httpClient;

    public StreamPathResolver(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _conParams = conParams;
        _subParams = subParams;
        _httpClient = new CgiClient(conParams);
    }

    public int GetRtspPort()
    {
        // Both failure paths below return this value instead of failing the caller.
        const int DefaultRtspPort = 554;

        string response = _httpClient.SendGetRequest("/cgi-bin/basic.cgi?action=view&msubmenu=ip");

        if (string.IsNullOrEmpty(response))
        {
            Logger.LogError("Неверный ответ камеры на запрос определения RTSP-порта", "{1DC63A71-E2F7-4D66-AB22-AFF6F7259D56}");
            return DefaultRtspPort;
        }
        // The lookbehind needs the digits to follow "rtsp_port:" directly, so a reply with
        // "rtsp_port:8554" yields 8554, while a space after the colon makes the match fail.
        Match m = Regex.Match(response, @"(?<=rtsp_port:)(\d+)");
        if (!m.Success)
        {
            Logger.LogError("Ошибка при парсинге ответа камеры при определении RTSP-порта", "{B496A3BF-FE02-4590-AC1D-199C2C75415E}");
            return DefaultRtspPort;
        }

        int port = int.Parse(m.Value);
        return port;
    }

    public string GetMediaPath()
    {
        var paramProfs = GetProfilesParams(_subParams.StreamFormat, _conParams.IsPTZ);
        if (paramProfs.Count == 0)
        {
            Logger.LogError("Samsung: Не удалось получить список видео-профилей");
            return null;
        }

        return ConstructMediaPath(paramProfs, _subParams);
    }

    /// <summary>
    /// A result of 0 from GetProfileNum means nothing was found. Otherwise it is the parsed profile
    /// index plus one, so a profile read as profilename[2] yields "/profile3/media.smp".
    /// </summary>
    internal static string ConstructMediaPath(List<SamsungVideoProfile> profiles, SubStreamParameters subParams)
    {
        int profileNum = GetProfileNum(profiles, subParams);
        if (profileNum == 0)
        {
            Logger.LogError("Samsung: configured video profile not found");
            return null;
        }
        return string.Format("/profile{0}/media.smp", profileNum);
    }

    private static int GetProfileNum(List<SamsungVideoProfile> profiles, SubStreamParameters subParams)
    {
        // Ranks profiles by height, then width, both descending, so the highest resolution comes
        // first.
        var sortedProfiles = (from prof in profiles
                              orderby prof.Height descending, prof.Width descending
                              select prof)
                              .ToList();
        int profileNum;
        if (!subParams.IsUsingCamProfileSetting)
        {
            // Looks the profile up by the configured name in the camera's own order. When no name
            // matches, profileNum becomes 0, which ConstructMediaPath reports as a failure.
            var matchingProfileNumber =
            profiles.Where(x => IntParser.Eq(x.Name, subParams.Profile))
                    .Select(x => x.ProfileNumber)
                    .DefaultIfEmpty(-1)
                    .First();
            profileNum = matchingProfileNumber + 1;
        }
        else if (subParams.StreamType == StreamTypes.MainStream || sortedProfiles.Count == 1)
        {
            // The main stream, or any stream when only one profile survived parsing, takes the
            // top-ranked profile.
            profileNum = sortedProfiles[0].ProfileNumber + 1;
        }
        else
        {
            // Other streams take the second-ranked profile. With 1920x1080, 1280x720 and 640x360
            // profiles numbered 0, 1 and 2, a substream gets 1 + 1 = 2, giving
            // "/profile2/media.smp".
            profileNum = sortedProfiles[1].ProfileNumber + 1;
        }
        return profileNum;
    }

    private List<SamsungVideoProfile> GetProfilesParams(VideoStreamFormats currentStreamFormat, bool isPtz)
    {
        var responseMonitoringHtml = _httpClient.SendGetRequest("/home/monitoring.cgi");
        return ParseProfilesParams(currentStreamFormat, responseMonitoringHtml, isPtz);
    }

    /// <summary>
    /// Takes the page text directly. It returns an empty list, not null, when the page is empty or
    /// nothing matches, and GetMediaPath reports that as a failure.
    /// </summary>
    internal static List<SamsungVideoProfile> ParseProfilesParams(VideoStreamFormats currentStreamFormat, string responseMonitoringHtml, bool isPtz)
    {
        var resultProfs = new List<SamsungVideoProfile>();

        if (string.IsNullOrEmpty(responseMonitoringHtml))
        {
            Logger.LogError("Ошибка при определении медиа-профайлов");
            return resultProfs;
        }

        // Singleline lets "." cross line breaks, and each lazy ".*?" stops at the nearest
        // following field. As a result, one match covers one profile's name, encoding, width and
        // height in that order. Only the profilename index is captured, and the other indices are
        // not compared with it.
        var pattern = @"profilename\[(?<profileNumber>\d+)\].*?=.*?(?<profileName>\S+).*?";
        pattern += @"encoding\[\d+\].*?=.*?(?<profileCodec>\d+).*?";
        pattern += @"resolWidth\[\d+\].*?=.*?(?<resolWidth>\d+).*?";
        pattern += @"resolHeight\[\d+\].*?=.*?(?<resolHeight>\d+).*?";
        // The fisheye field is optional, so pages without it still match.
        pattern += @"(fisheyeViewType\[\d+\].*?=.*?(?<fisheyeViewType>\d+))?";
        const RegexOptions ro = RegexOptions.Singleline;

        MatchCollection matchColl = Regex.Matches(responseMonitoringHtml, pattern, ro);
        foreach (Match m in matchColl)
        {
            if (!m.Success)
            {
                continue;
            }

            // Only profiles whose encoding equals the code for the configured format are kept. For
            // H264 that code is 3, so a block with encoding[0] = 3, resolWidth[0] = 1920 and
            // resolHeight[0] = 1080 becomes a 1920x1080 profile numbered 0.
            int profileCodec = int.Parse(m.Groups["profileCodec"].Value);
            int targetCodec = ConvertToCamStreamType(currentStreamFormat);
            
            if (profileCodec != targetCodec)
            {
                continue;
            }

            int profileNum = int.Parse(m.Groups["profileNumber"].Value);
            int h = int.Parse(m.Groups["resolHeight"].Value);
            int w = int.Parse(m.Groups["resolWidth"].Value);
            string profName = m.Groups["profileName"].Value;

            // Profiles with a zero width or height are dropped, so they never take a rank in
            // GetProfileNum.
            if (h == 0 || w == 0)
            {
                continue;
            }

            var profile = new SamsungVideoProfile(num: profileNum, codec: profileCodec, height: h, width: w, name: profName);
            resultProfs.Add(profile);
        }

        return resultProfs;
    }

    /// <summary>
    /// Every format other than H264, JPEG and Mpeg4 maps to 2.
    /// </summary>
    private static int ConvertToCamStreamType(VideoStreamFormats currentStreamFormat)
    {
        if (currentStreamFormat == VideoStreamFormats.H264)
        {
            return 3;
        }
        if (currentStreamFormat == VideoStreamFormats.JPEG)
        {
            return 0;
        }
        if (currentStreamFormat == VideoStreamFormats.Mpeg4)
        {
            return 1;
        }
        return 2;
    }
}

/// <summary>
/// Plain record of one parsed profile; Width and Name can be set only through the constructor.
/// </summary>
internal class SamsungVideoProfile
{
    private int _profileNumber;
    private int _codec;
    private int _height;
    private int _width;
    private string _name;

    public int ProfileNumber
    {
        get { return _profileNumber; }
        set { _profileNumber = value; }
    }
    public int Codec
    {
        get { return _codec; }
        set { _codec = value; }
    }
    public int Height
    {
        get { return _height; }
        set { _height = value; }
    }
    public int Width
    {
        get { return _width; }
        private set { _width = value; }
    }
    public string Name
    {
        get { return _name; }
        private set { _name = value; }
    }

    public SamsungVideoProfile(int num, int codec, int height, int width, string name)
    {
        ProfileNumber = num;
        Codec = codec;
        Height = height;
        Width = width;
        Name = name;
    }
}
