/*
 * Connects to a device whose video data port is learned over HTTP, and pushes encoder settings to
 * it over HTTP. The constructor fixes Host from the configured address. Connect parses the
 * configured port, asks the device for its data port through QueryDataPort, which reads Host and
 * Port, then replaces Port with the answer and hands over to the base connect. SetCameraSettings
 * is static and works without an instance: for each of resolution, compression and frame rate that
 * the sub-stream parameters do not leave to the camera, it sends one GET request chosen by stream
 * format and logs the request and reply.
 */
using System;
using System.Net;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Представляет подключение к устройствам Melradex.
/// </summary>
public class CameraStream3 : AudioVideoStreamBase
{

    /// <summary>
    /// Инстанцирует новый экземпляр дескриптора устройства.
    /// </summary>
    /// <param name="conParams">Параметры подключения.</param>
    /// <param name="subParams">Параметры субпотока.</param>
    public CameraStream3(ConnectionParameters conParams,
    SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        // When the address has no separable host part, the whole address string is used as the
        // host.
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.address, conParams.Address);
    }

    /// <inheritdoc />
    protected override bool Connect()
    {
        // Port must first hold the configured HTTP port, defaulting to 80, because QueryDataPort
        // builds its request URL from Host and Port.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.port, "80"));
        // The queried data port replaces the HTTP port. If the reply yields no number, int.Parse
        // throws, so Connect fails by exception rather than by returning false.
        Port = int.Parse(QueryDataPort());
        return base.Connect();
    }

    /// <inheritdoc />
    protected override string QueryDataPort()
    {
        var str = HttpHelper3.Get(
        CameraCredentials, string.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", Host, Port));
        Logger.Debug(
                 "Определение порта данных." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", Host, Port) + Environment.NewLine + "Ответ: " + str);
        // The value is extracted from the reply using "=" as the marker and a single quote as both
        // the opening and the closing delimiter.
        return ConfigParser.ExtractValue(str, @"=", new[] { '\'' }, new[] { '\'' });
    }

    /// <inheritdoc />
    protected override string GetStreamUrl()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // A static method has no CameraCredentials, so the credentials are built directly from the
        // login and password.
        var cred = new NetworkCredential(conParams.Login, conParams.Password);
        var address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.address, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.port, "80"));

        // Each of the three blocks below is skipped when its flag keeps the camera's own setting.
        // Within a block, a format with no branch sends nothing; for example, H264 gets no
        // resolution or frame-rate request.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            if (subParams.StreamFormat == VideoStreamFormats.Jpeg)
            {
                // Substring(3) drops the first three characters of the formatted resolution before
                // the N prefix is added; a formatted value shorter than three characters makes
                // Substring throw.
                var res = HttpHelper3.Get(cred, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?" + "VIDEO_RESOLUTION=N{2}", address, port,
                ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)));
                Logger.Debug("Смена разрешения на Mjpeg: " + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?" + "VIDEO_RESOLUTION=N{2}", address, port,
                ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)) + Environment.NewLine + "Ответ: " + res);
            }

            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                var res = HttpHelper3.Get(cred, string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?" + "VIDEO_RESOLUTION=N{2}", address, port,
                ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)));
                Logger.Debug("Смена разрешения на Mpeg4: " + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?" + "VIDEO_RESOLUTION=N{2}", address, port,
                ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)) + Environment.NewLine + "Ответ: " + res);
            }
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            // The quality is 10 divided by the level in integer arithmetic: level 1 gives 10,
            // level 3 gives 3, level 4 gives 2, and levels above 10 give 0. Level 0 is excluded to
            // avoid division by zero, so no MJPEG compression request is sent for it.
            if (subParams.StreamFormat == VideoStreamFormats.Jpeg && subParams.CompressionLevel != 0)
            {
                var res = HttpHelper3.Get(cred, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}",
                address, port, 10 / subParams.CompressionLevel));
                Logger.Debug("Смена компресии на Mjpeg: " + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}",
                address, port, 10 / subParams.CompressionLevel) + Environment.NewLine + "Ответ: " + res);
            }

            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                string qualityStr;
                // Level 1 maps to HIGH, 2 to 4 to MIDDLE, and 5 to 7 to LOW. Any other value,
                // including 0 and anything from 8 up, maps to NONE.
                if (subParams.CompressionLevel == 1) qualityStr = "HIGH";
                else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4) qualityStr = "MIDDLE";
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7) qualityStr = "LOW";
                else qualityStr = "NONE";

                var res = HttpHelper3.Get(cred, string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}",
                address, port, qualityStr));
                Logger.Debug("Смена компресии на Mpeg4: " + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}",
                address, port, qualityStr) + Environment.NewLine + "Ответ: " + res);
            }

            else if (subParams.StreamFormat == VideoStreamFormats.H264)
            {
                string qualityStr;
                // This uses the same level mapping as the MPEG-4 branch, but the request goes to
                // the encoder path instead of the mpeg4 path.
                if (subParams.CompressionLevel == 1) qualityStr = "HIGH";
                else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4) qualityStr = "MIDDLE";
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7) qualityStr = "LOW";
                else qualityStr = "NONE";

                var res = HttpHelper3.Get(cred, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?"+"VIDEO_H264_QUALITY={2}",
                address, port, qualityStr));
                Logger.Debug("Смена компресии на H264: " + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?"+"VIDEO_H264_QUALITY={2}",
                address, port, qualityStr) + Environment.NewLine + "Ответ: " + res);
            }
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            if (subParams.StreamFormat == VideoStreamFormats.Jpeg)
            {
                // The live frame rate is sent unchanged as the frame count value.
                var res = HttpHelper3.Get(cred, string.Format("http://{0}:{1}/cgi-bin/cmd/" + "encoder?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate));
                Logger.Debug("Смена fps на Mjpeg: " + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/" + "encoder?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate) + Environment.NewLine + "Ответ: " + res);
            }

            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                var res = HttpHelper3.Get(cred, string.Format("http://{0}:{1}/cgi-bin/cmd/" + "mpeg4?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate));
                Logger.Debug("Смена fps на Mpeg4: " + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}/cgi-bin/cmd/" + "mpeg4?VIDEO_FPS_NUM={2}", address, port, subParams.LiveFrameRate) + Environment.NewLine + "Ответ: " + res);
            }
        }
    }
}
