/*
 * Connects to a camera whose media paths are fixed and whose RTSP port comes from the HTTP network
 * service setup. OpenStream splits the address into host and HTTP port and keeps a copy of that
 * port in zUrGvzKYJGG. It then calls GetMainStreamPath, which sets the main media path and returns
 * the rtspport text. That text replaces the port before the base OpenStream runs.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using System.Net;
using System.Threading;

namespace CameraStreaming
{
    public class StreamPathConnector : StreamConnectorBase
    {
        public StreamPathConnector(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            HotlSclHHs3 = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.IP, DeviceSettings.Address);
            oNMlSrSnejO = int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.Port, "80"));
            // Copies the HTTP port before it is overwritten with the RTSP port.
            zUrGvzKYJGG = oNMlSrSnejO;
            // QueryRtspPort builds its URL from oNMlSrSnejO, so it must run while that field still
            // holds the HTTP port.
            var text = GetMainStreamPath();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // A non-numeric rtspport makes int.Parse throw instead of returning false.
            oNMlSrSnejO = int.Parse(text);
            return base.OpenStream(cancellationToken);
        }

        protected override string GetMainStreamPath()
        {
            // Each path getter sets the shared path field before querying, so whichever getter ran
            // last decides the path.
            aLTlSb6VVgv = "/gnz_media/main";
            return QueryRtspPort();
        }

        protected override string GetSecondStreamPath()
        {
            aLTlSb6VVgv = "/gnz_media/second";
            return QueryRtspPort();
        }

        /// <summary>
        /// Returns the rtspport value as text, or null when the key is absent; request errors are
        /// not caught here and reach the caller.
        /// </summary>
        private string QueryRtspPort()
        {
            var textLinesToDictionary = StreamHelpers.HttpHelper2.sxZlb8V69xk(V5glS1bbuGO, string.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service"));
            StreamHelpers.Logger.dAelgGgQurS("Defining the data port." + System.Environment.NewLine + "Request: " + string.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service") + System.Environment.NewLine + "Answer: " + textLinesToDictionary.Count.ToString());
            if (textLinesToDictionary.ContainsKey("rtspport"))
            {
                return textLinesToDictionary["rtspport"];
            }

            return null;
        }

        /// <summary>
        /// Checks only that the address parts parse, throwing on a non-numeric port; no request is
        /// sent.
        /// </summary>
        public static new void ValidateParameters(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
        {
            var networkCredential = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
            StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.IP, connectionParameters.Address);
            int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.Port, "80"));
        }
    }
}
