/*
 * Opens an RTSP camera stream whose port is read from the device's web configuration page.
 * OpenStream fills Host, the stream path for Main or Sub, the RTSP port and RtspUrl before handing
 * over to the base class. It also connects a PTZ controller when the device has PTZ. ClearSources
 * disconnects that controller before the base cleanup.
 */
using System.Threading;
using Basic.Utils.Network;

namespace CameraStreaming
{
    public class RtspCameraStream : RtspStreamBase2
    {
        private PtzController3 ptzController;

        public RtspCameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
            // RTP over TCP is marked unavailable for this camera type.
            IsRtpOverTcpAvailable = false;
        }

        protected override bool OpenStream(CancellationToken token)
        {
            // Host is set first because GetRtspPort builds its page URL from it.
            Host = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.Host, DeviceSettings.Address);
            Port = int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.Port, "80"));

            // A stream type other than Main or Sub leaves StreamPath as it was.
            if (SubStreamSettings.StreamType == Gardalor.StreamTypes.Main)
            {
                StreamPath = GetMainStreamPath();
            }
            else if (SubStreamSettings.StreamType == Gardalor.StreamTypes.Sub)
            {
                StreamPath = GetSubStreamPath();
            }

            // Replaces the HTTP port parsed above with the port read from the page.
            Port = GetRtspPort();

            RtspUrl = string.Format("rtsp://{0}:{1}{2}", Host, Port, StreamPath);

            if (DeviceSettings.IsPTZ)
            {
                // The controller uses the fixed port 3000, not the RTSP or HTTP port.
                ptzController = new PtzController3(Credentials, Host, 3000, Logger, DeviceSettings.IsIpv6Enabled);
                ptzController.Connect();
            }

            return base.OpenStream(token);
        }

        protected override void ClearSources()
        {
            if (ptzController != null)
            {
                ptzController.Disconnect();
            }

            base.ClearSources();
        }

        protected override string GetMainStreamPath()
        {
            // Credentials sit inside the path, so they also appear in RtspUrl; login admin and
            // password 1234 give /0/admin:1234/main.
            return string.Format("/0/{0}:{1}/main", DeviceSettings.Login, DeviceSettings.Password);
        }

        protected override string GetSubStreamPath()
        {
            return string.Format("/0/{0}:{1}/sub", DeviceSettings.Login, DeviceSettings.Password);
        }

        public static void ValidateParameters(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters)
        {
        }

        private int GetRtspPort()
        {
            try
            {
                // Port holds the HTTP port while the page is fetched; the caller then overwrites
                // it with the returned value.
                Port = int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.Port, "80"));
                string[] lines = null;
                bool loaded = false;
                // A failure on /content/advc.asp is swallowed and /en_content/advc.asp is tried
                // instead; a failure there reaches the outer catch.
                try
                {
                    lines = StreamHelpers.HttpHelper2.GetPageLines(Credentials, string.Format("http://{0}:{1}{2}", Host, Port, "/content/advc.asp"));
                    loaded = true;
                }
                catch (System.Exception)
                {
                }

                if (!loaded)
                {
                    lines = StreamHelpers.HttpHelper2.GetPageLines(Credentials, string.Format("http://{0}:{1}{2}", Host, Port, "/en_content/advc.asp"));
                }

                string portText = "";
                for (int index = 0; index < lines.Length; index++)
                {
                    // Only the first line containing rtspport is used; spaces are removed, so
                    // "rtspport = 8554;" becomes "rtspport=8554;" before the text between '=' and
                    // ';' is extracted.
                    if (lines[index].Contains("rtspport"))
                    {
                        lines[index] = lines[index].Replace(" ", string.Empty);
                        portText = TextParser.ExtractBetweenChars(lines[index], "rtspport", new char[] { '=' }, new char[] { ';' });
                        break;
                    }
                }

                int rtspPort = 0;
                if (int.TryParse(portText, out rtspPort))
                {
                    return rtspPort;
                }
                else
                {
                    // 554, the standard RTSP port, is returned when no number was found or when
                    // the page fetch failed.
                    return 554;
                }
            }
            catch (System.Exception)
            {
                return 554;
            }
        }
    }
}
