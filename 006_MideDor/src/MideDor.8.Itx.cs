using System;
using System.Net;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
// LTV's ITX-camera streams (Pro series, ICDM2), on their own motion-detecting bases
// MotionDetectingStreamBase.cs/MotionDetectingLegacyStream.cs (in the build; on the built RTSP base: Connect/StartClient
// = OpenStream, host = ipAddress, Path2 = auxiliaryText, Credentials2 = credentials).

public class CameraStreamProvider2 : MotionDetectingStreamBase
{
    public CameraStreamProvider2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        ChannelIndex = port;
        string dataPort = "";
        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            dataPort = GetMainStreamPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Secondary)
        {
            dataPort = GetSecondStreamPath();
        }
        if (string.IsNullOrEmpty(dataPort))
        {
            return false;
        }
        this.port = int.Parse(dataPort);
        return base.OpenStream(token);
    }
    protected string GetMainStreamPath()
    {
        auxiliaryText = "/live/main";
        return GetVideoDataPort();
    }
    protected string GetSecondStreamPath()
    {
        auxiliaryText = "/live/second";
        return GetVideoDataPort();
    }

    private string GetVideoDataPort()
    {
        var response = CameraHttpClient3.GetKeyValues(credentials, string.Format("http://{0}:{1}{2}", ipAddress, ChannelIndex, "/cgi-bin/action.fcgi?api=get_setup.network.service"));
        string log = null;
        foreach (string key in response.Keys)
        {
            log = log + key + ": " + response[key] + "\n";
        }
        Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}{2}", ipAddress, ChannelIndex, "/cgi-bin/action.fcgi?api=get_setup.network.service") + Environment.NewLine + "Ответ: " + log);

        if (response.ContainsKey("rtspport"))
            return response["rtspport"];
            

        return null;
    }
    /// <summary>
    /// Параметры камеры
    /// </summary>
    /// <param name="conParams">Параметры соединения</param>
    /// <param name="subParams">Параметры качества</param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential defaultNC = new NetworkCredential(conParams.Login, conParams.Password);
        string ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int csPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string number = "";
        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            number = "0";
        }
        else
        {
            number = "1";
        }
        string result = "";
        string[] array = null;
        if (!subParams.IsUsingCamResolutionSetting)
        {
            //Разрешение
            string res = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
            result = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            array = result.Split('&');
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Contains("resolution" + number))
                {
                    array[i] = "resolution" + number + "=" + res;
                    break;
                }
            }
            string send = "action=set_setup&menu=video.codec&" + string.Join("&", array);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + send);
            string resultSend = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), send, Encoding.ASCII);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resultSend);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            //ФПС
            result = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            array = result.Split('&');
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Contains("fps" + number))
                {
                    array[i] = "fps" + number + "=" + subParams.LiveFrameRate;
                    break;
                }
            }
            string send = "action=set_setup&menu=video.codec&" + string.Join("&", array);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + send);
            string resultSend = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), send, Encoding.ASCII);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + resultSend);
        }
    }
}
public class BasicCameraStreamProvider : MotionDetectingLegacyStream
{
    public BasicCameraStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        ChannelIndex = port;
        string dataPort = "";
        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            dataPort = GetMainStreamPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Secondary)
        {
            dataPort = GetSecondStreamPath();
        }
        if (string.IsNullOrEmpty(dataPort))
        {
            return false;
        }
        this.port = int.Parse(dataPort);
        return base.OpenStream(token);
    }
    protected string GetMainStreamPath()
    {
        auxiliaryText = "/live/main";
        return GetVideoDataPort();
    }
    protected string GetSecondStreamPath()
    {
        auxiliaryText = "/live/second";
        return GetVideoDataPort();
    }

    private string GetVideoDataPort()
    {
        var response = CameraHttpClient3.GetKeyValues(credentials, string.Format("http://{0}:{1}{2}", ipAddress, ChannelIndex, "/cgi-bin/action.fcgi?api=get_setup.network.service"));
        string log = null;
        foreach (string key in response.Keys)
        {
            log = log + key + ": " + response[key] + "\n";
        }
        Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + string.Format("http://{0}:{1}{2}", ipAddress, ChannelIndex, "/cgi-bin/action.fcgi?api=get_setup.network.service") + Environment.NewLine + "Ответ: " + log);

        if (response.ContainsKey("rtspport"))
            return response["rtspport"];


        return null;
    }
    /// <summary>
    /// Параметры камеры
    /// </summary>
    /// <param name="conParams">Параметры соединения</param>
    /// <param name="subParams">Параметры качества</param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential defaultNC = new NetworkCredential(conParams.Login, conParams.Password);
        string ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int csPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        string number = "";
        if (subParams.StreamType == Gardalor.StreamTypes.Primary)
        {
            number = "0";
        }
        else
        {
            number = "1";
        }
        string result = "";
        string[] array = null;

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            //ФПС
            result = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            array = result.Split('&');
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Contains("fps" + number))
                {
                    array[i] = "fps" + number + "=" + subParams.LiveFrameRate;
                    break;
                }
            }
            string send = "action=set_setup&menu=video.codec&" + string.Join("&", array);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Запрос: " + send);
            string resultSend = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), send, Encoding.ASCII);
            Logger.Log("Смена настроек на камере: разрешение." + Environment.NewLine + "Ответ: " + resultSend);
        }

        if (!subParams.IsUsingCamCompressionSetting)
        {
            result = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), "action=get_setup&menu=video.codec", Encoding.ASCII);
            array = result.Split('&');
            int imageQualityValue = -1 * 99 * subParams.CompressionLevel - subParams.CompressionRange.MinValue + 100 * subParams.CompressionRange.MaxValue;
            imageQualityValue = imageQualityValue / (subParams.CompressionRange.MaxValue - subParams.CompressionRange.MinValue);
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Contains("jpegqual"))
                {
                    array[i] = "jpegqual=" + imageQualityValue;
                    break;
                }
            }
            string send = "action=set_setup&menu=video.codec&" + string.Join("&", array);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Запрос: " + send);
            string resultSend = CameraHttpClient3.SendRequest(defaultNC, string.Format("http://{0}{1}", conParams.Address, "/cgi-bin/action.fcgi"), send, Encoding.ASCII);
            Logger.Log("Смена настроек на камере: фпс." + Environment.NewLine + "Ответ: " + resultSend);
        }
    }
}
