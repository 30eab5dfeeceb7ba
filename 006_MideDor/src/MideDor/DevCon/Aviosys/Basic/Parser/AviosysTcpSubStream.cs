using System.Net;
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

        protected override bool OpenConnection()
        {
            // Host falls back to the whole address and the port falls back to 80. int.Parse throws
            // on a non-numeric port. Both must be set before base.OpenConnection connects.
            Host = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            Port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            return base.OpenConnection();
        }

        /// <summary>
        /// The TCP request in the base class is built from credentials only, so no access code or
        /// path is supplied.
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
