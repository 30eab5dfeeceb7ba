/*
 * Opens an RTSP stream only for a camera whose first codec is reported as mjpeg. OpenStream splits
 * the configured address into host and HTTP port. GetMainStreamPath then sends two HTTP setup
 * queries, codec first and then network service. The second query replaces the shared port field
 * with the RTSP port, and the base OpenStream then runs with the fixed path /gnz_media/second. A
 * codec other than mjpeg, a missing rtspport key or any exception makes the open fail.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using System;
using System.Net;
using System.Threading;

namespace CameraStreaming
{
    public class CodecCheckConnector : CodecConnectorBase
    {
        public CodecCheckConnector(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            HotlSclHHs3 = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.IP, DeviceSettings.Address);
            // The Port part is parsed with "80" passed as the third argument; non-numeric text
            // makes int.Parse throw here rather than return false.
            oNMlSrSnejO = int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.Port, "80"));
            // Keeps a copy of the HTTP port, because GetMainStreamPath overwrites oNMlSrSnejO with
            // the RTSP port.
            HGpGqOlWfny = oNMlSrSnejO;
            var text = GetMainStreamPath();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // The media path is stored only after a successful lookup, so the base OpenStream sees
            // both the path and the RTSP port.
            aLTlSb6VVgv = text;
            return base.OpenStream(cancellationToken);
        }

        protected override string GetMainStreamPath()
        {
            try
            {
                var textLinesToDictionary = StreamHelpers.HttpHelper2.sxZlb8V69xk(V5glS1bbuGO, string.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/cgi-bin/action.fcgi?gnz_api=get_setup.video.codec"));
                StreamHelpers.Logger.dAelgGgQurS("Definition Codec type." + Environment.NewLine + "Request: " + string.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/cgi-bin/action.fcgi?gnz_api=get_setup.video.codec") + Environment.NewLine + "Answer: " + textLinesToDictionary.Count.ToString());
                // A reply without codec1 skips the check and the connector carries on; only an
                // explicit non-mjpeg value stops it.
                if (textLinesToDictionary.ContainsKey("codec1"))
                {
                    if (textLinesToDictionary["codec1"] != "mjpeg")
                    {
                        return null;
                    }
                }

                var textLinesToDictionary2 = StreamHelpers.HttpHelper2.sxZlb8V69xk(V5glS1bbuGO, string.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service"));
                StreamHelpers.Logger.dAelgGgQurS("Defining the data port." + Environment.NewLine + "Request: " + string.Format("http://{0}:{1}{2}", HotlSclHHs3, oNMlSrSnejO, "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service") + Environment.NewLine + "Answer: " + textLinesToDictionary2.Count.ToString());
                if (textLinesToDictionary2.ContainsKey("rtspport"))
                {
                    // From here on oNMlSrSnejO holds the RTSP port. The codec query must come
                    // first because it still needs the HTTP port.
                    oNMlSrSnejO = int.Parse(textLinesToDictionary2["rtspport"]);
                }
                else
                {
                    return null;
                }

                // The path is fixed and does not depend on either reply.
                return "/gnz_media/second";
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.nm7lgTbBnOJ(ex, "");
                return null;
            }
        }

        protected override string GetSecondStreamPath()
        {
            return null;
        }

        /// <summary>
        /// Parses the address the same way OpenStream does, so a non-numeric port throws here; no
        /// request is sent to the camera.
        /// </summary>
        public static new void ValidateParameters(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
        {
            var networkCredential = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
            StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.IP, connectionParameters.Address);
            int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.Port, "80"));
        }
    }
}
