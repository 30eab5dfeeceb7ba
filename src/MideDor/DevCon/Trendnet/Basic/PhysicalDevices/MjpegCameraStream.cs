/*
 * Streams MJPEG video from a Trendnet camera and pushes resolution and frame-rate choices to it.
 * OpenStream takes the host and port from the configured address and chooses the mjpg.cgi path for
 * profile 1 (Main) or profile 2 (Extra). It passes the full URL in ContentBase on to
 * MjpegStreamBase4. SetCameraSettings is static and sends up to two authenticated requests with
 * form data to the camera's audio/video admin page, one for each setting the substream does not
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

using GardalorCommon = Gardalor.Common;

namespace MideDor.DevCon.Trendnet.Basic.PhysicalDevices
{
    public class MjpegCameraStream : MjpegStreamBase4
    {
        public MjpegCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override Boolean OpenStream(System.Threading.CancellationToken token)
        {
            // When the address has no host or port part, the whole address and "80" are the values
            // used. A port that is not an integer makes Int32.Parse throw out of OpenStream.
            host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port,
                "80"));

            // Any stream type besides Main and Extra keeps the earlier Path2.
            if (subParams.StreamType == Gardalor.StreamTypes.Main)
            {
                Path2 = GetPrimaryPath();
            }
            else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
            {
                Path2 = GetSecondaryPath();
            }

            // ContentBase must be ready before base.OpenStream takes over the connection.
            ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
            return base.OpenStream(token);
        }

        protected String GetPrimaryPath()
        {
            return "/video/mjpg.cgi?profileid=1";
        }

        protected String GetSecondaryPath()
        {
            return "/video/mjpg.cgi?profileid=2";
        }

        /// <summary>
        /// The request URLs take conParams.Address as given, including any port in it. The
        /// resolution and frame-rate requests are independent, and either one, both or neither may
        /// be sent.
        /// </summary>
        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
            String host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            Int32 port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
                AddressPart.Port, "80"));

            String url = null;
            String postData = null;
            String suffix = null;
            // The suffix picks which numbered parameters are written: 1 for Main and 2 for any
            // other type, including types that OpenStream does not handle.
            if (subParams.StreamType == Gardalor.StreamTypes.Main)
            {
                suffix = "1";
            }
            else
            {
                suffix = "2";
            }

            // Set resolution.
            if (!subParams.IsUsingCamResolutionSetting)
            {
                Int32 index = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).IndexOf("x");
                // The width is read from the fourth character up to the first "x" of the
                // resolution code. For example, an "x" at index 7 gives the four characters from
                // index 3.
                Int32 width = Int32.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3, index - 3));

                url = String.Format("http://{0}{1}", conParams.Address, "/eng/admin/adv_audiovideo.cgi");
                // The scale code falls as the width rises: 2 for 160–319, 1 for 320–639 and 0 for
                // 640 or wider. For example, width 704 on the extra stream posts "scale2=0".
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
                // The camera's reply is written to the log next to the URL and is not inspected.
                String str = CameraHttpClient3.SendRequest(networkCredential, url, postData, System.Text.Encoding.ASCII);
                Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + Environment.NewLine +
                    str);
            }

            // Set FPS.
            if (!subParams.IsUsingCamFrameRateSetting)
            {
                url = String.Format("http://{0}{1}", conParams.Address, "/eng/admin/adv_audiovideo.cgi");
                // LiveFrameRate is sent as text; for example, 25 on the main stream gives
                // "fps1=25".
                postData = String.Format("fps{0}={1}", suffix, subParams.LiveFrameRate);
                String str = CameraHttpClient3.SendRequest(networkCredential, url, postData, System.Text.Encoding.ASCII);
                Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " +
                    Environment.NewLine + str);
            }
        }
    }
}
