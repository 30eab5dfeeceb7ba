/*
 * Connects a stream to a camera after learning its streaming port from an HTTP settings page. The
 * constructor takes the host from the address. GetServerPort reads /content/advc.asp, falls back
 * to /en_content/advc.asp on any exception, and returns the value from the first line that
 * contains "serverport". OpenStream parses that value into port and only then lets the base class
 * build and connect the substream.
 */
using MideDor.MJPEG;
using System;
using System.Net;
using System.Threading;
using Basic.Presentation.Data;
using Basic.Utils.Network;

namespace MideDor
{
    public class SimpleIpCameraStream : SimpleIpCameraStreamBase
    {
        public SimpleIpCameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        }

        protected override bool OpenStream(CancellationToken b) // Connect
        {
            string serverPort = GetServerPort();
            // A null result covers any exception during fetching or parsing; an empty one means
            // the page that was read had no serverport line.
            if (string.IsNullOrEmpty(serverPort))
            {
                return false;
            }

            port = int.Parse(serverPort);
            return base.OpenStream(b);
        }

        private string GetServerPort()
        {
            try
            {

                // port holds the address port, with "80" as the fallback, only for these page
                // requests.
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

                if (primaryPageRead == false)
                {
                    settingsLines = CameraHttpClient3.GetLines(Credentials2, $"http://{host}:{port}{"/en_content/advc.asp"}");
                }

                // Stays empty if no line matches; the first match wins and ends the scan.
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

        /// <summary>
        /// Builds credentials, IP and port from the parameters into locals only; the port parse
        /// throws on a non-numeric address port.
        /// </summary>
        public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        {
            NetworkCredential netCred = new NetworkCredential(conParams.Login, conParams.Password);

            string ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
            int tcpPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        }
    }
}
