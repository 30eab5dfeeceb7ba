using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using System.Net;
using Basic.Utils.General;
using System.Threading;
using Basic.Utils.Network;
using Gardalor;
// Its base, the out RtspSoundStreamSource (its RTSPClient nowhere), is joined to the built RTSP base as
// SubStreamRtspProvider.2.cs (the same camera's sub stream) is: TryConnect = OpenStream, host = ipAddress,
// rtspPort = port, Path2 = auxiliaryText (GetMediaPath), Credentials2 = credentials; GetCommandResults = GetKeyValues.
using RtspSoundStreamSource = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

public class CNB_LDC3050IR : RtspSoundStreamSource
{
    /// <summary>
    /// Frame rates the camera accepts; GetAllowedFps maps any requested value to the nearest of
    /// these.
    /// </summary>
    private static int[] allowedFps = new int[] { 1, 5, 15, 30 };

    // Switches for an RTSP client of its own; the built base's session decides them itself, nothing reads them.
    protected bool sendKeepAlive, requestAudioTrack, requestVideoTrack;

    /// <summary>
    /// Конструктор класса CNB_LDC3050IR.
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public CNB_LDC3050IR(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        //Задаем параметры видеопотока:
        sendKeepAlive = true;

        requestAudioTrack = false;
        requestVideoTrack = false;
    }

    /// <summary>
    /// Программное получение RTSP-ссылки на видеопоток.
    /// </summary>
    /// <returns></returns>
    protected override bool OpenStream(CancellationToken tkn)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);

        // The port from the address, or 554 when none is given; GetSettings may overwrite it with
        // the port the camera reports.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.TCPPort, "554"));

        // The stream info from the address is kept only when the stream type is neither Main nor
        // Sub; both branches below replace it.
        auxiliaryText = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.MediaPath, string.Empty);
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            auxiliaryText = GetMainPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            //URI дополнительного потока.
            auxiliaryText = GetSubPath();
        }

        // GetMainPath and GetSubPath must run before this line, since they can change rtspPort
        // through GetSettings.
        ContentBase = string.Format("rtsp://{0}:{1}{2}", ipAddress, port, auxiliaryText);
        return base.OpenStream(tkn);
    }

    /// <summary>
    /// возвращает url основного потока
    /// </summary>
    /// <returns></returns>
    protected virtual string GetMainPath()
    {
        GetSettings();
        return "/main";
    }
    /// <summary>
    /// выдает  url дополнительного потока
    /// </summary>
    /// <returns></returns>
    protected virtual string GetSubPath()
    {
        GetSettings();
        return "/sub";
    }
    void GetSettings()
    {
        // Asks the camera over HTTP for its configured RTSP port, using the full address string,
        // port included.
        Dictionary<string, string> pParams = CameraHttpClient3.GetKeyValues(credentials, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/Param.cgi?action=list&group=rtp.rtspport"));
        // If the value does not parse, the earlier port is kept.
        int reportedPort;
        if (int.TryParse(pParams["rtp.rtspport"], out reportedPort))
            port = reportedPort;
    }


    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential nc = new NetworkCredential(conParams.Login, conParams.Password);
        string camAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        // Falls back to 80 when the address has no port.
        int portnumber = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.TCPPort, "80"));
        try
        {
            // A fixed frame rate is pushed to the camera only when the camera's own setting is not
            // in use.
            if (!subParams.IsUsingCamFrameRateSetting)
            {
                int converted = GetAllowedFps(subParams.LiveFrameRate);
                string script = string.Format("http://{0}/cgi-bin/Param.cgi?action=update&video.framerate={1}", conParams.Address, converted);
                Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine +
                    "Запрос: " + script);
                // Any failure of the request lands in the catch below and is only logged, so the
                // caller is never told.
                string result = CameraHttpClient3.SendRequest(nc, script);
                Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine +
                    "Ответ: " + result);
                //даем время камере сохранить все что есть
                ThreadHelper.Wait(1000);
            }
        }
        catch (Exception ex)
        {
            //логгируем ошибку
            Logger.Log("Ошибка при смене настроек на камере для кодека H264:" + ex.Message);
        }
    }

    /// <summary>
    /// возвращает ближайшую поддерживаемую камерой частоту кадров
    /// </summary>
    /// <param name="fps"></param>
    /// <returns></returns>
    private static int GetAllowedFps(int fps)
    {
        // Starts at 1 to match allowedFps[0]; a tie keeps the lower value because only a strictly
        // smaller difference replaces it.
        int result = 1;
        // Example: for 10, the differences are 9, 5, 5 and 20, so the result is 5.
        int minDiff = Math.Abs(allowedFps[0] - fps);
        for (int i = 0; i < allowedFps.Length; i++)
        {
            int diff = Math.Abs(allowedFps[i] - fps);
            if (diff < minDiff)
            {
                result = allowedFps[i];
                minDiff = diff;
            }
        }
        return result;
    }
}
