/*
 * Builds stream request paths for an Axis camera and reads device details from the camera's
 * parameter list. That list is fetched with param.cgi on first use and cached for the life of the
 * instance, and the same text serves the channel id, the RTSP port, the audio codec and the PTZ
 * preset names. BuildStreamUri picks a path by stream format and then appends query parameters
 * taken from the sub-stream and connection settings. Calls that need the parameter list run the
 * HTTP request the first time any of them is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Exceptions;

internal class AxisStreamingSource
{
    /// <summary>
    /// BuildStreamUri compares the channel id against this value and adds no camera parameter when
    /// they are equal.
    /// </summary>
    internal const string DefaultChannelString = "1";

    /// <summary>
    /// Multiplies the configured compression level before it is sent; for example, a level of 3 is
    /// sent as compression=30.
    /// </summary>
    private const int Compression = 10;

    /// <summary>
    /// One static client is shared by every instance and every thread.
    /// </summary>
    private static readonly CgiWebClient HttpCommandSender = new CgiWebClient(false);

    private readonly ConnectionParameters _conParams;

    private readonly SubStreamParameters _subParams;

    private readonly Lazy<string> _cameraParameters;

    public AxisStreamingSource(ConnectionParameters conParams, SubStreamParameters subParams = null)
    {
        _conParams = conParams;
        _subParams = subParams;
        // ExecutionAndPublication runs the request at most once, even with concurrent callers. If
        // the request throws, Lazy caches that exception and rethrows it on every later access.
        _cameraParameters = new Lazy<string>(
            () =>
            {
                return HttpRequestExecutor.ExecuteGetRequest(HttpCommandSender, _conParams, "/axis-cgi/param.cgi?action=list");
            },
            LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>
    /// Checks are made in order of priority: a multi-channel server uses its channel number, a
    /// configured panoramic mode is resolved from the parameter list (which triggers the fetch),
    /// and otherwise "1" is used.
    /// </summary>
    public string GetChannelId()
    {
        if (_conParams.IsMultiChannelServer)
            return _conParams.ChannelNum.ToString();

        if (_conParams.PanoramicMode != null)
            return PanoramicModeResolver.GetPanoramicMode(_conParams.PanoramicMode, _cameraParameters.Value);

        return DefaultChannelString;
    }

    /// <summary>
    /// Falls back to 554, the standard RTSP port, when the parameter list is empty or has no
    /// root.Network.RTSP.Port entry.
    /// </summary>
    public int GetRtspPort()
    {
        if (string.IsNullOrEmpty(_cameraParameters.Value))
            return 554;

        var matchRtspPort = Regex.Match(_cameraParameters.Value, @"root.Network.RTSP.Port=(?<rtspPort>\d+)", RegexOptions.IgnoreCase);

        if (matchRtspPort.Success)
            return int.Parse(matchRtspPort.Groups["rtspPort"].Value);

        return 554;
    }

    /// <summary>
    /// Needs sub-stream parameters; an instance built without them cannot produce a path here.
    /// </summary>
    public string BuildStreamUri()
    {
        var prms = new NameValueCollection();

        string subFolder;
        // The channel id is resolved before the switch, so a panoramic configuration may fetch the
        // parameter list here.
        var source = GetChannelId();
        switch (_subParams.StreamFormat)
        {
            case VideoStreamFormats.H264:
                subFolder = "/axis-media/media.amp";
                prms.Add("videocodec", "h264");
                if (source != "1")
                    prms.Add("camera", source.ToString(CultureInfo.InvariantCulture));
                break;
            case VideoStreamFormats.H265:
                subFolder = "/axis-media/media.amp";
                prms.Add("videocodec", "h265");
                if (source != "1")
                    prms.Add("camera", source.ToString(CultureInfo.InvariantCulture));
                break;
            case VideoStreamFormats.Mpeg4:
                // для mpeg4 формат /mpeg4/1/media.amp не работает
                subFolder = source == "1" ? "/mpeg4/media.amp" : $"/mpeg4/{source}/media.amp";
                break;
            case VideoStreamFormats.Mjpeg:
                subFolder = "/axis-cgi/mjpg/video.cgi";
                if (source != "1")
                    prms.Add("camera", source.ToString(CultureInfo.InvariantCulture));
                break;
            default:
                throw new SubStreamException("Неверный формат потока Axis MPQ-Series. {35BF45B3-3562-459E-81D0-A29D74C46103}");
        }

        // Each of resolution, compression and frame rate is sent only when the camera's own
        // setting is not used for it.
        if (!_subParams.IsUsingCamResolutionSetting)
        {
            var resolutionString = ResolutionFormatter.ToResolutionCode(_subParams.VideoResolution);
            prms.Add("resolution", resolutionString);
        }

        if (!_subParams.IsUsingCamCompressionSetting)
            prms.Add("compression", (_subParams.CompressionLevel * Compression).ToString(CultureInfo.InvariantCulture));

        if (!_subParams.IsUsingCamFrameRateSetting)
            prms.Add("fps", _subParams.LiveFrameRate.ToString(CultureInfo.InvariantCulture));

        // PTZ cameras always get videobitrate=0.
        if (_conParams.IsPTZ)
            prms.Add("videobitrate", 0.ToString(CultureInfo.InvariantCulture));

        // Event data is requested when I/O processing or camera motion detection is on.
        if (_conParams.IsIOProcessingOn || _conParams.IsCamMDEnabled)
            prms.Add("event", "on");

        var q = ClientInfo.ToQueryString(prms);
        // When the built query is empty, the additional parameters get their own leading "?".
        // Otherwise they are joined after it with "&", for example "?videocodec=h264&foo=1".
        if (!string.IsNullOrEmpty(_subParams.AdditionalParams))
        {
            if (string.IsNullOrEmpty(q))
                q = "?" + _subParams.AdditionalParams;
            else
                q = string.Join("&", q, _subParams.AdditionalParams);
        }

        subFolder += q;

        return subFolder;
    }

    /// <summary>
    /// Yields one name per matching line, in the order of the text, keeping duplicates. The
    /// sequence is lazy, so the regex runs only when it is enumerated.
    /// </summary>
    internal static IEnumerable<string> EnumeratePresetNames(string parameter)
    {
        // \d+ matches preset and position numbers of any length.
        var namesMatches = Regex.Matches(parameter, @"root.PTZ.Preset.P\d+.Position.P\d+.Name=(?<presetName>.+)", RegexOptions.IgnoreCase);
        for (int i = 0; i < namesMatches.Count; i++)
        {
            // The capture runs to the end of the line and can include a trailing carriage return,
            // which is removed here.
            var name = namesMatches[i].Groups["presetName"].Value.Replace("\r", "").Replace("\n", "");
            yield return name;
        }
    }

    #region Audio

    /// <summary>
    /// Получение параметров аудиокодека
    /// </summary>
    /// <returns></returns>
    public AudioCodec CreateAudioCodec()
    {
        // Reads the first AudioEncoding, BitRate and SampleRate values in the whole list. An empty
        // list throws ConnectionException, and a list missing any of the three throws
        // ParsingException.
        var prms = _cameraParameters.Value;
        if (string.IsNullOrEmpty(prms))
            throw new ConnectionException("Ошибка при получении параметров аудиокодека");

        var codecMatch = Regex.Match(prms, @"(?<=AudioEncoding=)(\w+)");
        var bitRateMatch = Regex.Match(prms, @"(?<=BitRate=)(\d+)");
        var sampleRateMatch = Regex.Match(prms, @"(?<=SampleRate=)(\d+)");

        if (!(codecMatch.Success && bitRateMatch.Success && sampleRateMatch.Success))
            throw new ParsingException("Ошибка при парсинге параметров аудиокодека");

        var codecBitRate = int.Parse(bitRateMatch.Value);
        var sampleRate = int.Parse(sampleRateMatch.Value);

        // g726 and g721 both map to G726 with the parsed bit rate but a fixed 8000 sample rate,
        // and g711 maps to G711U. Any other encoding name falls through to AAC.
        if (string.Compare(codecMatch.Value, "g726", StringComparison.OrdinalIgnoreCase) == 0 ||
            string.Compare(codecMatch.Value, "g721", StringComparison.OrdinalIgnoreCase) == 0)
            return new G726Codec(codecBitRate, Gardalor.Frames.Sound.GBitOrder.Normal, 8000);
        else
            if (string.Compare(codecMatch.Value, "g711", StringComparison.OrdinalIgnoreCase) == 0)
            return new G711UCodec();
        else
        {
            // The AAC codec is built as LC profile, 16-bit and mono, with the sample rate and bit
            // rate taken from the camera.
            const Gardalor.Frames.Sound.AACProfile aacProfile = Gardalor.Frames.Sound.AACProfile.LC;
            const short numberBits = 16;
            const short channelNumber = 1;
            return new AacCodec(aacProfile, sampleRate, numberBits, channelNumber, codecBitRate);
        }
    }

    #endregion

    #region PTZ

    public string[] GetPresetNames()
    {
        var tt = _cameraParameters.Value;
        // ToArray forces the lazy enumeration, so the regex scan happens once per call.
        return EnumeratePresetNames(tt).ToArray();
    }

    #endregion
}
