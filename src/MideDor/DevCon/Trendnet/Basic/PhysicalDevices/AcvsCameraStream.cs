/*
 * Streams MPEG-4 video from a Trendnet camera's ACVS endpoint and pushes resolution and frame-rate
 * choices to the camera. OpenStream takes the host and port from the configured address and picks
 * profile 1 for the main stream or profile 2 for the extra stream. It stores the full URL in
 * ContentBase and then hands over to Mpeg4StreamBase, which does the reading and parsing.
 * SetCameraSettings is static and does not need an open stream. It sends up to two authenticated
 * requests with form data to the same admin page, one for each setting the substream does not
 * leave to the camera.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;

using Basic.Device.CameraService;
using Basic.Utils.Network;
using Basic.Utils.Extensions;

namespace MideDor.DevCon.Trendnet.Basic.PhysicalDevices
{
    public class AcvsCameraStream : Mpeg4StreamBase
    {
        public AcvsCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Boolean OpenStream(System.Threading.CancellationToken token)
        {
            // The last argument is the value used when the part is absent: the whole address for
            // the host and "80" for the port. A port that is not a decimal integer makes
            // Int32.Parse throw out of OpenStream instead of returning false.
            host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port,
                "80"));

            // A stream type other than Main or Extra leaves Path2 as it was, so ContentBase is
            // then built from the earlier path.
            if (subParams.StreamType == Gardalor.StreamTypes.Main)
            {
                Path2 = GetPrimaryPath();
            }
            else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
            {
                Path2 = GetSecondaryPath();
            }

            // Path2 and ContentBase must be set before base.OpenStream, which resets the MPEG-4
            // parser and then passes on to the HTTP provider.
            ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
            return base.OpenStream(token);
        }

        protected String GetPrimaryPath()
        {
            return "/video/ACVS.cgi?profileid=1";
        }

        protected String GetSecondaryPath()
        {
            return "/video/ACVS.cgi?profileid=2";
        }

        /// <summary>
        /// The suffix is 1 for Main and 2 for every other stream type, so any non-Main stream
        /// writes the parameters ending in 2. Each setting is sent in its own request, and only
        /// when the substream does not leave that setting to the camera.
        /// </summary>
        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
            String host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            Int32 port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port,
                "80"));

            String url = null;
            String postData = null;
            String suffix = null;
            if (subParams.StreamType == Gardalor.StreamTypes.Main)
            {
                suffix = "1";
            }
            else
            {
                suffix = "2";
            }

            if (!subParams.IsUsingCamResolutionSetting)
            {
                Int32 index = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).IndexOf("x");
                // The width is the text from the fourth character up to the first "x" of the
                // resolution code. For example, with the "x" at index 6, the width is the three
                // characters at indices 3 to 5.
                Int32 width = Int32.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3, index - 3));

                url = String.Format("http://{0}{1}", conParams.Address, "/eng/admin/adv_audiovideo.cgi");
                // Wider images get a smaller scale value: 160–319 sends 2, 320–639 sends 1, and
                // 640 or more sends 0. For example, width 352 on the main stream posts "scale1=1".
                if (width >= 160 && width < 320)
                {
                    postData = String.Format("scale{0}={1}", suffix, 2);
                }
                else if (width >= 320 && width < 640)
                {
                    postData = String.Format("scale{0}={1}", suffix, 1);
                }
                else if (width >= 640)
                {
                    postData = String.Format("scale{0}={1}", suffix, 0);
                }

                // The URL uses conParams.Address as given, including any port in it. The camera's
                // reply is only logged together with the URL and is not checked.
                String str = CameraHttpClient3.SendRequest(networkCredential, url, postData, System.Text.Encoding.ASCII);
                Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine +
                    str);
            }

            if (!subParams.IsUsingCamFrameRateSetting)
            {
                url = String.Format("http://{0}{1}", conParams.Address, "/eng/admin/adv_audiovideo.cgi");
                // The frame rate is sent in its plain text form. For example, LiveFrameRate 15 on
                // the extra stream posts "fps2=15".
                postData = String.Format("fps{0}={1}", suffix, subParams.LiveFrameRate);

                String str = CameraHttpClient3.SendRequest(networkCredential, url, postData, System.Text.Encoding.ASCII);
                Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " +
                    Environment.NewLine + str);
            }
        }
    }
}
