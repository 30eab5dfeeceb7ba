using System.Net;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;
using Basic.Utils.Network;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public class HttpMjpegSubStream : MjpegSubStreamBase
    {
        public HttpMjpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            // Host falls back to the whole address and the port falls back to 80. ContentBase is
            // built from Host, Port and Path, so all three are set before it and before
            // base.OpenStream. The port is always written, even when it is 80.
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            Path = "/ipcam/mjpeg.cgi";
            ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, port, Path);
            return base.OpenStream(token);
        }

        /// <summary>
        /// No access code or stream path is given. Only Path and ContentBase are set.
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
