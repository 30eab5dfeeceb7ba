/*
 * Supplies a camera's picture stream through the headered base provider and, separately, pushes
 * stream settings to the camera. Open splits the configured address into host and port, caps the
 * frame rate and hands over to the base; both request hooks return null. SetCameraSettings is
 * static and needs no open stream. For resolution, compression and frame rate in turn, it reads
 * the stream's current configuration, replaces one value, writes the full configuration back with
 * one command, and logs the request and the reply.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Basic.Utils.Network;

public class ArGV2JpegStreamProvider : HeaderedAudioVideoProviderBase
{
    public ArGV2JpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    { }

    protected override bool Open()
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
        // The whole address and "80" are passed as the fallbacks for host and port. A non-numeric
        // port part makes int.Parse throw before the base is opened.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        _frameRateMax = 2; // специфическое ограничение камеры
        
        return base.Open(); // в любом случае вызываем, если этого условия не поменять, то не будет запущена задача получения кадров
    }

    /// <summary>
    /// Both request hooks return null, so no path or query is supplied from here.
    /// </summary>
    protected override string GetRequestPath()
    {
        return null;
    }

    protected override string GetRequestQuery()
    {
        return null; // так как не используется
    }

    #region Функции для установки настроек на камере

    /// <summary>
    /// Reads the stream configuration with command 00030102 and returns the stream id with the
    /// current format, resolution, frame rate and quality. The main stream maps to id 1 and every
    /// other stream type to 2.
    /// </summary>
    static void GetCurrentSettings(ConnectionParameters conParams, SubStreamParameters subParams, out string streamId, out string currentStreamType, out string currentResolution, out string currentFrameRate, out string currentQuality)
    {
        NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);
        string httpAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
        int httpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        int a;

        string result = HttpHelper3.RequestDeviceXmlParameters(cred, string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030102</CMD>", conParams.Address));

        if (subParams.StreamType == StreamTypes.MainStream) // "MAIN STRAM"
            streamId = "1";
        else
            streamId = "2";

        // The reply is cut to start at the first "<STREAMID>" followed by the id, so the
        // extractions below find this stream's fields first. If that marker is absent, the whole
        // reply is searched and the values come from the first stream listed.
        a = result.IndexOf("<STREAMID>" + streamId);
        if (a >= 0)
            result = result.Substring(a);

        currentStreamType = ConfigParser.ExtractValue(result, "FORMAT", new char[] { '>' }, new char[] { '<' });
        currentResolution = ConfigParser.ExtractValue(result, "RESOLUTION", new char[] { '>' }, new char[] { '<' });
        currentFrameRate = ConfigParser.ExtractValue(result, "FRAMERATE", new char[] { '>' }, new char[] { '<' });
        currentQuality = ConfigParser.ExtractValue(result, "QUALITY", new char[] { '>' }, new char[] { '<' });
    }

    /// <summary>
    /// Each of the three blocks runs only when its matching IsUsingCam flag is false. Each calls
    /// GetCurrentSettings again, so its write carries whatever the block before it just changed.
    /// With one early read, the compression write would send the old resolution back.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);
        string httpAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.HostName, conParams.Address);
        int httpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string streamId;
        string currentDataRepresentationType; string currentResolution; string currentFrameRate; string currentQuality;


        #region UpdateResolution
        // Изменение разрешения

        if (!subParams.IsUsingCamResolutionSetting)
        {

            GetCurrentSettings(conParams, subParams, out streamId, out currentDataRepresentationType, out currentResolution, out currentFrameRate, out currentQuality);

            // Only the resolution is replaced. Format, quality and frame rate are echoed from the
            // camera's current values.
            string newResolution = ResolutionFormatter.GetCameraResolutionCode(subParams.VideoResolution);

            string urll = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>", conParams.Address, streamId, currentDataRepresentationType, newResolution, currentQuality, currentFrameRate);
            Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + urll);
            string strr = HttpHelper3.RequestDeviceXmlParameters(cred, urll);
            Logger.Write("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + strr);
        }

        #endregion

        #region UpdateCompression

        // Изменение компрессии

        if (!subParams.IsUsingCamCompressionSetting)
        {
            GetCurrentSettings(conParams, subParams, out streamId, out currentDataRepresentationType, out currentResolution, out currentFrameRate, out currentQuality);

            // Example: level 5 gives 50, which falls in [48, 60) and becomes quality 21. Level 2
            // gives 20, in [12, 24), so 3. Level 10 gives 100, and any value outside every band,
            // including a negative level, lands in the final else as 50.
            int newQuality = subParams.CompressionLevel * 10; // переводим на 100-бальную шкалу. Считаем что комрпессия [0..10] = качество[0..100]
            if (newQuality >= 0 && newQuality < 12 /* экстра-высокое сжатие */ )
                newQuality = 1;
            else if (newQuality >= 12 && newQuality < 24 /* очень высокое сжатие */)
                newQuality = 3;
            else if (newQuality >= 24 && newQuality < 36 /* высокое сжатие */)
                newQuality = 8;
            else if (newQuality >= 36 && newQuality < 48 /* выше среднего сжатие */ )
                newQuality = 14;
            else if (newQuality >= 48 && newQuality < 60 /* среднее сжатие */)
                newQuality = 21;
            else if (newQuality >= 60 && newQuality < 72 /* ниже среднего сжатие */ )
                newQuality = 29;
            else if (newQuality >= 72 && newQuality < 84 /* низкое сжатие */)
                newQuality = 40;
            else // если выходит за пределы [0..10], т.е считается, что выполняется 'newQuality >= 84 && newQuality <= 100', то экстро-низкое сжатие
                newQuality = 50;

            // The mapped quality is written together with the resolution, format and frame rate
            // read back just before this, so a resolution set above is kept.
            string urll = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>", conParams.Address, streamId, currentDataRepresentationType, currentResolution, newQuality, currentFrameRate);
            Logger.Write("Смена настроек на камере: компрессия." + Environment.NewLine + "Запрос: " + urll);
            string strr = HttpHelper3.RequestDeviceXmlParameters(cred, urll);
            Logger.Write("Смена настроек на камере: компрессия." + Environment.NewLine + "Ответ: " + strr);
        }

        #endregion

        #region UpdateFrameRate

        // Смена фпс

         if (!subParams.IsUsingCamFrameRateSetting)
         {
            GetCurrentSettings(conParams, subParams, out streamId, out currentDataRepresentationType, out currentResolution, out currentFrameRate, out currentQuality);

            // LiveFrameRate is sent as is, with no cap applied here. The other fields come from
            // the fresh read.
            string urll = string.Format("http://{0}/cgi-bin/cgiStream?video=2&xml=<CMD>00030101<STREAMID>{1}<ENABLE>TRUE</ENABLE><TVOUTPUT>FALSE</TVOUTPUT><FORMAT>{2}</FORMAT><RESOLUTION>{3}</RESOLUTION><QUALITY>{4}</QUALITY><FRAMERATE>{5}</FRAMERATE></STREAMID></CMD>", conParams.Address, streamId, currentDataRepresentationType, currentResolution, currentQuality, subParams.LiveFrameRate);
            Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + urll);
            string strr = HttpHelper3.RequestDeviceXmlParameters(cred, urll);
            Logger.Write("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + strr);
         }
        #endregion
    }

    #endregion
}
