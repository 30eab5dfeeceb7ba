/*
 * Connects to a camera's live stream by asking its web interface for the RTSP port and passing
 * that port to the base class's Connect, and pushes resolution and frame rate settings to the
 * camera. Connect stores the host and HTTP port first, because the main or sub path method needs
 * them. That method sets queryString and returns the rtspport value from the camera's reply, and
 * the value then replaces cameraHttpPort. The static SetCameraSettings repeats one cycle for each
 * enabled setting: read the codec setup, replace one key=value element and send the whole setup
 * back.
 */
using System;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class ResolutionCameraStream : CameraStreamBase
{
    public ResolutionCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Установка подключения к камере.
    /// </summary>
    protected override bool Connect()
    {
        // Host falls back to the whole Address and the port to "80"; int.Parse throws on a
        // non-numeric port. webPort keeps the HTTP port for the settings request, because
        // cameraHttpPort is later replaced by the RTSP port.
        cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        cameraHttpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        webPort = cameraHttpPort;
        var path = "";

        // Any StreamType other than MAIN or SUB leaves path empty, and Connect returns false
        // without calling the base class.
        if (subParams.StreamType == StreamTypes.MAIN)
        {
            path = GetMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.SUB)
        {
            path = GetSubStreamPath();
        }

        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // path holds the RTSP port number returned by RequestRtspPort; base.Connect then uses it
        // together with the queryString set above.
        cameraHttpPort = int.Parse(path);

        return base.Connect();
    }

    /// <summary>
    /// Формирование пути к URL-адресу потока 1 камеры
    /// </summary>
    /// <returns></returns>
    protected override string GetMainStreamPath()
    {
        queryString = "/live/main";

        return RequestRtspPort();
    }

    /// <summary>
    /// Формирование пути к URL-адресу потока 2 камеры
    /// </summary>
    /// <returns></returns>
    protected override string GetSubStreamPath()
    {
        queryString = "/live/second";

        return RequestRtspPort();
    }

    /// <summary>
    /// Запрашивает на уже проконнекченной камере сетевые настройки и возвращает порт RTSP.
    /// </summary>
    /// <returns></returns>
    private string RequestRtspPort()
    {
        // The request goes to the HTTP port kept in webPort with the instance credentials; the
        // result is returned only if the reply has an "rtspport" key, and null otherwise.
        var httpResponse = CameraHttpClient.GetParameters(credentials, String.Format("http://{0}:{1}{2}", cameraHost, webPort, "/cgi-bin/action.fcgi?api=get_setup.network.service"));
        // DEBUG
        string httpResponseString = null;
        // Joins the reply into one log string; the string stays null when there are no keys, and
        // concatenation prints that as empty.
        foreach (var key in httpResponse.Keys)
        {
            httpResponseString += key + ": " + httpResponse[key] + "\n";
        }

        Logger.WriteInfo("Определение порта данных." + System.Environment.NewLine + "Запрос: " + String.Format("http://{0}:{1}{2}", cameraHost, webPort, "/cgi-bin/action.fcgi?api=get_setup.network.service") + System.Environment.NewLine + "Ответ: " + httpResponseString);
        // DEBUG

        if(httpResponse.ContainsKey("rtspport"))
        {
            return httpResponse["rtspport"];
        }
        else
        {
            return null;
        }
    }

    // Статический метод для установки настроек потока на камере
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // Builds its own credentials from conParams, so it can run without a connected instance;
        // the URLs below use the full Address string.
        NetworkCredential cred = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        String host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        Int32 port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

        String channel = "";
        // "0" selects the main stream's keys and "1" those of any other stream type, for example
        // resolution0 or fps1.
        if (subParams.StreamType == StreamTypes.MAIN) // Главный поток
        {
            channel = "0";
        }
        else  // Вторичный поток
        {
            channel = "1";
        }

        String httpResponse = "";
        String[] splitArrayResponse = null;

        //Разрешение
        if (!subParams.IsUsingCamResolutionSetting)
        {
            // The value is formatted once, before the request, and written as the text after
            // "resolution" + channel + "=".
            String resolutionString = ResolutionFormatter.Format(subParams.VideoResolution);

            // Запрашиваем на камере текущие настройки.
            httpResponse = CameraHttpClient.DigestAuthGet(
                cred, String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII
            );
            // The reply is split into &-separated elements that are all sent back, so only the
            // matched element changes on the camera.
            splitArrayResponse = httpResponse.Split('&');

            // Меняем в ответе разрешение
            for (int iter = 0; iter < splitArrayResponse.Length; iter++)
            {
                // Only the first element containing the substring is replaced; if none matches,
                // the camera gets its own settings back unchanged.
                if (splitArrayResponse[iter].Contains("resolution" + channel)) // Заменяем его на другое
                {
                    splitArrayResponse[iter] = "resolution" + channel + "=" + resolutionString;
                    break;
                }
            }

            // Полученная строка для запроса.
            var requestString = "action=set_setup&menu=video.codec&" + String.Join("&", splitArrayResponse);
            Logger.WriteInfo("Смена настроек на камере: разрешение." + System.Environment.NewLine + "Запрос: " + requestString);
            // Отправляем запрос с настройками
            var httpResponse2 = CameraHttpClient.DigestAuthGet(
                cred, String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), requestString, Encoding.ASCII
            );
            Logger.WriteInfo("Смена настроек на камере: разрешение." + System.Environment.NewLine + "Ответ: " + httpResponse2);
        }

        //Частота кадров
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // Запрашиваем на камере текущие настройки.
            httpResponse = CameraHttpClient.DigestAuthGet(
                cred, String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII
            );
            // The setup is fetched again after the resolution write, so this request starts from
            // the camera's updated state.
            splitArrayResponse = httpResponse.Split('&');

            // Меняем в ответе фпс
            for (int iter = 0; iter < splitArrayResponse.Length; iter++)
            {
                // For example, channel "0" with LiveFrameRate 25 replaces the first element
                // containing "fps0" with "fps0=25".
                if (splitArrayResponse[iter].Contains("fps" + channel)) // Заменяем его на другое
                {
                    splitArrayResponse[iter] = "fps" + channel + "=" + subParams.LiveFrameRate;
                    break;
                }
            }

            // Полученная строка для запроса.
            var requestString = "action=set_setup&menu=video.codec&" + String.Join("&", splitArrayResponse);
            Logger.WriteInfo("Смена настроек на камере: фпс." + System.Environment.NewLine + "Запрос: " + requestString);
            // Отправляем запрос с настройками
            var httpResponse2 = CameraHttpClient.DigestAuthGet(
                cred, String.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), requestString, Encoding.ASCII
            );
            Logger.WriteInfo("Смена настроек на камере: фпс." + System.Environment.NewLine + "Ответ: " + httpResponse2);
        }
    }

}
