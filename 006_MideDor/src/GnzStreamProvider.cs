/*
 * Opens a camera stream through the camera's HTTP setup API. OpenStream splits the address into
 * host and port. ResolveMediaPath then asks the camera for its first codec and its RTSP port. When
 * the codec is mjpeg or not reported and a port comes back, port is switched to that RTSP port and
 * a fixed media path is returned. OpenStream stores the path in Path2 and hands over to the base
 * open; a null path ends the open with false.
 */
using System;
using Gardalor.CustomForms;
using Gardalor.RealTimeFrameProviding;
using Microsoft.Win32;

public class GnzStreamProvider : GnzBaseProvider
{
    public GnzStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
        // Copied before ResolveMediaPath replaces port with the RTSP port, so the HTTP port is
        // kept.
        httpPort = port;
        string mediaPath = ResolveMediaPath();
        if (string.IsNullOrEmpty(mediaPath)) { return false; }
        Path2 = mediaPath;
        return base.OpenStream(b);
    }

    protected string ResolveMediaPath()
    {
        try
        {
            string url = string.Format("http://{0}:{1}{2}", host, port, "/cgi-bin/action.fcgi?gnz_api=get_setup.video.codec");
            var codec = CameraHttpClient3.GetKeyValues(Credentials2, url);
            Logger.Log("Определение типа кодека." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + codec.Count); //дебаг инфо

            // Only a reply that holds codec1 with a value other than mjpeg rejects the camera; a
            // reply without that key goes on to the port query.
            if (codec.ContainsKey("codec1"))
                if (codec["codec1"] != "mjpeg")
                    return null;  //закрытие входного потока, если кодек не соответсвует

            url = string.Format("http://{0}:{1}{2}", host, port, "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service");
            var rtspPort = CameraHttpClient3.GetKeyValues(Credentials2, url);
            Logger.Log("Определение порта данных." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + rtspPort.Count);
            // Both setup requests use port while it still holds the HTTP port, and it is
            // overwritten only here. A non-numeric value throws, and the catch below turns that
            // into null.
            if (rtspPort.ContainsKey("rtspport"))
                port = int.Parse(rtspPort["rtspport"]);
            else
                return null;
            return "/gnz_media/second";
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return null;
        }
    }
    protected string GetFallbackUrl()
    {
        return null;
    }
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var NetCred = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        string CamAdress = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, conParams.Address);
        int CamPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
    }

}
