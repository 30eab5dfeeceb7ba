/*
 * Reports motion from a camera over a plain TCP connection. OpenStream connects and keeps the
 * network stream, then PlaybackLoop reads it in chunks and raises a motion event for each chunk
 * whose first byte is above 0x30. paramsIsOK holds whether motion is currently being reported, so
 * the no-motion event fires once per change rather than for every quiet chunk.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net.Sockets;
using Gardalor;
using System.Threading;
using System.IO;
using System.Windows;

namespace MideDor
{
    public class TcpMotionProvider : CameraStreamBase
    {
        TcpClient RtspConnection;
        Stream stream;

        bool paramsIsOK = false;

        /// <summary>
        /// This same single rectangle goes out with every motion event, so the events carry no
        /// region detail from the device.
        /// </summary>
        Rect[] maskRects = new Rect[1] { new Rect(0, 0, 1, 1) };

        public TcpMotionProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams) { }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            // FillPorts overwrites this parsed port, which defaults to 80, so only the IP part of
            // the address reaches Connect. Int32.Parse still throws if the port part is not a
            // number.
            port = Int32.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

            paramsIsOK = false;

            FillPorts();

            RtspConnection = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            RtspConnection.Connect(ipAddress, port);

            stream = RtspConnection.GetStream();

            return true;
        }

        protected override void ClearSources()
        {
            if (RtspConnection != null)
            {
                RtspConnection.SendTimeout = 1;
                RtspConnection.ReceiveTimeout = 1;
                RtspConnection.Close();
                RtspConnection = null;
            }
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            byte[] buffer = new byte[1024];
            int length = 1024;
            int recived = 0;

            // The first chunk is read and thrown away before the loop starts checking bytes.
            recived = stream.Read(buffer, 0, length);

            while (!cancellationToken.IsCancellationRequested)
            {
                recived = stream.Read(buffer, 0, length);
                // A zero return means the peer closed the connection, which ends the loop just as
                // cancellation does. Cancellation is checked only between reads.
                if (recived <= 0)
                    break;

                if (buffer[0] > 0x30)
                {
                    paramsIsOK = true;
                    OnMotionDetected(maskRects);
                }
                else
                {
                    if (paramsIsOK)
                    {
                        paramsIsOK = false;
                        OnNoMotionDetected();
                    }
                }
            }
        }

        void FillPorts()
        {
            port = 5656;
        }
    }
}
