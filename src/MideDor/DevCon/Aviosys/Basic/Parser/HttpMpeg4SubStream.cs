/*
 * Opens the MPEG-4 stream over HTTP. OpenStream resolves host and port from the connection
 * address, fixes the CGI path, and composes ContentBase from the three. Mpeg4SubStreamBase then
 * reads and splits the body.
 */
using System.Net;
using System.Threading;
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

        protected override bool OpenStream(CancellationToken token)
        {
            // The host falls back to the whole address, and the port falls back to 80. int.Parse
            // throws when the port part is not numeric.
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
            port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
            Path = "/ipcam/mpeg4.cgi";
            // ContentBase reads ipAddress, port and Path, so those three assignments must come
            // first. The port appears in the URL even when it is the default 80.
            ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, port, Path);
            return base.OpenStream(token);
        }

        /// <summary>
        /// Both hooks return null. The stream is addressed through Path and ContentBase, which
        /// OpenStream sets.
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
