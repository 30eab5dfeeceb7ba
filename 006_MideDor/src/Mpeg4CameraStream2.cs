using System;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Класс для поддержки протокола MPEG 4.
/// </summary>
public class Mpeg4CameraStream2 : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    // Switches for an RTSP client of its own (metadata track, a second audio track, parameter sets in the SDP); the built
    // base's session takes the tracks from the stream type and the SDP itself, so nothing reads them.
    protected bool UseMetadata, _UseTwoAudioTracks, HasParameterSets;

    /// <summary>
    /// Инициализирует Mpeg4CameraStream2.
    /// </summary>
    /// <param name="conParams">атрибуты подключения.</param>
    /// <param name="subParams">атрибуты первоначального потока.</param>
    public Mpeg4CameraStream2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) 
    {
        this.UseMetadata = true;
        this._UseTwoAudioTracks = false;
        this.HasParameterSets = false;
    }

    /// <summary>
    /// Выполняет задачи перед подключением к камере.
    /// Получает ip-адрес, порт и путь камеры, а также rtsp-порт.
    /// </summary>
    protected override bool OpenStream(CancellationToken ct)
    {
        // The port from the address, or 554 by default, stands unless the main stream query below
        // overrides it. int.Parse throws on a non-numeric port.
        this.ipAddress      = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.IP, this.conParams.Address);
        this.port  = int.Parse(NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.PORT, "554"));
        this.auxiliaryText     = NetworkAddressHelper.GetAddressPart(this.conParams.Address, AddressPart.PATH, string.Empty);

        // The ALT stream skips the HTTP query and connects on the address port.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            this.GetPortData();
        }

        this.ContentBase = string.Format("rtsp://{0}:{1}", this.ipAddress, this.port);
        // This calls Connect, not TryConnect, because this class overrides Connect of
        // GenericHttpMjpegStreamConnection.
        return base.OpenStream(ct); 
    }


    /// <summary>
    /// Получает rtsp-порт.
    /// </summary>
    protected string GetPortData() 
    {
        this.GetRtspPortPrim();
        return null;
    }

    /// <summary>
    /// Порт альтернативного потока не запрашивается.
    /// </summary>
    protected string GetMPortData()
    {
        return null;
    }


    // Установка настроек камеры
    #region Настройки камеры

    /// <summary>
    /// Получает rtsp-порт.
    /// </summary>
    private void GetRtspPortPrim()
    {
    	var settings = CameraHttpClient3.GetKeyValues(this.credentials,
             string.Format("http://{0}{1}", this.conParams.Address, "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
    	// A failed parse keeps the port taken from the address.
    	int reportedPort;
    	if (int.TryParse(settings["rtp.rtspport"], out reportedPort))
    		this.port = reportedPort;
    }

    /// <summary>
    /// Устанавливает настройки камеры.
    /// </summary>
    /// <param name="conParams">атрибуты подключения.</param>
    /// <param name="subParams">атрибуты первоначального потока.</param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) 
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);

        var ip   = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.PORT, "80"));

        try
        {
            //Разрешение
            if (subParams.IsUsingCamResolutionSetting == false)
            {
                var resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
                if (resolution == "320x240")
                    resolution = "1";
                else if (resolution == "640x480")
                    resolution = "2";
                else
                {
                    Logger.Log("Недопустимое разрешение: " + resolution);
                    // Returning here skips compression and frame rate as well.
                    return;
                }

                // There is no dual prefix here; the same key is written whatever the stream type.
                var resolutionReques = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, resolution);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + resolutionReques);
                var resolutionResponse = CameraHttpClient3.SendRequest(credentials, resolutionReques);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resolutionResponse);

                //Если сразу же запрашиваем настройки не будет возвращать кадры
                ThreadHelper.Wait(1000);
            }

            //Компрессия
            if (subParams.IsUsingCamCompressionSetting == false)
                SetCompression(subParams, conParams, credentials);

            //Фпс
            if (subParams.IsUsingCamFrameRateSetting == false)
                SetFramerate(subParams, conParams, credentials, minFps: 1, maxFps: 24);
        }
        catch (Exception ex)
        {
            Logger.Log("Ошибка при смене настроек на камере для кодека MPEG 4:" + ex.Message);
        }
    }

    /// <summary>
    /// Устанавливает настройки видеосервера.
    /// </summary>
    public static void SetNVSSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);

        var ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.PORT, "80"));

        try
        {
            //Разрешение
            if (subParams.IsUsingCamResolutionSetting == false)
            {
                var resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
                if (resolution == "352x240")
                    resolution = "1";
                else if (resolution == "704x480")
                    resolution = "3";
                else
                {
                    Logger.Log("Недопустимое разрешение: " + resolution);
                    return;
                }

                var resolutionReques = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.resolution={1}", conParams.Address, resolution);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + resolutionReques);
                var resolutionResponse = CameraHttpClient3.SendRequest(credentials, resolutionReques);
                Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resolutionResponse);

                //Если сразу же запрашиваем настройки не будет возвращать кадры
                ThreadHelper.Wait(1000);
            }

            //Компрессия
            if (subParams.IsUsingCamCompressionSetting == false)
                SetCompression(subParams, conParams, credentials);

            //Фпс
            if (subParams.IsUsingCamFrameRateSetting == false)
                SetFramerate(subParams, conParams, credentials, minFps: 1, maxFps: 30);
        }
        catch (Exception ex)
        {
            Logger.Log("Ошибка при смене настроек на видеосервере для кодека MPEG 4:" + ex.Message);
        }
    }

    ///<summary>
    /// Изменяет значение ФПС.
    /// </summary>
    /// <param name="minFps">минимальное значение ФПС.</param>
    /// <param name="maxFps">мксимальное значение ФПС.</param>
    private static void SetFramerate(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials, int minFps, int maxFps)
    {
        // Both bounds are inclusive. Example: with minFps 1 and maxFps 24, 24 is sent and 25 is
        // only logged.
        if (subParams.LiveFrameRate >= minFps && subParams.LiveFrameRate <= maxFps)
        {
            string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, subParams.LiveFrameRate);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + request);
            string response = CameraHttpClient3.SendRequest(credentials, request);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + response);

            //Если сразу же запрашиваем настройки не будет возвращать кадры
            ThreadHelper.Wait(1000);
        }
        else
            Logger.Log("Недопустимое значение ФПС: " + subParams.LiveFrameRate.ToString());
    }

    /// <summary>
    /// Устанавливает компрессию.
    /// </summary>
    /// <param name="subParams">параметры.</param>
    /// <param name="conParams">параметры подключения.</param>
    /// <param name="credentials">логин и пароль.</param>
    private static void SetCompression(SubStreamParameters subParams, ConnectionParameters conParams, NetworkCredential credentials)
    {
        int level;
        // The scale is inverted onto the bitrate key, so level 1 gives 10 and level 10 gives 1. A
        // level above 10 gives zero or a negative value, and 0 or less gives 10.
        if (subParams.CompressionLevel > 0)
            level = 10 - subParams.CompressionLevel + 1;
        else
            level = 10;

        string request = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.bitrate={1}", conParams.Address, level);
        Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + request);
        string response = CameraHttpClient3.SendRequest(credentials, request);
        Logger.Log("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + response);

        //Если сразу же запрашиваем настройки не будет возвращать кадры
        ThreadHelper.Wait(1000);
    }
    #endregion
}
