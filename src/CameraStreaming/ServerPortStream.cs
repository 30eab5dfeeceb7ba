/*
 * Streams audio and video over a port the device reports on its web configuration page, reusing
 * the reader logic of AudioVideoStreamBase. OpenStream looks up that port over HTTP and connects
 * only when a value was found; the base class then opens the reader on Host and that port. Both
 * stream path overrides return null.
 */
using System;
using System.Net;
using System.Threading;
using MideDor.DevCon.SimpleIP.Models.Simpleip.Video;
using Basic.Utils.Network;

namespace CameraStreaming
{
    public class ServerPortStream : AudioVideoStreamBase
    {
        public ServerPortStream(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
            // Host is set once here because the page lookup in OpenStream needs it.
            Host = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.Host, connectionParameters.Address);
        }

        protected override bool OpenStream(CancellationToken token)
        {
            string serverPort = GetServerPort();
            // Null means the lookup threw, and an empty string means no serverport line was found;
            // both stop before any connection is made.
            if (string.IsNullOrEmpty(serverPort))
            {
                return false;
            }

            // int.Parse throws here if the extracted text is not a number.
            Port = int.Parse(serverPort);
            return base.OpenStream(token);
        }

        private string GetServerPort()
        {
            try
            {
                // Port holds the HTTP port while the page is fetched; OpenStream replaces it with
                // the server port.
                Port = int.Parse(
                    StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.Port, "80"));
                string[] lines = null;
                bool loaded = false;

                try
                {
                    lines = StreamHelpers.HttpHelper2.GetPageLines(Credentials,
                        string.Format("http://{0}:{1}{2}", Host, Port, "/content/advc.asp"));
                    loaded = true;
                }
                catch (System.Exception)
                {
                }

                // Tried only when the first page threw; a failure here falls to the outer catch
                // and yields null.
                if (!loaded)
                {
                    lines = StreamHelpers.HttpHelper2.GetPageLines(Credentials,
                        string.Format("http://{0}:{1}{2}", Host, Port, "/en_content/advc.asp"));
                }

                string portText = "";
                for (int index = 0; index < lines.Length; index++)
                {
                    // Only the first line containing serverport is read, and unlike the RTSP
                    // lookup its spaces are not stripped; the extraction uses "=" as the marker
                    // with ' ' and ';' as bounds.
                    if (lines[index].Contains("serverport"))
                    {
                        portText = TextParser.ExtractBetweenChars(lines[index], "=", new char[] { ' ' }, new char[] { ';' });
                        break;
                    }
                }

                return portText;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        protected override string GetMainStreamPath()
        {
            return null;
        }

        protected override string GetSubStreamPath()
        {
            return null;
        }

        public static void ValidateCredentials(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters,
            Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters)
        {
            // Only the int.Parse call has an effect: it throws when the port part of the address
            // is not a valid int, and nothing is stored or returned.
            NetworkCredential credential = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
            string host = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.Host, connectionParameters.Address);
            int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.Port, "80"));
        }
    }
}
