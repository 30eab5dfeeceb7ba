/*
 * Watches a Trendnet camera's event feed and turns its text lines into motion and no-motion
 * notifications. The constructor sets host, port, Path2 and ContentBase straight away, because
 * TcpStreamBase.OpenStream connects to host and requests Path2. PlaybackLoop then reads frames
 * bounded by CR LF until cancellation. Each frame is checked for the on or off state of the first
 * motion flag.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Windows;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.PHY;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.CameraService;
using Basic.Utils.Extensions;
using Basic.Utils.Network;
using MideDor.DevCon.Trendnet.Basic.Parser;
using MideDor.DevCon.Trendnet.Basic.VideoStream;
using GardalorCommon = Gardalor.Common;

namespace MideDor.DevCon.Trendnet.Basic.PhysicalDevices
{
    public class MotionEventStream : TcpStreamBase
    {
        /// <summary>
        /// This is one rectangle with origin (0,0) and a width and height of 1. The same array is
        /// reported on every motion event.
        /// </summary>
        private Rect[] motionRegions = new Rect[] { new Rect(0, 0, 1, 1) };

        public MotionEventStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            base.host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            base.port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
                                                                                             AddressPart.Port, "80"));
            base.Path2 = "/cgi/web_event.cgi";
            base.ContentBase = String.Format("http://{0}:{1}{2}", base.host, base.port,
                Path2);
        }

        protected override void PlaybackLoop(System.Threading.CancellationToken token)
        {
            // Both the start border and the end border are CR LF (13, 10), so each frame read is
            // one line of the event feed.
            BorderedFrameReader reader = new BorderedFrameReader(CameraStream, new byte[] { 13, 10 }, new byte[] { 13, 10 },
                    IncomingBorder.NoBorders);

            String text = String.Empty;
            while (!token.IsCancellationRequested)
            {
                byte[] packet = reader.ReadFrame();
                // A null read ends the loop by throwing SubStreamException instead of returning
                // quietly.
                if (packet == null)
                {
                    throw new SubStreamException("Парсер возвратил пустой массив.");
                }

                text = Encoding.ASCII.GetString(packet);
                // The "on" check comes first, so a line containing both values reports motion.
                // Lines containing neither value are ignored.
                if (text.Contains("motion_detected_1=on"))
                {
                    OnMotionDetected(motionRegions);
                }
                else if (text.Contains("motion_detected_1=off"))
                {
                    OnNoMotionDetected();
                }
            }
        }

        protected String GetPrimaryPath()
        {
            return null;
        }

        protected String GetSecondaryPath()
        {
            return null;
        }
    }
}
