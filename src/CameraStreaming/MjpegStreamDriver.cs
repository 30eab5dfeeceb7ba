/*
 * Opens a camera's MJPEG stream over HTTP and turns it into frames. OpenStream asks the camera's
 * param.cgi for its MJPEG port, builds the stream URL from host and port, and hands over to the
 * base class. PlaybackLoop then reads JPEG images with MjpegFrameParser. It passes on, as
 * RawMJPEGFrame objects, those images that begin with the JPEG start-of-image marker 0xFF 0xD8.
 */
using System;
using System.Net;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;

using Basic;
using Basic.Utils.Threading;
using Basic.Utils.Text;
using Basic.Utils.Network;
using Basic.Device.CameraService;
using Basic.Device.Ptz.Enums;

using MacroscopSdk.Cameras;
using MacroscopSdk.Media;
using MacroscopSdk.Cameras.Jobs;

namespace CameraStreaming
{
    /// <summary>
    /// The Mjpeg stream of a camera.
    /// </summary>
    public class MjpegStreamDriver : StreamDriverBase
    {
        public MjpegStreamDriver(ConnectionParameters connectionParam, SubStreamParameters subStreamParam)
            : base(connectionParam, subStreamParam)
        {
        }

        #region Public functions

        /// <summary>
        /// Connects to camera.
        /// </summary>
        /// <param name="cancel">Provides the ability to immediately exit the method</param>
        /// <returns>
        /// Value equals true - connection with camera was successful;
        /// Value equals false - connection with camera is not successful.
        /// </returns>
        protected override bool OpenStream(CancellationToken cancel)
        {
            m_SourceAddress = StreamHelpers.NetworkAddressHelper.getAddressPart(DeviceSettings.Address, AddressPart.Host, DeviceSettings.Address);
            UrlSuffix = "";

            // Both stream types end in the same param.cgi query, since QueryPrimaryPort and
            // QuerySecondaryPort both call GetResult. int.TryParse sets HttpPort to 0 when the
            // answer is not a number, and any other stream type keeps whatever value HttpPort
            // already held.
            if (_cameraInfo.StreamType == Gardalor.StreamTypes.MJPEG)
            {
                int.TryParse(QueryPrimaryPort(), out HttpPort);
            }
            else if (_cameraInfo.StreamType == Gardalor.StreamTypes.H264)
            {
                int.TryParse(QuerySecondaryPort(), out HttpPort);
            }

            // Port 0 means no usable port was found, so the connection is reported as failed
            // without contacting the stream URL.
            if (HttpPort == 0)
            {
                return false;
            }

            StreamUrl = string.Format("http://{0}:{1}{2}", m_SourceAddress, HttpPort, UrlSuffix);
            return base.OpenStream(cancel);
        }

        protected override string QueryPrimaryPort()
        {
            var result = GetResult();
            return result;
        }
        protected override string QuerySecondaryPort()
        {
            var result = GetResult();
            return result;
        }

        /// <summary>
        /// Queries DeviceSettings.Address as given rather than the extracted host, logs the request
        /// together with the raw answer, and returns the value taken from the text following
        /// "MjpegPort" and '='.
        /// </summary>
        private string GetResult()
        {
            string buffer = StreamHelpers.HttpHelper2.RequestGetResult(m_credentials, string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort", DeviceSettings.Address));
            StreamHelpers.Logger.WriteEx("Definition of parameters." + Environment.NewLine +
                        "Request: " + string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort", DeviceSettings.Address) + Environment.NewLine +
                        "Answer: " + buffer);
            return TextParser.ExtractBetweenChars(buffer, "MjpegPort", new[] { '=' }, new char[0]);
        }

        /// <summary>
        /// Cancellation is checked only between frames; a null or empty read throws
        /// SubStreamException, which ends the loop.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken cancel)
        {
            MjpegFrameParser parser = new MjpegFrameParser(_stream);
            while (!cancel.IsCancellationRequested)
            {
                var buff = parser.Read();

                if (buff == null || (buff != null && buff.Length == 0))
                    throw new SubStreamException("Novus_2dn_mjpeg_video.Parser returned an empty array.");

                _BuildFrame(buff);
            }
        }
        /// <summary>
        /// Images that do not start with 0xFF 0xD8 are dropped without notice.
        /// </summary>
        private void _BuildFrame(byte[] frame)
        {
            if (frame == null || (frame != null && frame.Length == 0))
                return;

            if (frame[0] == 0xff && frame[1] == 0xd8)
            {
                RawMJPEGFrame setupFrame = new RawMJPEGFrame();
                StreamHelpers.FrameDispatcher.SetupRawFrame(setupFrame);
                setupFrame.UndecodedRefData = BufferConverter.ToFragment(frame);
                BuildNewFrameEvent(setupFrame);
            }
        }

        /// <summary>
        /// Returns nothing and keeps none of its results, so it can reject parameters only by
        /// throwing, for example FormatException from int.Parse when the port text is not a number.
        /// </summary>
        public static void ValidateParameters(ConnectionParameters connectionParam, SubStreamParameters subStreamParam)
        {
            NetworkCredential credentials = new NetworkCredential(connectionParam.Login, connectionParam.Password);

            var videoAddress = StreamHelpers.NetworkAddressHelper.getAddressPart(connectionParam.Address, AddressPart.Host, connectionParam.Address);
            var videoPort = int.Parse(StreamHelpers.NetworkAddressHelper.getAddressPart(connectionParam.Address, AddressPart.Port, "80"));
        }

        #endregion
    }
}
