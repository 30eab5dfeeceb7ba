/*
 * Queries device settings with HTTP GET requests to groups of param.cgi and pulls values out of
 * the text answers with regular expressions: the audio codec, the RTSP port, the motion
 * sensitivity and the RTSP media path of a stream. Each public method builds a request from the
 * stored connection parameters, runs it through the command executor and parses the reply. When
 * the answer is empty or cannot be parsed, a fixed default is used instead. The only state is the
 * connection parameters and the executor, so the methods can be called in any order.
 */
using System;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Reads the settings of the device over its CGI API
/// </summary>
public class CameraConfig
{
    // Постоянные 
    #region Constants

    public const int DefaultControlPort = 5656;

    /// <summary>
    /// Port returned by GetRtspPort when the device gives no answer or the answer holds no usable
    /// number.
    /// </summary>
    private const int DefaultRtspPort = 554;

    #endregion
    // Данные (поля)
    #region Fields

    private readonly ConnectionParameters _conParameters;

    /// <summary>
    /// Default executor; the two-argument constructor replaces it after the chained constructor has
    /// stored the connection parameters.
    /// </summary>
    private readonly CgiCommandExecutor _commandExecutor = new CgiCommandExecutor2(false);


    #endregion
    // Конструкторы
    #region Constructors

    public CameraConfig(ConnectionParameters connectionParameters)
    {
        _conParameters = connectionParameters;
    }

    public CameraConfig(CgiCommandExecutor commandExecutor, ConnectionParameters connectionParameters) : this(connectionParameters)
    {            
        _commandExecutor = commandExecutor;
    }
    #endregion
    // Методы
    #region Public methods

    public OutputSoundCodec GetAudioCodec()
    {
        // The AudioSource group is listed and its BitRate value picks the codec; an empty answer
        // logs an error and falls back to G.711 u-law with default settings.
        var uri = new RequestSettings(_conParameters, "/cgi-bin/admin/param.cgi?action=list&group=AudioSource");
        var webResponse = WebRequestFactory.CreateGetRequest(uri);

        var wholeResponce = _commandExecutor.RequestDataAsString(webResponse, null, null, null);
        if (string.IsNullOrEmpty(wholeResponce))
        {
            Logger.Error("Error during the resounding of the audio codec", "3E3B07C6-4457-4383-B32C-572A8C075C94");
            return new G711UOutputSoundCodec();
        }

        // The lookbehind keeps only the word characters after BitRate=. When nothing matches, the
        // result is an empty string, which ends in the 40000 G.726 codec below like any other
        // unlisted value. The last G.726 argument rises with the rate: 128 for 16000, 192 for
        // 24000, 256 for 32000 and 320 for 40000.
        string audioCodec = Regex.Match(wholeResponce, "(?<=BitRate=)(\\w+)").ToString();
        if (audioCodec == "ulaw") return new G711UOutputSoundCodec(512);
        if (audioCodec == "alaw") return new G711AOutputSoundCodec(512);
        if (audioCodec == "16000") return new G726OutputSoundCodec(16000, default(GBitOrder), 8000, 128);
        if (audioCodec == "24000") return new G726OutputSoundCodec(24000, default(GBitOrder), 8000, 192);
        if (audioCodec == "32000") return new G726OutputSoundCodec(32000, default(GBitOrder), 8000, 256);

        return new G726OutputSoundCodec(40000, default(GBitOrder), 8000, 320);                        
    }

    public int GetRtspPort()
    {
        var uri = new RequestSettings(_conParameters, "/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port");	
        var webResponse = WebRequestFactory.CreateGetRequest(uri);

        var wholeResponce = _commandExecutor.RequestDataAsString(webResponse, null, null, null);
        if (string.IsNullOrEmpty(wholeResponce))
        {
            Logger.Error("Failed to get RTSP port", "{9C7E7F15-0D06-4D8B-BCF1-C6D604E4AF46}");
            return DefaultRtspPort;
        }

        // Takes the first run of digits anywhere in the answer. If it is absent or does not fit an
        // int, the whole answer is logged and 554 is returned.
        Match match = Regex.Match(wholeResponce, "(?<value>\\d+)");
        int res;
        if (int.TryParse(match.Groups["value"].Value, out res)) return res;
        
        Logger.Error(String.Format("Failed to extract the RTSP port from the line: {0}", wholeResponce), "{59DAF34B-C44C-4767-A8D4-C1BB4A661FE4}");
        return DefaultRtspPort;
    }

    public int GetMotionSensitivity()
    {
        var uri = new RequestSettings(_conParameters, "/cgi-bin/admin/param.cgi?action=list&group=Motion.Sensitivity");
        var webResponce = WebRequestFactory.CreateGetRequest(uri);
        var httpResponce = _commandExecutor.RequestDataAsString(webResponce, null, null, null);

        // No answer returns 15 as it is, without the inversion below.
        if (string.IsNullOrEmpty(httpResponce))            
            return 15;

        string value = Regex.Match(httpResponce, "(?<=Sensitivity=)(\\d+)").Value;

        // The device value is inverted on a 0 to 100 scale, so Sensitivity=30 gives 70; 0 is
        // passed as the fallback for a missing value.
        return 100 - NumberParser.ToInt32(value, 0);
    }
    
    /// <summary>
    /// Gets the path to the RTSP resource of the device for the stream
    /// </summary>
    public string GetMediaPath(StreamTypes streamType, VideoStreamFormats streamFormat)
    {            
        var wholeResponce = HttpRequestExecutor.ExecuteGetRequest(_commandExecutor, _conParameters, "cgi-bin/admin/param.cgi?action=list&group=Network.RTSP");
        string mediaPath;

        // The access name reported by the device wins; the format-based default is used only when
        // parsing fails.
        if (TryParseMediaPath(wholeResponce, streamType, out mediaPath))
            return mediaPath;

        return GetDefaultMediapath(streamType, streamFormat);
    }

    #endregion

    private static bool TryParseMediaPath(string wholeResponce, StreamTypes streamType, out string mediaPath)
    {
        mediaPath = String.Empty;

        if (String.IsNullOrEmpty(wholeResponce)) return false;

        // Each StreamN.Accessname line gives one match in reply order. Main takes the first match
        // and other stream types take the second, and an Extra request needs at least two matches.
        // For Accessname=live.sdp the result is /live.sdp.
        var streams = _mediaPathRegex.Matches(wholeResponce);

        if (streams.Count < 1) return false;
        if (streamType == StreamTypes.Extra && streams.Count < 2) return false;

        int index = (streamType == StreamTypes.Main ? 0 : 1);
        mediaPath = "/" + streams[index].Groups[1].Value;

        return true;
    }

    /// <summary>
    /// H.264 and H.265 use a path with a _2 suffix for non-main streams, MJPEG has one path for all
    /// streams, and every other format falls back to /mpeg4.
    /// </summary>
    private static string GetDefaultMediapath(StreamTypes streamType, VideoStreamFormats streamFormat)
    {
        if (streamFormat == VideoStreamFormats.H264)
            return streamType == StreamTypes.Main ? "/h264":"/h264_2";

        if (streamFormat == VideoStreamFormats.H265)
            return streamType == StreamTypes.Main ? "/h265" : "/h265_2";

        if (streamFormat == VideoStreamFormats.Mjpeg)
            return "/jpeg";

        return "/mpeg4";
    }

    /// <summary>
    /// Shared by all instances; \S+ captures the access name up to the next whitespace, so each
    /// line yields one name.
    /// </summary>
    private readonly static Regex _mediaPathRegex = new Regex(@"root.Network.RTSP.Stream\d+.Accessname=(\S+)");
}
