using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Класс для поддержки протокола MJPEG.
/// </summary>
public class MjpegCameraStream6 : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    // Switches for an RTSP client of its own (metadata track, a second audio track, parameter sets in the SDP); the built
    // base's session takes the tracks from the stream type and the SDP itself, so nothing reads them.
    protected bool UseMetadata, _UseTwoAudioTracks, HasParameterSets;
    /// <summary>
    /// Инициализирует MjpegCameraStream6.
    /// </summary>
    /// <param name="conParams">атрибуты подключения.</param>
    /// <param name="subParams">атрибуты основного потока.</param>
    public MjpegCameraStream6(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) 
    {
        this.UseMetadata = true;
        this._UseTwoAudioTracks = false;
        this.HasParameterSets = false;
    }

    /// <summary>
    /// Выполняет задачи перед подключением к камере.
    /// Получает ip-адрес и путь камеры, а также rtsp-порт.
    /// </summary>
    protected override bool OpenStream(CancellationToken ct)
    {
        // Without a host part the whole address is used as the host; a missing path gives an empty
        // string.
        this.ipAddress = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.IP, this.conParams.Address);
        this.auxiliaryText = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.PATH, string.Empty);

        // Only MAIN and ALT fetch a port; any other stream type keeps whatever RtspPort already
        // holds.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            this.GetPortData();
        }
        else if (this.subParams.StreamType == Gardalor.StreamTypes.Alt)
        {
            this.GetMPortData();
        }

        this.ContentBase = string.Format("rtsp://{0}:{1}", this.ipAddress, this.port);
        return base.OpenStream(ct); 
    }

    // Установка настроек камеры
    #region Настройки камеры

    /// <summary>
    /// Получает порт видеопотока главного потока.
    /// </summary>
    protected string GetPortData()
    {
        // The port is stored in RtspPort as a side effect; the null return carries nothing.
        this.GetRtspPortPrim();
        return null;
    }

    /// <summary>
    /// Получает порт видеопотока альтернативного потока.
    /// </summary>
    protected string GetMPortData()
    {
        this.GetMRtspPortPrim();
        return null;
    }

    /// <summary>
    /// Получает порт видеопотока главного потока.
    /// </summary>
    private void GetRtspPortPrim()
    {
        var settings = CameraHttpClient3.GetKeyValues(
            this.credentials,
            string.Format("http://{0}{1}", this.conParams.Address, "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport")
            );
        // If the value does not parse, the earlier port is kept. A response without this key
        // makes the indexer decide the outcome, and nothing here catches it.
        int reportedPort;
        if (int.TryParse(settings["rtp.rtspport"], out reportedPort))
            this.port = reportedPort;
    }

    /// <summary>
    /// Получает порт видеопотока альтернативного потока.
    /// </summary>
    private void GetMRtspPortPrim()
    {
        // This asks for the whole rtp group, not a single key, because the alternative port is
        // read from "rtp.mrtspport".
        var settings = CameraHttpClient3.GetKeyValues(
            this.credentials,
            string.Format("http://{0}{1}", this.conParams.Address, "/cgi-bin/Param.cgi?action=list&group=rtp")
            );

        // This writes the same RtspPort field as the main stream, so only the last query counts; a
        // failed parse leaves 0.
        int.TryParse(settings["rtp.mrtspport"], out this.port);
    }

    /// <summary>
    /// Устанавливает настройки камеры.
    /// </summary>
    /// <param name="conParams">атрибуты подключения.</param>
    /// <param name="subParams">атрибуты потока.</param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // The ip and port below are parsed but never used in this method. int.Parse sits outside
        // the try, so a non-numeric port throws to the caller.
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);

        var ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.PORT, "80"));

        try
        {
            //Тип потока из параметров веб-сервера (main или dual)
            var streamTypeParam = "";
            // The empty prefix makes the main stream keys "video.resolution" and "video.quality";
            // "dual" makes them "video.dualresolution" and so on.
            if (subParams.StreamType == Gardalor.StreamTypes.Alt)
                streamTypeParam = "dual";

            //Разрешение
            if (subParams.IsUsingCamResolutionSetting == false)
            {
                var resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

                // An unsupported size comes back as "" and stops here, as in SetNVSSettings.
                resolution = ConvertResolutionParams(subParams.StreamType, resolution);
                if (resolution == "")
                    return;

                var resolutionReques = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.{1}resolution={2}", conParams.Address, streamTypeParam, resolution);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + resolutionReques);
                var resolutionResponse = CameraHttpClient3.SendRequest(credentials, resolutionReques);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resolutionResponse);

                //Если сразу же запрашиваем настройки не будет возвращать кадры
                ThreadHelper.Wait(1000);
            }

            //Компрессия
            if (subParams.IsUsingCamCompressionSetting == false)
                SetCompression(subParams, conParams, credentials, streamTypeParam);

            //фпс
            if (subParams.IsUsingCamFrameRateSetting == false)
                SetFramerate(subParams, conParams, credentials, maxMainFps: 24, maxAltFps: 15);
        }
        catch (Exception ex)
        {
            // Only the message is logged and the exception is swallowed, so the caller cannot tell
            // the settings were not applied.
            Logger.Log("Ошибка при смене настроек на камере для кодека MJPEG:" + ex.Message);
        }
    }

    /// <summary>
    /// This is the video server variant. It accepts only 352x240 and 704x480, with a 30 fps cap on
    /// the main stream.
    /// </summary>
    public static void SetNVSSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);

        var ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.PORT, "80"));

        try
        {
            //Тип потока из параметров веб-сервера (main или dual)
            var streamTypeParam = "";
            if (subParams.StreamType == Gardalor.StreamTypes.Alt)
                streamTypeParam = "dual";

            //Разрешение
            if (subParams.IsUsingCamResolutionSetting == false)
            {
                var resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
                // The same codes are used for both main and dual streams on the server.
                if (resolution == "352x240")
                    resolution = "1";
                else if (resolution == "704x480")
                    resolution = "3";
                else
                {
                    Logger.Log("Недопустимое разрешение: " + resolution);
                    // This leaves the method, so compression and frame rate are not set either
                    // when the resolution is invalid.
                    return;
                }

                var resolutionReques = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.{1}resolution={2}", conParams.Address, streamTypeParam, resolution);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + resolutionReques);
                var resolutionResponse = CameraHttpClient3.SendRequest(credentials, resolutionReques);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resolutionResponse);

                //Если сразу же запрашиваем настройки не будет возвращать кадры
                ThreadHelper.Wait(1000);
            }

            //Компрессия
            if (subParams.IsUsingCamCompressionSetting == false)
                SetCompression(subParams, conParams, credentials, streamTypeParam);

            //фпс
            if (subParams.IsUsingCamFrameRateSetting == false)
                SetFramerate(subParams, conParams, credentials, maxMainFps: 30, maxAltFps: 15);
        }
        catch (Exception ex)
        {
            Logger.Log("Ошибка при смене настроек на видеосервере для кодека MJPEG:" + ex.Message);
        }
    }

    /// <summary>
    /// Изменяет значение ФПС. 
    /// </summary>
    /// <param name="maxMainFps">максимальное значение ФПС на главном потоке</param>
    /// <param name="maxAltFps">мксимальное значение ФПС на альтернативном потоке</param>
    private static void SetFramerate(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, int maxMainFps, int maxAltFps)
    {
        string request, response;
        // The frame rate must be at least 1 and within the cap for its own stream type; any other
        // stream type falls to the error branch. Example: ALT at 20 fps with a cap of 15 is
        // rejected.
        if (subParams.LiveFrameRate >= 1 && subParams.LiveFrameRate <= maxAltFps && subParams.StreamType == Gardalor.StreamTypes.Alt)
        {
            request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.dualframerate={1}", conParams.Address, subParams.LiveFrameRate);
            response = CameraHttpClient3.SendRequest(credentials, request);
        }
        else if (subParams.LiveFrameRate >= 1 && subParams.LiveFrameRate <= maxMainFps && subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, subParams.LiveFrameRate);
            response = CameraHttpClient3.SendRequest(credentials, request);
        }
        else
        {
            Logger.Log("Недопустимое значение ФПС: " + subParams.LiveFrameRate.ToString());
            return;
        }

        // The request is logged only after it has been sent, so a send that throws never logs it.
        Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);
        Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + response);

        //Если сразу же запрашиваем настройки не будет возвращать кадры
        ThreadHelper.Wait(1000);
    }

    /// <summary>
    /// Устанавливает компрессию.
    /// </summary>
    /// <param name="subParams">параметры.</param>
    /// <param name="conParams">параметры подключения.</param>
    /// <param name="credentials">логин и пароль.</param>
    /// <param name="streamTypeParam">тип потока из параметров веб-сервера (main или dual).</param>
    private static void SetCompression(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, string streamTypeParam)
    {
        int level;
        // Any level above 0 is sent as is, with no upper bound; 0 or a negative value means 1.
        if (subParams.CompressionLevel > 0)
            level = subParams.CompressionLevel;
        else
            level = 1; //HighQuality

        string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.{1}quality={2}", conParams.Address, streamTypeParam, level);
        Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + request);

        string response = CameraHttpClient3.SendRequest(credentials, request);
        Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + response);

        //Если сразу же запрашиваем настройки не будет возвращать кадры
        ThreadHelper.Wait(1000);
    }

    /// <summary>
    /// Конвертирует выбранное разрешение в параметры камеры.
    /// </summary>
    /// <param name="streamType">тип потока камеры.</param>
    /// <param name="resolution">разрешение в строковом выражении.</param>
    /// <returns>возвращает разрешение в параметрах камеры.</returns>
    private static string ConvertResolutionParams(Gardalor.StreamTypes streamType, string resolution) 
    {
        // The codes are per stream type. 640x480 is 2 on both, but 352x240 is valid only for main
        // and 320x240 only for ALT.
        if (streamType == Gardalor.StreamTypes.Main)
        {
            if (resolution == "352x240")
                resolution = "1";
            else if (resolution == "640x480")
                resolution = "2";
            else if (resolution == "1024x768")
                resolution = "4";
            else if (resolution == "1280x960")
                resolution = "5";
            else
            {
                Logger.Log("Недопустимое разрешение для главного потока:" + resolution);
                return "";
            }
        }
        else if (streamType == Gardalor.StreamTypes.Alt) 
        {
            if (resolution == "320x240")
                resolution = "1";
            else if (resolution == "640x480")
                resolution = "2";
            else
            {
                Logger.Log("Недопустимое разрешение для альтернативного потока: " + resolution);
                return "";
            }
        }
        // Any other stream type returns the "WxH" text unchanged.
        return resolution;
    }
    #endregion
}
