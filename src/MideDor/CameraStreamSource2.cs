/*
 * Opens a stream to a camera whose streaming port is read from a settings page over HTTP. The
 * constructor takes the host from the address. OpenStream asks GetServerPort for the port, which
 * fetches /content/advc.asp, or /en_content/advc.asp if that fails, and reads the first line
 * containing "serverport". That value replaces port before the base class builds and connects the
 * substream.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SimpleIP.Models.Simpleip.Video;
using MideDor.MJPEG;
using System.Threading;
using Basic.Presentation.Data;
using System.Net;
using System;
using Basic.Utils.Network;

namespace MideDor
{
    public class CameraStreamSource2 : SimpleIpCameraStreamBase
    {
        public CameraStreamSource2(ConnectionParameters conParams, SubStreamParameters subParams)
           : base(conParams, subParams)
        {
            // The address itself is the fallback when no IP part can be taken from it.
            host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        }

        protected override bool OpenStream(CancellationToken b) // Connect
        {
            string serverPort = GetServerPort();
            // Null means a fetch or parse failed and empty means no serverport line was found;
            // both end the open with false.
            if (string.IsNullOrEmpty(serverPort))
            {
                return false;
            }

            // int.Parse throws if the page value is not numeric, and that exception leaves this
            // method.
            port = int.Parse(serverPort);
            return base.OpenStream(b);
        }

        private string GetServerPort()
        {
            try
            {

                // The settings page is fetched on the address port, with "80" as the fallback,
                // before port is replaced by the value read.
                port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
                string[] settingsLines = null;

                bool primaryPageRead = false;
                try
                {
                    settingsLines = CameraHttpClient3.GetLines(Credentials2, $"http://{host}:{port}{"/content/advc.asp"}");
                    primaryPageRead = true;
                }
                catch (Exception)
                {
                }

                // Any exception from the first page, not only a missing page, leads to the second.
                if (primaryPageRead == false)
                {
                    settingsLines = CameraHttpClient3.GetLines(Credentials2, $"http://{host}:{port}{"/en_content/advc.asp"}");
                }

                string empty = "";
                for (int i = 0; i < settingsLines.Length; i++)
                {
                    if (settingsLines[i].Contains("serverport"))
                    {
                        empty = TextParser.GetFieldValue(settingsLines[i], "=", new char[1] { ' ' }, new char[1] { ';' });
                        break;
                    }
                }

                return empty;
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected virtual string GetAuthToken()
        {

            return null;
        }

        protected virtual string GetAlternateUrl()
        {
            return null;
        }

        public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        {
            NetworkCredential netCred = new NetworkCredential(conParams.Login, conParams.Password);

            string ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
            int tcpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        }
    }
}
