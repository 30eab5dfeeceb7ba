/*
 * Connects to a camera that exposes its settings through param.fcgi list and update requests.
 * OpenStream reads the RTSP port and picks the first of two streams whose codec reply contains
 * mpeg4. It reads that stream's RTSP URL to derive the media path, then calls the base OpenStream.
 * The chosen stream index is kept in static state, per address and as a last-used value, so the
 * static ApplyCameraSettings can later send resolution and frame rate updates to that stream. An
 * empty port or URL reply, or no mpeg4 stream, makes the open return false.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Basic.Utils.Network;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;

namespace CameraStreaming
{
    public class ParamQueryConnector : ParamConnectorBase
    {
        /// <summary>
        /// Stream index chosen by the most recent connection; ApplyCameraSettings uses it when no
        /// index is recorded for the address.
        /// </summary>
        private static string streamIndex = "0";

        /// <summary>
        /// Keyed by the address as given, with null mapped to an empty string. It is shared by
        /// every instance, and as a ConcurrentDictionary it lets parallel connects write without a
        /// lock.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> streamIndexByAddress = new ConcurrentDictionary<string, string>();

        public ParamQueryConnector(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
        }

        /// <summary>
        /// Stream paths come from OpenStream's own queries, not from these overrides.
        /// </summary>
        protected override string GetMainStreamPath()
        {
            return null;
        }

        protected override string GetSecondStreamPath()
        {
            return null;
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            HotlSclHHs3 = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(DeviceSettings.Address, AddressPart.IP, DeviceSettings.Address);
            // The requests put the raw DeviceSettings.Address in the URL, including any port it
            // contains, rather than the split-out host.
            var text = StreamHelpers.HttpHelper2.mEUlyorJigT(V5glS1bbuGO, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=Network.real.rtspport", DeviceSettings.Address));
            StreamHelpers.Logger.dAelgGgQurS("Definition Port." + Environment.NewLine + "Request: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=Network.real.rtspport", DeviceSettings.Address) + Environment.NewLine + "Answer: " + text);
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // The value is extracted from the text after the rtspport key, with '=' as the opening
            // delimiter and no closing delimiter. Non-numeric text makes int.Parse throw rather
            // than return false.
            oNMlSrSnejO = int.Parse(TextParser.ExtractBetweenChars(text, "rtspport", new char[] { '=' }, new char[0]));
            var textByUrl = StreamHelpers.HttpHelper2.mEUlyorJigT(V5glS1bbuGO, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St0.standard", DeviceSettings.Address));
            var textByUrl2 = StreamHelpers.HttpHelper2.mEUlyorJigT(V5glS1bbuGO, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St1.standard", DeviceSettings.Address));
            StreamHelpers.Logger.dAelgGgQurS("Definition Codec type." + Environment.NewLine + "Request: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St0.standard", DeviceSettings.Address) + Environment.NewLine + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=VideoCodec.Ch0.St1.standard", DeviceSettings.Address) + Environment.NewLine + "Answer: " + textByUrl + Environment.NewLine + textByUrl2);
            string index;
            // This is a substring test on the raw reply text, and stream 0 wins when both mention
            // mpeg4. For example, St0 h264 with St1 mpeg4 gives index 1.
            if (textByUrl.Contains("mpeg4"))
            {
                index = "0";
            }
            else if (textByUrl2.Contains("mpeg4"))
            {
                index = "1";
            }
            else
            {
                return false;
            }

            // Both records are written before the URL lookup, so an index is stored even if that
            // lookup fails.
            streamIndex = index;
            streamIndexByAddress[DeviceSettings.Address ?? string.Empty] = index;
            // The index selects the RTP entry; index 1 queries Server.RTSP.S0.Unicast.RTP1.url.
            var textByUrl3 = StreamHelpers.HttpHelper2.mEUlyorJigT(V5glS1bbuGO, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=Server.RTSP.S0.Unicast.RTP{1}.url", DeviceSettings.Address, index));
            StreamHelpers.Logger.dAelgGgQurS("Definition Mediaputi." + Environment.NewLine + "Request: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=list&group=Server.RTSP.S0.Unicast.RTP{1}.url", DeviceSettings.Address, index) + Environment.NewLine + "Answer: " + textByUrl3);
            if (string.IsNullOrEmpty(textByUrl3))
            {
                return false;
            }

            // The path is taken from the URL reply after the port number, with '/' as the opening
            // delimiter, then prefixed with '/'. This depends on oNMlSrSnejO already holding the
            // port from the first query.
            aLTlSb6VVgv = "/" + TextParser.ExtractBetweenChars(textByUrl3, oNMlSrSnejO.ToString(), new char[] { '/' }, new char[0]);
            return base.OpenStream(cancellationToken);
        }

        /// <summary>
        /// Sends resolution and frame rate updates to the mpeg4 settings of the stream picked by
        /// the last connect to that address.
        /// </summary>
        public static new void ApplyCameraSettings(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
        {
            var networkCredential = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
            string index;
            // An address with no entry falls back to the last index chosen by any connection,
            // which is "0" before any connect.
            if (!streamIndexByAddress.TryGetValue(connectionParameters.Address ?? string.Empty, out index))
            {
                index = streamIndex;
            }
            // Parses the port as a check: a non-numeric port throws before any update request is
            // sent.
            StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.IP, connectionParameters.Address);
            int.Parse(StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address, AddressPart.Port, "80"));
            if (!subStreamParameters.IsUsingCamResolutionSetting)
            {
                string width = StreamHelpers.CameraFormatConverter.ToCameraResolution(subStreamParameters.VideoResolution);
                // Keeps the width before the 'x'; for example, "704x480" gives "704", which maps
                // to 4cif. Text without 'x' makes IndexOf return -1 and Substring throw.
                width = width.Substring(0, width.IndexOf("x"));
                string value;
                if (int.Parse(width) == 176)
                {
                    value = "qcif";
                }
                else if (int.Parse(width) == 352)
                {
                    value = "cif";
                }
                else if (int.Parse(width) == 704)
                {
                    value = "4cif";
                }
                else if (int.Parse(width) == 320)
                {
                    value = "qvga";
                }
                else if (int.Parse(width) == 640)
                {
                    value = "vga";
                }
                else if (int.Parse(width) == 720)
                {
                    value = "d1";
                }
                else
                {
                    // Widths not in the table, such as 1280, fall back to vga.
                    value = "vga";
                }

                // Updates go to the mpeg4 group of the stored stream index and use the caller's
                // credentials, not a connector's.
                var textByUrl = StreamHelpers.HttpHelper2.mEUlyorJigT(networkCredential, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&resolution={2}", connectionParameters.Address, index, value));
                StreamHelpers.Logger.dAelgGgQurS("Change permission." + Environment.NewLine + "Request: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&resolution={2}", connectionParameters.Address, index, value) + Environment.NewLine + "Answer: " + textByUrl);
            }

            // LiveFrameRate is sent as maxfps unchanged, with no mapping or range check.
            if (!subStreamParameters.IsUsingCamFrameRateSetting)
            {
                var textByUrl2 = StreamHelpers.HttpHelper2.mEUlyorJigT(networkCredential, string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&maxfps={2}", connectionParameters.Address, index, subStreamParameters.LiveFrameRate));
                StreamHelpers.Logger.dAelgGgQurS("Shift FPS." + Environment.NewLine + "Request: " + string.Format("http://{0}/nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St{1}.mpeg4&maxfps={2}", connectionParameters.Address, index, subStreamParameters.LiveFrameRate) + Environment.NewLine + "Answer: " + textByUrl2);
            }
        }
    }
}
