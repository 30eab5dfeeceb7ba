using System.Net;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils;
using Basic.Utils.Network;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public class HttpMpeg4SubStream : Mpeg4SubStreamBase
    {
        public HttpMpeg4SubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenConnection()
        {
            // Host falls back to the whole address and the port falls back to 80. int.Parse throws
            // on a non-numeric port. Host, Port and Path are set before ContentBase is composed
            // and before the base opens.
            Host = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            Port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            Path = "/ipcam/mpeg4.cgi";
            ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
            return base.OpenConnection();
        }

        /// <summary>
        /// Only Path and ContentBase are set. There is no access code or stream path.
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
