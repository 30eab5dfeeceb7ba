/*
 * Builds the RTSP address for one camera stream and pushes resolution and frame-rate choices to
 * the camera over HTTP. OpenConnection splits the configured address into host and port and picks
 * a stream path. While picking the path, GetMainStreamPath or GetSubStreamPath calls ReadRtspPort,
 * which replaces the port with the one read from the camera's network settings page, or with 554.
 * The finished URL goes into ContentBase before the base class opens the connection.
 * SetCameraSettings is static and needs no open connection: it maps the requested settings to
 * camera codes and sends each one separately.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OptionFlags;
using Gardalor.IpDevices.PTZ;
using Gardalor.ProtocolSupports.Common;
using Gardalor.RealTimeFrameProviding;

using Basic.IO.PathOperations;
using Basic.ApplicationContext;
using Basic.Utils.Graphics;
using Basic.Utils.Network;
using Basic.Collections;
using Basic.Device.Ptz.Enums;

using SYSTEM_Guid = global::System.Guid;

public class CameraStreamProvider4 : RtspCameraProviderBase
{
    public CameraStreamProvider4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { IsKeepAliveEnabled = false; }

    protected override bool OpenConnection(CancellationToken token)
    {

        // The IP part falls back to the whole address when none can be split out. The port
        // defaults to "80", and int.Parse throws if the port part is not numeric.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        m_port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // The path getters also overwrite m_port through ReadRtspPort. The HTTP port parsed above
        // reaches the URL only when the stream type is neither Main nor Sub, and then Path2 is
        // left as it was.
        if (subParams.StreamType == StreamTypes.Main)
            Path2 = GetMainStreamPath();
        else if (subParams.StreamType == StreamTypes.Sub)
            Path2 = GetSubStreamPath();

        if (conParams.IsSoundOn)
            Path2 += "+audio1";

        ContentBase = String.Format("rtsp://{0}:{1}{2}", host, m_port, Path2);
        return base.OpenConnection(token);
    }

    protected override string GetMainStreamPath()
    {
        ReadRtspPort();
        return "/video1";
    }

    protected override string GetSubStreamPath()
    {
        ReadRtspPort();
        return "/video1s";
    }

    /// <summary>
    /// Reads the RTSP port from the camera's web page. Any exception, including a failed request,
    /// sets m_port to 554 and logs the exception message.
    /// </summary>
    private void ReadRtspPort()
    {
        try
        {
            // The request uses the full configured address, so any HTTP port in it is kept. Only
            // the dictionary keys are searched, and the first key holding the RTSP port input tag
            // wins.
            Dictionary<string, string> pageLines = CameraHttpClient3.GetPageLines(Credentials2, String.Format("http://{0}{1}", conParams.Address, "/manager/network.html"));
            string portLine = "";
            foreach (string line in pageLines.Keys)
            {
                if (line.Contains("<td><input name=\"NET_RTSPPORT\" id=\"NET_RTSPPORT\""))
                {
                    portLine = line;
                    break;
                }
            }
            // The value is the text between the quotes after value=. If no line matched, portLine
            // is still empty here.
            portLine = TextParser.GetFieldValue(portLine, "value=", new char[] { '"' }, new char[] { '"' });
            // A failed parse falls back to the 554 default, as the catch does.
            if (!int.TryParse(portLine, out m_port))
                m_port = 554;
        }
        catch (Exception ex)
        {
            Logger.Log("Ошибка при попытке получить RTSP-порт через GET-запрос. Возможно требуется изменить прошивку камеры на V1.103A-006. По умолчанию установлен порт 554" + ex.Message);
            m_port = 554;
        }
    }


    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string m_addr = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        int m_port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // Меняем разрешение картинки
        string result = null, link = null;
        // Resolution is sent only when the camera's own setting is not to be used.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            // Width is read from the resolution code, starting after its first three characters
            // and running up to the 'x'. Height runs from after the 'x' to the end. A code whose
            // tail is 1280x720 yields width 1280 and height 720.
            int xIndex = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).IndexOf('x');
            var width = int.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3, xIndex - 3));
            var height = int.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(xIndex + 1, ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Length - xIndex - 1));
            string resolution = "0";
            // The first matching band wins, and a size in no band keeps "0". Tracing 1280x720, it
            // falls in the band of width 1280–1440 and height 720–960 and sends "16". A size of
            // 1920x1080 or larger skips the 1680–1920 band and sends "17".
            if (width >= 352 && width < 640 && height >= 240 && height < 288)
                resolution = "3";
            else if (width >= 352 && width < 640 && height >= 288 && height < 480)
                resolution = "7";
            else if (width >= 352 && width < 640 && height >= 480 && height < 576)
                resolution = "2";
            else if (width >= 352 && width < 640 && height >= 576)
                resolution = "6";
            else if (width >= 640 && width < 720 && height >= 480)
                resolution = "8";
            else if (width >= 720 && width < 800 && height >= 240 && height < 288)
                resolution = "1";
            else if (width >= 720 && width < 800 && height >= 288 && height < 480)
                resolution = "5";
            else if (width >= 720 && width < 800 && height >= 480 && height < 576)
                resolution = "0";
            else if (width >= 720 && width < 800 && height >= 576 && height < 600)
                resolution = "4";
            else if (width >= 800 && width < 1024 && height >= 600 && height < 768)
                resolution = "9";
            else if (width >= 1024 && width < 1280 && height >= 768)
                resolution = "10";
            else if (width >= 1280 && width < 1440 && height >= 720 && height < 960)
                resolution = "16";
            else if (width >= 1280 && width < 1440 && height >= 960 && height < 1024)
                resolution = "11";
            else if (width >= 1280 && width < 1440 && height >= 1024)
                resolution = "12";
            else if (width >= 1440 && width < 1600 && height >= 900)
                resolution = "13";
            else if (width >= 1600 && width < 1680 && height >= 900)
                resolution = "14";
            else if (width >= 1680 && width < 1920 && height >= 1050 && height < 1080)
                resolution = "15";
            else if (width >= 1920 && height >= 1080)
                resolution = "17";
            // Both settings go to the same endpoint as a NAME=value body in ASCII, and the reply
            // text is only logged.
            link = $"http://{conParams.Address}/myEgi.egi";
            result = CameraHttpClient3.SendRequest(networkCredential, link, "VID_RESOLUTION=" + resolution, Encoding.ASCII);
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + link + Environment.NewLine + "Ответ: " + Environment.NewLine + result);
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // Rates map to codes that fall as the rate rises, so 25 fps sends "1". A rate of 30
            // and any unlisted rate, such as 7 or 12, send "0".
            string frames = "0";
            switch (subParams.LiveFrameRate)
            {
                case 1:
                    frames = "11";
                    break;
                case 2:
                    frames = "10";
                    break;
                case 3:
                    frames = "9";
                    break;
                case 4:
                    frames = "8";
                    break;
                case 5:
                    frames = "7";
                    break;
                case 6:
                    frames = "6";
                    break;
                case 8:
                    frames = "5";
                    break;
                case 10:
                    frames = "4";
                    break;
                case 15:
                    frames = "3";
                    break;
                case 20:
                    frames = "2";
                    break;
                case 25:
                    frames = "1";
                    break;
                case 30:
                    frames = "0";
                    break;
                default:
                    frames = "0";
                    break;
            }

            link = $"http://{conParams.Address}/myEgi.egi";
            result = CameraHttpClient3.SendRequest(networkCredential, link, "VID_FRAMERATE=" + frames, Encoding.ASCII);
            Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + link + Environment.NewLine + "Ответ: " + Environment.NewLine + result);
        }
    }

}
