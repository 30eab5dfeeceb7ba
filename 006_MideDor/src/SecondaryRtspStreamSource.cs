/*
 * Builds the RTSP URL for a camera stream and then opens it through the base RtspFrameProvider.
 * OpenStream takes the host and HTTP port from the configured address and chooses a main or sub
 * path holding the login and password inserted as they are. It then replaces the port with the
 * RTSP port read from the camera's advc.asp settings page, or 554 when that lookup fails.
 * ContentBase is set from these parts just before base.OpenStream is called.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System;
using System.Threading;

public class SecondaryRtspStreamSource : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    private const int DefaultRtspPort = 554;
    // RTCP switch for an RTSP client of its own; the built base's receiver decides RTCP itself (none over the
    // interleaved TCP it plays), so nothing reads it.
    protected bool UseRtcp = true;
    public SecondaryRtspStreamSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Runs after the field initializer, so every instance ends up with UseRtcp false.
        UseRtcp = false;
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Port 80 is assumed when the address names none; this value only serves the HTTP page
        // request, since GetRtspPort's result replaces it.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // When StreamType is neither Main nor Sub, auxiliaryText keeps whatever value it already
        // had.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            auxiliaryText = BuildMainStreamPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            auxiliaryText = BuildSubStreamPath();
        }

        port = GetRtspPort();

        ContentBase = string.Format("rtsp://{0}:{1}{2}", ipAddress, port, auxiliaryText);
        return base.OpenStream(ct);
    }

    protected string BuildMainStreamPath()
    {
        // string.Format writes a null login or password as an empty string, giving /0/:/main.
        return string.Format("/0/{0}:{1}/main", conParams.Login, conParams.Password);
    }

    protected string BuildSubStreamPath()
    {
        return string.Format("/0/{0}:{1}/sub", conParams.Login, conParams.Password);
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }

    /// <summary>
    /// Метод возвращает порт RTSP на камере.
    /// Читает порт со страницы настроек камеры, при неудаче возвращает порт по умолчанию
    /// </summary>
    private int GetRtspPort()
    {
        // /content/advc.asp is tried first and /en_content/advc.asp only if that request throws; a
        // failure of the second request reaches the outer catch and yields 554.
        try
        {
            port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

            string[] str = null;
            bool isMainCgiWork = false;
            try
            {
                str = CameraHttpClient3.GetLines(credentials, string.Format("http://{0}:{1}{2}",
                    ipAddress, port, "/content/advc.asp"));
                isMainCgiWork = true;
            }
            catch (Exception)
            {
            }

            if (!isMainCgiWork)
            {
                str = CameraHttpClient3.GetLines(credentials, string.Format("http://{0}:{1}{2}",
                    ipAddress, port, "/en_content/advc.asp"));
            }

            string portString = "";
            // Only the first line containing rtspport is used; spaces are removed so "rtspport =
            // 8554;" becomes "rtspport=8554;" before the value between '=' and ';' is read.
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i].Contains("rtspport"))
                {
                    str[i] = str[i].Replace(" ", string.Empty);
                    portString = SDPKey.GetFieldValue(str[i], "rtspport", new char[] { '=' }, new char[] { ';' });
                    break;
                }
            }
            int rtspPort;
            // An empty or non-numeric value, as when no line mentions rtspport, falls back to 554.
            if (int.TryParse(portString, out rtspPort))
            {
                return rtspPort;
            }
            else
                return DefaultRtspPort;
        }
        catch (Exception)
        {
            return DefaultRtspPort;
        }
    }
}
