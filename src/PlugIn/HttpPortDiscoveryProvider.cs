/*
 * Finds a camera's data port and then opens its MPEG-4 stream on that port through the base
 * provider. OpenStream takes the host from the configured address, asks DiscoverDataPort for the
 * port, and gives up when none is found. Discovery fetches the camera's root page over HTTP, logs
 * the request and reply, and reads the port from the first line containing "nPort =". GetStreamUrl
 * and GetAudioUrl both return null.
 */
namespace PlugIn {
    using System;
    using System.Security.Cryptography;
    using Gardalor.Drawing;
    using Gardalor.Globalization;
    using Gardalor.Log;
    using Gardalor.Previewing;
    using Gardalor.RealTimeFrameProviding;
    using Gardalor.Video;
    using Basic.Utils.Network;
    using System.Threading;
    using System.Net.Sockets;
    using Gardalor;
    using Gardalor.Configuration;
    using Gardalor.Defaults;
    using Gardalor.Frames.Picture;
    using Gardalor.Frames.Sound;

    public class HttpPortDiscoveryProvider :Mpeg4StreamProviderBase{
        public HttpPortDiscoveryProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams){}

        protected override bool  OpenStream(CancellationToken b) {

            ipAddress =  NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            port =  Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            // The discovered port replaces the one parsed from the address. DiscoverDataPort
            // returns 0 when the request fails or no port line is present.
            port = DiscoverDataPort();
            
            // A value below 1 covers 0 from a failed or empty discovery as well as any negative
            // parsed value, so the base stream is opened only with a positive port.
            if (port < 1) {
                return false;
            }

            return base.OpenStream(b);
        }


        private int DiscoverDataPort() {
            try
            {
                String[] response = CameraHttpClient3.GetLines(credentials, String.Format("http://{0}/{1}", conParams.Address, ""));
                Logger.Log("Определеление порта данных: " + Environment.NewLine + "Запрос: " + String.Format("http://{0}/{1}", conParams.Address, "") + Environment.NewLine + "Ответ: " + String.Join(" ", response));

                int port = 0;
                foreach (String line in response)
                {
                    const String replacedPattern = "nPort =";
                    if (line.Contains(replacedPattern))
                    {
                        String portCandidate = TextParser.GetFieldValue(line, "=", new char[] { ' ' }, new char[] { ';' });
                        // TryParse leaves port at 0 when the text is not a number. Only the first
                        // matching line is used, and later matches are ignored.
                        Int32.TryParse(portCandidate, out port);
                        return port;
                    }
                }
                // Reached only when no line contains the pattern, so port is still 0.
                return port;
            }
            catch (Exception)
            {
                // Any exception, whether from the network, authentication or parsing, becomes 0,
                // so OpenStream returns false instead of throwing.
                return 0;
            }
        }

        protected override String GetStreamUrl() {
            return null;
        }

        protected String GetAudioUrl() {
            return null;
        }

        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {
            var networkCredential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
            var host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            var port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        }
    }
}
