using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class HttpCameraStream3 : MjpegSubStreamBase6
{
    public HttpCameraStream3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);

        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));


        Path2 = "/getimage";

        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);
    }

    protected string GetAuthorization()
    {
        return null;
    }

    protected string GetPostBody()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);

        string address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);

        int port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (!subParams.IsUsingCamResolutionSetting ||
            !subParams.IsUsingCamCompressionSetting ||
            !subParams.IsUsingCamFrameRateSetting)
        {
            bool isNeedSend = false;

            string command = string.Format("http://{0}{1}", conParams.Address, "/setstreaming?");

            if (!subParams.IsUsingCamResolutionSetting)
            {
                if (subParams.VideoResolution.Width < 480 || subParams.VideoResolution.Height < 360)
                {
                    command += string.Format("resolution=1");
                }
                else
                {
                    command += string.Format("resolution=0");
                }
                isNeedSend = true;
            }

            if (!subParams.IsUsingCamFrameRateSetting)
            {
                if (command.EndsWith("?"))
                {
                    command += string.Format("outrate={0}", subParams.LiveFrameRate);
                }
                else
                {
                    command += string.Format("&outrate={0}", subParams.LiveFrameRate);
                }
                isNeedSend = true;
            }

            if (isNeedSend)
            {
                string responseResolutionFps = CameraHttpClient3.SendRequest(credential, command);
                isNeedSend = false;
                Logger.Log("Смена разрешения или фпс.\r\nЗапрос: " + command + "\r\nОтвет: " + responseResolutionFps);
            }

            if (!subParams.IsUsingCamCompressionSetting)
            {
                command = string.Format("http://{0}{1}{2}", conParams.Address, "/setvideo?JPEGQuality=", subParams.CompressionLevel);
                isNeedSend = true;
            }

            if (isNeedSend)
            {
                string responseCompression = CameraHttpClient3.SendRequest(credential, command);

                Logger.Log("Смена компрессии.\r\nЗапрос: " + command + "\r\nОтвет: " + responseCompression);
            }
        }
    }
}
