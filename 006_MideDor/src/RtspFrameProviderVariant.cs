/*
 * Builds the RTSP connection for a device on top of SimpleCameraConnectionBase. Connect reads the
 * host and port from the configured address and selects the main or sub path with the login and
 * password embedded. It then replaces the port with the RTSP port reported by the device's
 * advc.asp page and sets ContentBase before calling the base Connect. PTZ control, when enabled,
 * runs over a separate HTTP controller on port 3000 that is connected before the base stream and
 * torn down ahead of the base Disconnect.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Basic.Utils.Network;

public class RtspFrameProviderVariant : SimpleCameraConnectionBase
{
    private PtzController12 ptzHTTPClass;
    private const int DefaultPTZPort = 3000;
    private const int DefaultRTSPPort = 554;

    public RtspFrameProviderVariant(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        UseMetadata = false;
    }

    protected override bool Connect(CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        if (subParams.StreamType == StreamTypes.Video)
        {
            // StreamTypes.Video takes the main path, MJpegJpegFps takes the sub path, and any
            // other type keeps the earlier Path2.
            Path2 = GetMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.MJpegJpegFps)
        {
            Path2 = GetSubStreamPath();
        }

        hostPort = GetDevRtspPortFromServiceInfo();

        this.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, hostPort, Path2);

        if (conParams.IsPTZ)
        {
            ptzHTTPClass = new PtzController12(Credentials2, host, DefaultPTZPort, unamepassBase64, conParams.IsIpv6Enabled);
            ptzHTTPClass.Connect();
        }

        return base.Connect(ct);
    }

    protected override void Disconnect()
    {
        if (ptzHTTPClass != null)
        {
            // The controller is only created when Connect ran with IsPTZ, so the null check skips
            // teardown otherwise.
            ptzHTTPClass.TearDownHTTPConnection();
        }

        base.Disconnect();
    }


    protected override string GetMainStreamPath()
    {
        return string.Format(@"/0/{0}:{1}/main", conParams.Login, conParams.Password);
    }

    protected override string GetSubStreamPath()
    {
        return string.Format(@"/0/{0}:{1}/sub", conParams.Login, conParams.Password);
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }

    #region Service Info

    private int GetDevRtspPortFromServiceInfo()
    {
        try
        {
            hostPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

            string[] buffer = null;
            bool IsSuccess = false;
            try
            {
                buffer = CameraHttpClient3.ReolinkRequestService(Credentials2, string.Format("http://{0}:{1}{2}", host, hostPort, "/content/advc.asp"));
                IsSuccess = true;
            }
            catch (Exception)
            {

            }

            // The second page is requested only after the first request threw, and a failure here
            // goes to the outer catch, which returns 554.
            if (!IsSuccess)
            {
                buffer = CameraHttpClient3.ReolinkRequestService(Credentials2, string.Format("http://{0}:{1}{2}", host, hostPort, "/en_content/advc.asp"));
            }

            string port = "";

            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i].Contains("rtspport"))
                {
                    // Spaces are removed so that the value between '=' and ';' carries no blanks
                    // that would make TryParse fail.
                    buffer[i] = buffer[i].Replace(" ", string.Empty);
                    port = StringsManipulationKit.GetFieldValue(buffer[i], "rtspport", new char[] { '=' }, new char[] { ';' });
                    break;
                }
            }

            int finalPort;
            // Any non-numeric text, or the empty value left when no line matched, fails TryParse
            // and gives 554.
            if (int.TryParse(port, out finalPort))
                return finalPort;
            return DefaultRTSPPort;
        }
        catch (Exception)
        {
            return DefaultRTSPPort;
        }
    }
    #endregion
}
