using System;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Extensions;

/// <summary>
/// "MideDor" cameras stream configurator.
/// </summary>
public class RtspStreamConfigurator
{
    #region Consts

    /// <summary>
    /// RTSP server port GET API method.
    /// </summary>
    private const string NetworkPortMethod = "/LAPI/V1.0/NetWork/Port";

    /// <summary>
    /// GET/POST sub-stream parameters API method.
    /// </summary>
    private const string LivingStreamMethod = "/LAPI/V1.0/Channel/0/Media/LivingStream/{0}";

    /// <summary>
    /// RTSP media path.
    /// </summary>
    private const string DefaultMediaPath = "/media/video{0}";

    #endregion

    #region Regular expressions (readonly)

    /// <summary>
    /// The host part matches only digits, commas, dots and colons, so the path begins at the first
    /// other character. A host name instead of an IP would end up inside the captured path.
    /// </summary>
    private readonly Regex _rtspUrlRegex =
        new Regex("\"Data\": \"rtsp://[\\d,\\.,:]*(?<mediapath>[^\"]*)\"",
                  RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    #endregion

    #region Fields (readonly)

    private static readonly CgiWebClient _requestSender = new CgiWebClient();
    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;

    #endregion

    #region Constructor

    /// <summary>
    /// RtspStreamConfigurator constructor.
    /// </summary>
    /// <param name="conParams">Connection parameters.</param>
    /// <param name="subParams">Sub-stream parameters.</param>
    public RtspStreamConfigurator(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _conParams = conParams;
        _subParams = subParams;
    }

    #endregion

    #region Methods (public)

    /// <summary>
    /// Configures RTSP URL for video or audio stream.
    /// </summary>
    /// <returns>RTSP URL path.</returns>
    public string GetRtspMediaPath()
    {
        // When the camera profile setting is used, the profile number comes from the stream type.
        // Otherwise the user-entered profile string is put into the URL unchanged.
        string profile = _subParams.IsUsingCamProfileSetting
                         ? _subParams.StreamType
                             .ApplyStreamOffset(1).ToString()
                         : _subParams.Profile;

        try
        {
            var method = string.Format(LivingStreamMethod, profile);
            string response = HttpRequestHelper.ExecuteGetRequest(_requestSender, _conParams, method);
            Match m = _rtspUrlRegex.Match(response);
            if (m.Success)
            {
                string mediaPath = m.Groups["mediapath"].Value;
                return mediaPath;
            }
        }
        catch (Exception x)
        {
            // Any failure falls through to the default path instead of propagating.
            Logger.LogError2(x, "Ошибка при смене дополнительных настроек видеопотока на камере");
        }

        // The fallback is /media/video1 for the primary stream and /media/video2 for every other
        // stream type.
        string video = string.Format(DefaultMediaPath,
            _subParams.StreamType == StreamTypes.Primary ? 1 : 2);
        return video;
    }

    /// <summary>
    /// Gets RTSP server port from camera.
    /// </summary>
    /// <returns>RTSP server port.
    /// If camera not responds, returs default 554 port.</returns>
    public int GetRtspPort()
    {
        // Exceptions from the request are not caught here. Only a null reply or a missing RtspPort
        // field falls back to 554.
        string response = HttpRequestHelper.ExecuteGetRequest(_requestSender, _conParams, NetworkPortMethod);
        if (response == null)
            return 554;
        Match m = Regex.Match(response, @"(?<=RtspPort""\s*:\s*)\d+");
        if (m.Success)
        {
            return int.Parse(m.Value);
        }
        return 554;
    }

    /// <summary>
    /// Gets output sound codec for transmitting audio to camera.
    /// </summary>
    /// <param name="conParams">Connection parameters.</param>
    /// <returns>Output sound codec.</returns>
    /// <exception cref="UnsupportedCodecException"></exception>
    public static OutputSoundCodec GetOutputSoundCodec(ConnectionParameters conParams)
    {
        // This call uses its own sender built with false, not the shared static one.
        string response = HttpRequestHelper.ExecuteGetRequest(new CgiWebClient(false),
                                                              conParams, "/LAPI/V1.0/Channel/0/Media/AudioIn");
        Match codec = Regex.Match(response ?? string.Empty, @"(?<=AudioEncformat""\s*:\s*)\d+");
        if (codec.Success)
        {
            switch (codec.Value)
            {
                // Values 1 and 5 both map to G.711 A-law. Any value not listed, or a missing
                // field, ends in the exception below.
                case "1":
                case "5":
                    return new G711AOutputSoundCodec(1200);

                case "2":
                    return new G711UOutputSoundCodec(1200);

                case "3":
                    return new IMAOutputSoundCodec(1200, Gardalor.Frames.Sound.GBitOrder.Direct);
            }
        }

        throw new UnsupportedCodecException("Аудиокодек не поддерживается");
    }

    #endregion
}
