/*
 * Queries a camera's CGI pages over HTTP GET, using the stored connection parameters and one
 * shared command executor, and turns the text replies into stream URLs, an RTSP port, a model name
 * and audio codec objects. SelectStreamUrl runs stream info text through ParseProfiles to pick a
 * video profile URL for the main or alternate stream, while GetRtspUrl reads a separate urlentry
 * list. A missing reply mostly raises ConnectionException, though the port and model lookups fall
 * back to defaults and the audio lookup returns null. CameraProfile holds one parsed profile.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

internal class CameraConfigClient
{
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Fallback index handed to NumberParser.ParseInt; the second pattern in ParseProfiles has no
    /// profileIndex group, so its matches always give empty index text.
    /// </summary>
    private const Int32 DefaultProfileIndex = 1;
    private readonly CgiCommandExecutor2 _cgiExecutor = new CgiCommandExecutor2(false);

    public CameraConfigClient(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public String ReadStreamInfo()
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/config/stream_info.cgi"));
        String response = _cgiExecutor.GetResponseString(request);

        if (String.IsNullOrEmpty(response))
        {
            throw new Basic.Exceptions.ConnectionException("Error when receiving video profiles");
        }
        return StreamInfoParser.Parse(response);
    }

    /// <summary>
    /// Extracts name and URL pairs of one profile kind; the type picks the key prefix, 'a' for
    /// Audio and 'v' for Video or any other value.
    /// </summary>
    public System.Collections.Generic.List<CameraProfile> ParseProfiles(String text, MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core.DLink_NIPCA_ProfileType type)
    {
        Char profileType;
        switch (type)
        {
            case MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core.DLink_NIPCA_ProfileType.Video:
                profileType = 'v';
                break;
            case MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core.DLink_NIPCA_ProfileType.Audio:
                profileType = 'a';
                break;
            default:
                profileType = 'v';
                break;
        }

        // Pairs a profileN=name line with a later profileurlN= (or profileurN=) line of the same
        // number through the \k backreference; Multiline makes each lazy capture stop at its line
        // end and Singleline lets .* cross lines. Example: vprofile1=h.264 then
        // vprofileurl1=live1.sdp gives index 1, name h.264, URL live1.sdp. Matches cannot overlap,
        // so each profile's URL line is expected before the next profile line.
        String pattern = $@"{profileType}profile(?<profileIndex>\d+)=(?<profileName>.+?)$.*{profileType}profileurl?(\k<profileIndex>)=(?<profileUrl>.*?)$";
        Regex rx = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Singleline);

        var matches = rx.Matches(text);

        // Used when no numbered pair matched: each profile line joins the nearest following URL
        // line whatever its number, and no index is captured.
        if (matches.Count == 0)
        {
            pattern = $@"(?s){profileType}profile\d+=(?<profileName>.+?)$.*?{profileType}profileurl?\d+=(?<profileUrl>.*?)$";
            rx = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Singleline);
            matches = rx.Matches(text);
        }

        var result = new System.Collections.Generic.List<CameraProfile>();

        foreach (Match match in matches)
        {
            int profileIndex = NumberParser.ParseInt(match.Groups["profileIndex"].Value, DefaultProfileIndex);
            // Names are upper-cased with dots removed, so h.264 becomes H264; SelectStreamUrl
            // compares format against this form with case-sensitive ordinal Equals.
            String profileName = match.Groups["profileName"].Value.ToUpper().Replace(".", "");
            String profileUrl = match.Groups["profileUrl"].Value;
            result.Add(new CameraProfile(profileIndex, profileName, profileUrl, type));
        }

        return result;
    }

    /// <summary>
    /// Main looks only at the first parsed profile and Alt only at the second; a name mismatch
    /// leaves url null for the fallback search below.
    /// </summary>
    public String SelectStreamUrl(String text, String format, Gardalor.StreamTypes requiredStream)
    {
        var videoProfilesAndUrls = ParseProfiles(text, MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core.DLink_NIPCA_ProfileType.Video);

        if (videoProfilesAndUrls.Count == 0)
        {
            throw new Basic.Exceptions.ConnectionException("On the camera failed to detect any video profile");
        }

        String url = null;


        // A stream type other than Main or Alt leaves url null, so only the fallback search can
        // supply a result.
        switch (requiredStream)
        {
            case Gardalor.StreamTypes.Main:
                {
                    if (videoProfilesAndUrls[0].Name.Equals(format))
                    {
                        url = videoProfilesAndUrls[0].Url;
                    }
                    else
                    {
                        url = null;
                    }
                }
                break;
            case Gardalor.StreamTypes.Alt:
                {
                    // Alt with a single profile throws here instead of reaching the fallback
                    // search.
                    if (videoProfilesAndUrls.Count < 2)
                    {
                        throw new Basic.Exceptions.ConnectionException($"Error trying to get an alternative stream from the camera: There is only one video profile on the camera.Format: {format}");
                    }
                    if (videoProfilesAndUrls[1].Name.Equals(format))
                    {
                        url = videoProfilesAndUrls[1].Url;
                    }
                    else
                    {
                        url = null;
                    }
                }
                break;
        }

        // Needs three or more profiles and takes the first with the right name and index above 2.
        // Example: Main, profiles MJPEG (1), H264 (2), H264 (3), format H264: the first entry
        // misses, so profile 3's URL is returned.
        if (String.IsNullOrEmpty(url) && videoProfilesAndUrls.Count > 2)
        {
            url = videoProfilesAndUrls.FirstOrDefault(x => x.Name.Equals(format) && x.Index > 2)?.Url;
        }

        if (String.IsNullOrEmpty(url))
        {
            throw new Basic.Exceptions.ConnectionException($"Do not pick up a suitable profile.The camera consists of a profile with the required format {format}");
        }

        // Relative URLs get a leading slash, so live1.sdp becomes /live1.sdp; a URL already
        // starting with / is kept.
        if (!leadingSlashPattern.IsMatch(url))
        {
            url = $"/{url}";
        }

        return url;
    }

    /// <summary>
    /// Takes the text after each urlentry= in reply order, one line per entry since the pattern
    /// lacks Singleline: the first entry for Main, the second for Alt.
    /// </summary>
    public String GetRtspUrl(Gardalor.StreamTypes requiredStream)
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/config/rtspurl.cgi"));
        String response = _cgiExecutor.GetResponseString(request);

        if (String.IsNullOrEmpty(response))
        {
            throw new Basic.Exceptions.ConnectionException("Could not get RTSP-URL C0438B5E-B362-488B-9EAC-F3C270B86CF5");
        }

        MatchCollection urls = rtspUrlPattern.Matches(response);
        if (urls.Count == 0)
        {
            throw new Basic.Exceptions.ConnectionException("There is no RTSP URL on the camera.");
        }

        // Starting empty means an unlisted stream type ends in the empty-URL exception below.
        String url = String.Empty;
        switch (requiredStream)
        {
            case Gardalor.StreamTypes.Main:
                url = urls[0].Groups["rtspUrl"].Value;
                break;
            case Gardalor.StreamTypes.Alt:
                {
                    if (urls.Count < 2)
                    {
                        throw new Basic.Exceptions.ConnectionException("There is no RTSP-URL for alternative stream B1B8FE97-4E57-4FD7-8474-E3EF5D2EB8F4");
                    }
                    url = urls[1].Groups["rtspUrl"].Value;
                }
                break;
        }

        if (String.IsNullOrEmpty(url))
        {
            throw new Basic.Exceptions.ConnectionException("The selected RTSP URL is empty 23A1B63C-E2EE-46BC-82D8-48F91ACE72E6");
        }

        if (!leadingSlashPattern.IsMatch(url))
        {
            url = $"/{url}";
        }

        return url;
    }

    /// <summary>
    /// Reads rtspport from the network settings page; an empty reply returns 554, the usual RTSP
    /// port, which is also the fallback passed to NumberParser.ParseInt.
    /// </summary>
    public int GetRtspPort()
    {
        const int DEFAULT_RTSP_PORT = 554;

        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/config/network.cgi"));
        String response = _cgiExecutor.GetResponseString(request);

        if (String.IsNullOrEmpty(response))
        {
            return DEFAULT_RTSP_PORT;
        }

        // A failed match does not throw; its group value is simply empty.
        Match matches = rtspPortPattern.Match(response);
        String rtspPort = matches.Groups["rtspPort"].Value;


        return NumberParser.ParseInt(rtspPort, DEFAULT_RTSP_PORT);
    }

    /// <summary>
    /// Returns the rest of the line after model= (case-insensitive), or an empty string when the
    /// reply is empty or lacks the key.
    /// </summary>
    public String GetModelName()
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/common/info.cgi"));
        String response = _cgiExecutor.GetResponseString(request);

        if (String.IsNullOrEmpty(response))
        {
            return String.Empty;
        }

        Match matches = modelNamePattern.Match(response);
        if (matches.Success)
        {
            return matches.Groups["modelName"].Value;
        }
        return String.Empty;
    }

    /// <summary>
    /// Reads audio settings for profile id 1 only; an empty or null reply is logged and yields null
    /// rather than an exception.
    /// </summary>
    public CodecBase GetAudioCodec()
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/config/audio.cgi?profileid=1"));
        var responseBody = _cgiExecutor.GetResponseString(request);

        if (String.IsNullOrEmpty(responseBody))
        {
            Logger.Error("Could not get the configuration of audio codecs");
            return null;
        }

        return ParseAudioCodec(responseBody);
    }

    /// <summary>
    /// If audioCodecPattern does not match, every group is empty and Int32.Parse throws
    /// FormatException. Sample rate and bitrate are scaled by 1000, so samplerate=8 gives 8000 and
    /// bitrate=32 gives 32000.
    /// </summary>
    internal static CodecBase ParseAudioCodec(String requestBody)
    {
        var matches = audioCodecPattern.Match(requestBody);
        String codecName = matches.Groups["codecName"].Value;
        Int32 sampleRate = Int32.Parse(matches.Groups["samplerate"].Value) * 1000;
        Int32 channelsCount = Int32.Parse(matches.Groups["channelsCount"].Value);
        Int32 bitrate = Int32.Parse(matches.Groups["bitrate"].Value) * 1000;

        // Order matters: this pattern needs G.711 followed only by whitespace to the end, so
        // G.711A skips it and reaches the next test.
        if (g711UlawPattern.IsMatch(codecName)) //G.711 Ulow codec
        {
            return new AudioSampleSettings(sampleRate, channelsCount);
        }
        if (g711AlawPattern.IsMatch(codecName)) // alow codec
        {
            return new ByteAccumulator(sampleRate, channelsCount);
        }
        if (g726Pattern.IsMatch(codecName)) //G.726 codec
        {
            // Only this branch uses the bitrate; the 8000 here is fixed and ignores the parsed
            // sample rate.
            return new AdpcmDecoder(bitrate, Gardalor.Frames.Sound.GBitOrder.NetworkOrder, 8000);
        }
        return null;
    }

    private static readonly Regex rtspPortPattern = new Regex(@"rtspport\s*=\s*(?<rtspPort>\d+)", RegexOptions.IgnoreCase);
    private static readonly Regex rtspUrlPattern = new Regex(@"urlentry=(?<rtspUrl>.*)", RegexOptions.IgnoreCase);
    private static readonly Regex modelNamePattern = new Regex(@"model=(?<modelName>.*)", RegexOptions.IgnoreCase);
    private static readonly Regex leadingSlashPattern = new Regex(@"^/.*");
    private static readonly Regex g711UlawPattern = new Regex(@"G.711\s*$", RegexOptions.IgnoreCase);
    private static readonly Regex g711AlawPattern = new Regex(@"G.711A", RegexOptions.IgnoreCase);
    internal static readonly Regex g726Pattern = new Regex(@"G.726", RegexOptions.IgnoreCase);
    /// <summary>
    /// With Singleline the greedy codecName capture crosses line breaks up to the last samplerate=,
    /// so it can end in a line break, which \s*$ in the G.711 pattern allows.
    /// </summary>
    internal static readonly Regex audioCodecPattern = new Regex(@"codec=(?<codecName>.*)samplerate=(?<samplerate>\d+).*channel=(?<channelsCount>\d+).*bitrate=(?<bitrate>\d+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);

    /// <summary>
    /// Finds the first stream info line containing audios (ordinal, case-sensitive); if it mentions
    /// G.726 in any case, a G.726 output codec with fixed arguments is returned, otherwise
    /// ParsingException is thrown.
    /// </summary>
    public Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec GetOutputAudioCodec()
    {
        var request = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/config/stream_info.cgi"));
        var response = _cgiExecutor.GetResponseLines(request);

        if (response == null)
        {
            throw new Basic.Exceptions.ConnectionException("Failed to get information about the camera supported by the camera");
        }

        String supportedAudioCodecs = response.FirstOrDefault(x => x.IndexOf("audios", StringComparison.Ordinal) != -1);
        if (supportedAudioCodecs == null)
        {
            throw new Basic.Exceptions.ConnectionException("No information on supported audio codecs was found.");
        }

        if (supportedAudioCodecs.IndexOf("G.726", StringComparison.InvariantCultureIgnoreCase) != -1)
        {
            return new Gardalor.IpDevices.OutputSoundCodecs.G726OutputSoundCodec(32000, Gardalor.Frames.Sound.GBitOrder.NetworkOrder, 1024);
        }
        throw new Basic.Exceptions.ParsingException("Not found any suitable sound codec");
    }
}

/// <summary>
/// Setters are private, so a profile's values are fixed once the constructor has run.
/// </summary>
internal class CameraProfile
{
    private Int32 _index;
    private String _name;
    private String _url;
    private MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core.DLink_NIPCA_ProfileType _type;

    public Int32 Index
    {
        get { return _index; }
        private set { _index = value; }
    }
    public String Name
    {
        get { return _name; }
        private set { _name = value; }
    }
    public String Url
    {
        get { return _url; }
        private set { _url = value; }
    }
    public MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core.DLink_NIPCA_ProfileType Type
    {
        get { return _type; }
        private set { _type = value; }
    }

    public CameraProfile(Int32 profileIndex, String profileName, String profileUrl, MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Core.DLink_NIPCA_ProfileType type)
    {
        Index = profileIndex;
        Name = profileName;
        Url = profileUrl;
        Type = type;
    }
}
