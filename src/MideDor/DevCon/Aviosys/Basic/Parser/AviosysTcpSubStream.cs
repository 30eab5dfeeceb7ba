/*
 * Supplies the connection target for the raw TCP MJPEG stream. OpenStream takes host and port from
 * the connection address and then hands over to TcpMjpegSubStream.OpenStream, which connects,
 * sends the request and leaves the reply to the marker-based playback loop. The access-code and
 * stream-path hooks supply nothing.
 */
using System.Net;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;
using Basic.Utils.Network;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public class AviosysTcpSubStream : TcpMjpegSubStream
    {
        public AviosysTcpSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            // Host falls back to the whole address and the port falls back to 80. int.Parse throws
            // on a non-numeric port. Both must be set before base.OpenStream connects.
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            return base.OpenStream(token);
        }

        /// <summary>
        /// Both hooks return null. The request that TcpMjpegSubStream.OpenStream writes is built
        /// from the credentials alone and does not consult either hook.
        /// </summary>
        protected override string GetAccessCode()
        {
            return null;
        }

        protected override string GetStreamPath()
        {
            return null;
        }

        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);


            string text = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            int num = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        }
    }
}
