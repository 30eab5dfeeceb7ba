/*
 * Asks a camera's LAPI HTTP endpoints how to reach its media: the RTSP path for the chosen stream,
 * the RTSP port and the audio input codec. Each method sends one GET through CameraCommandSender
 * and uses a regular expression to pull a single value from the response text instead of parsing
 * it as JSON. The instance methods use the constructor's parameters and a shared static requester.
 * The path and port lookups fall back to fixed defaults, while an unrecognised codec throws.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Timers;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding.StreamBuilder.Module.Common;
using Basic.Device.MediaStreaming.Codecs;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.StreamBuilder.Module.Factories;
using Gardalor.Common.Util;
using Gardalor.RealTimeFrameProviding.StreamBuilder.Module.Util;

public class CameraEndpointClient
{
    private const string PortApiPath = "/LAPI/V1.0/NetWork/Port";
    private const string LivingStreamApiPath = @"/LAPI/V1.0/Channel/0/Media/LivingStream/{0}";
    /// <summary>
    /// {0} becomes 1 for the primary stream and 2 for any other; used only when the camera lookup
    /// does not produce a path.
    /// </summary>
    private const string DefaultMediaPath = @"/media/video{0}";

    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;
    /// <summary>
    /// Skips the scheme, host and port (digits, dots, commas and colons) and captures the remaining
    /// path up to the closing quote of the field. The capture stops at the first quote, so later
    /// fields or lines in the response are not included.
    /// </summary>
    private readonly Regex _mediaPathRegex = new Regex(@"""Data"": ""rtsp://[\d,\.,:]*(?<mediapath>[^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    public CameraEndpointClient(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        _conParams = conParams;
        _subParams = subParams;
    }

    /// <summary>
    /// The result is a path relative to the RTSP host. If the camera's own profile setting is used,
    /// the profile is 0 for the primary stream and 1 otherwise; if not, the configured Profile
    /// string is sent unchanged. A failed request is logged, and it leads to the same default path
    /// as a response that has no Data field.
    /// </summary>
    public string GetMediaPath()
    {
        string profile;
        if (_subParams.IsUsingCamProfileSetting)
        {
            profile = _subParams.StreamType == StreamTypes.Primary ? "0" : "1";
        }
        else
        {
            profile = _subParams.Profile;
        }

        try
        {
            var request = String.Format(LivingStreamApiPath, profile);

            var responce = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, request);
            var match = _mediaPathRegex.Match(responce);
            if (match.Success)
            {
                var mediapath = match.Groups["mediapath"].Value;
                //Ответный rtsp-урл содержит абсолютный путь
                //Абсолютный урл - не вариант, надо относительный урл
                //Поэтому из ответа вырезается относительный путь
                //Например:/profile0/media.smp?h264x=4
                return mediapath;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Ошибка при смене дополнительных настроек видеопотока на камере");
        }

        //Если что-то пошло не так, то основаться на типе потока
        var standardPath = String.Format(DefaultMediaPath, _subParams.StreamType == StreamTypes.Primary ? 1 : 2);
        return standardPath;

    }

    /// <summary>
    /// Reads the port from the network port settings, so "RtspPort": 8554 gives 8554. A null
    /// response, or one without that field, gives 554, the standard RTSP port. Exceptions from the
    /// request propagate to the caller.
    /// </summary>
    public int GetRtspPort()
    {
        var response = CameraCommandSender.ExecuteGetRequest(_httpRequester, _conParams, PortApiPath);
        if (response == null)
        {
            return 554;
        }

        var rtspPort = Regex.Match(response, @"(?<=RtspPort""\s*:\s*)\d+");
        if (rtspPort.Success)
        {
            return Int32.Parse(rtspPort.Value);
        }

        return 554;
    }

    /// <summary>
    /// Maps the camera's AudioEncformat code to a codec: 1 and 5 give G711A, 2 gives G711U and 3
    /// gives IMA with the default GBitOrder, each built with 1200. A null response is matched as
    /// empty text, so it throws just as an unknown code does.
    /// </summary>
    public static Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec GetOutputSoundCodec(ConnectionParameters conParams)
    {
        var res = CameraCommandSender.ExecuteGetRequest(new HttpRequester(false), conParams, "/LAPI/V1.0/Channel/0/Media/AudioIn");

        var match = Regex.Match(res ?? string.Empty, @"(?<=AudioEncformat""\s*:\s*)\d+");
        if (match.Success)
        {
            switch (match.Value)
            {
                case "1":
                case "5":
                    {
                        return new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(1200);
                    }

                case "2":
                    {
                        return new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(1200);
                    }

                case "3":
                    {
                        return new Gardalor.IpDevices.OutputSoundCodecs.IMAOutputSoundCodec(1200, default(GBitOrder));
                    }
            }
        }

        throw new UnsupportedCodecException("Аудиокодек не поддерживается");
    }

    /// <summary>
    /// Static, so every instance shares this one requester.
    /// </summary>
    private static readonly HttpRequester _httpRequester = new HttpRequester();
}
