/*
 * RTSP stream for these devices that builds its request path from the credentials, channel and
 * stream index, and uses port 554 by default. Connect attempts are taken under a lock keyed by
 * host and stored port. The network stream type is fixed to TCP, while the frame source follows
 * whichever connection type is in use.
 */
using System.Collections.Generic;
using System.Threading;
using Basic;
using Basic.Device.CameraService;
using Basic.Net.Web;
using Basic.Protocols.Http;
using Basic.Protocols.Http.Headers;
using Basic.Protocols.Rtsp;
using Basic.Protocols.SDP;
using Basic.Protocols.TransportLayer;
using Basic.Server.DeviceDescriptors;
using Basic.Strings;
using Basic.Type;
using Basic.Utils.Common;
using Basic.Utils.Common.Logging;
using Basic.Utils.Threading;
using Gardalor;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.SDP;

namespace MideDor.DevCon.Protect
{
    public class ProtectRtspStream : RtspStreamBase2
    {
        public ProtectRtspStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
    {
      // Both transports are allowed, and CreateFrameSource resolves its source from the one in
      // use.
      ConnectionTypes = new List<ConnectionType> { ConnectionType.Tcp, ConnectionType.Udp };
    }

        protected override string GetRequestPath()
        {
            // The stream index is 1 for HdStream and 0 otherwise. The channel is 1 unless the
            // server is multi-channel.
            int judgetype = 0;
            if (subParams.StreamType == StreamTypes.HdStream)
                judgetype = 1;
            int channelId = 1;
            if (ConParams.IsMultiChannelServer)
                channelId = ConParams.ChannelNum;

          // A null login or password becomes an empty string, so login admin with no password on
          // channel 3 HD gives /user=admin&password=&channel=3&stream=1.sdp?
          return "/user=" + (string.IsNullOrEmpty(conParams.Login) ? "" : conParams.Login) + "&password=" + (string.IsNullOrEmpty(conParams.Password) ? "" : conParams.Password) + string.Format("&channel={0}&stream={1}.sdp?", channelId, judgetype);
        }

        protected override int GetDefaultPort()
        {
            return 554;
        }

        protected override bool Connect(CancellationToken b)
        {
            // The key joins the host with the port value stored under entry 554, so connects to
            // the same host and port share one HashLock key.
            string lockKey = string.Format("{0}:{1}", host, conParams.ExternalNetworkPortStorage[554].PortValue);

            using (new HashLock<string>(lockKey))
            {
                // The using block disposes the HashLock whether base.Connect returns or throws.
                return base.Connect(b);
            }
        }

        protected override NetworkStreamType GetNetworkStreamType()
        {
            // Tcp is reported even when the UDP connection type is chosen; only CreateFrameSource
            // switches on the connection type.
            return NetworkStreamType.Tcp;
        }

        protected override IFrameSource CreateFrameSource()
        {
            // A TCP connection resolves a TcpFrameSource and any other type resolves a
            // UdpFrameSource, both built from RtspSession.
            if (GetConnectionType() == ConnectionType.Tcp)
                return ServiceLocator.Resolve<TcpFrameSource>(RtspSession);
            else
                return ServiceLocator.Resolve<UdpFrameSource>(RtspSession);
    }
  }
}
