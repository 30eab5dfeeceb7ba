/*
 * Keeps RTSP control on the inherited TCP connection but receives audio, video and metadata over
 * UDP sockets. Each Build*Request for SETUP first binds an RTP socket on a free port and an RTCP
 * socket on the next port, then advertises both in the Transport header. The matching
 * Validate*Response, after the base status check passes, reads the server's ports from the reply
 * and sends outbound datagrams to them from both sockets. The Build method must therefore run
 * before its Validate method, because both use the same socket fields. Close2 closes all UDP
 * sockets before the inherited shutdown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.Logs;

namespace Gardalor.IpDevices.Basic.EncodingFormats {

    public class UdpRtspClient : TcpRtspClient
    {
        /// <summary>
        /// Each is null until its Build*Request runs and again after Close2.
        /// </summary>
        private UdpClient _videoRtpClient,_videoRtcpClient,
                          _audioRtpClient,_audioRtcpClient,
                          _metadataRtpClient,_metadataRtcpClient;
        public UdpRtspClient(RtspStreamOptions options, Gardalor.ITcpClientFactory clientFactory): base(options, clientFactory) {}

        public override System.IO.Stream AudioStream
		{
			get { return new TransportStream(_videoRtpClient); }
		}
		public override System.IO.Stream VideoStream
		{
			get { return new TransportStream(_videoRtcpClient); }
		}
		public override System.IO.Stream MetadataStream
		{
			get { return TcpConnection.GetStream(); }
		}
        public System.IO.Stream AudioStream2
		{
			get { return new TransportStream(_audioRtpClient); }
		}
        public System.IO.Stream AudioRtcpStream
		{
			get { return new TransportStream(_audioRtcpClient); }
		}
        public System.IO.Stream BackchannelStream
		{
			get { return new TransportStream(_metadataRtpClient); }
		}
        public System.IO.Stream BackchannelRtcpStream
		{
			get { return new TransportStream(_metadataRtcpClient); }
		}
		protected override string StreamTypeName
		{
			get { return "UDP"; }
		}

        /// <summary>
        /// Binds to the wildcard address of the family chosen by IsIpv6Enabled; port 0 lets the OS
        /// pick. Timeouts are 15000 ms, or 45000 ms on narrow bandwidth, and are applied only when
        /// setTimeouts is true.
        /// </summary>
        private UdpClient CreateUdpClient(int port, bool setTimeouts = true)
        {
            var useIpv6 = IsIpv6Enabled;
            var afamily = useIpv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            var addr = useIpv6 ? IPAddress.IPv6Any : IPAddress.Any;
            var tClient = new UdpClient(afamily);
            var socketTimeout = 15000;
            if(Settings.IsNarrowBandwidth)
                socketTimeout *= 3;
            if (setTimeouts)
            {
                tClient.Client.SendTimeout = socketTimeout;
                tClient.Client.ReceiveTimeout = socketTimeout;
            }
            DisableConnectionReset(tClient);
            // Buffers are raised to at least 65536 bytes but never shrunk.
            if (tClient.Client.ReceiveBufferSize < 65536) tClient.Client.ReceiveBufferSize = 65536;
            if (tClient.Client.SendBufferSize < 65536) tClient.Client.SendBufferSize = 65536;
            var endpoint = new IPEndPoint(addr, port);
            try
            {
                tClient.Client.Bind(endpoint);
            }
            catch
            {
                // Closing before the rethrow keeps a failed bind, such as a port already in use,
                // from leaving the socket open.
                tClient.Close();
                throw;
            }
            return tClient;
        }

        private static void DisableConnectionReset(UdpClient client)
        {
            // Given false, this Windows socket control code stops ICMP port-unreachable replies
            // from surfacing as connection-reset errors on later receives.
            const int SIO_UDP_CONNRESET = -1744830452;
            var bytesNum = BitConverter.GetBytes(false);
            client.Client.IOControl(SIO_UDP_CONNRESET, bytesNum, null);
        }

        private void CreateVideoClients()
        {
            _videoRtpClient = CreateUdpClient(0);
            // RTCP takes RTP port + 1, so 50000 gives 50001. If that port is busy the bind throws
            // out of BuildSetupVideoRequest, and an RTP port of 65535 yields an out-of-range port.
            var t = ((IPEndPoint)_videoRtpClient.Client.LocalEndPoint).Port+1;
            _videoRtcpClient = CreateUdpClient(t);
        }
        protected override string BuildSetupVideoRequest()
        {
            // The sockets must exist first, because their bound ports go into the Transport
            // header.
            CreateVideoClients();
            var uri = ResolveTransportUri(StreamDescriptor.VideoControl, StreamDescriptor.ContentBase, StreamDescriptor.VideoUri);
            var transport = BuildTransportHeader(_videoRtpClient, _videoRtcpClient);
            return BuildSetupRequest(uri, transport);
        }
        protected override bool ValidateSetupVideoResponse(string response)
        {
            if (!base.ValidateSetupVideoResponse(response)) return false;
            // Server ports are contacted only after the inherited check accepts the response.
            OpenServerPorts(response, Host, _videoRtpClient, _videoRtcpClient);
            return true;
        }
        private void CreateAudioClients()
        {
            _audioRtpClient = CreateUdpClient(0);
            var t = ((IPEndPoint)_audioRtpClient.Client.LocalEndPoint).Port+1;
            _audioRtcpClient = CreateUdpClient(t);
        }
        protected override string BuildSetupAudioRequest()
        {
            CreateAudioClients();
            var uri = ResolveTransportUri(StreamDescriptor.AudioControl, StreamDescriptor.ContentBase, StreamDescriptor.AudioUri);
            var transport = BuildTransportHeader(_audioRtpClient, _audioRtcpClient);
            return BuildSetupRequest(uri, transport);
        }
        protected override bool ValidateSetupAudioResponse(string response)
        {
            if (!base.ValidateSetupAudioResponse(response)) return false;
            OpenServerPorts(response, Host, _audioRtpClient, _audioRtcpClient);
            return true;
        }
        private void CreateMetadataClients()
        {
            // Metadata sockets skip the timeouts, so receives on them wait until data arrives or
            // the socket closes.
            _metadataRtpClient = CreateUdpClient(0, false);
            var t = ((IPEndPoint)_metadataRtpClient.Client.LocalEndPoint).Port+1;
            _metadataRtcpClient = CreateUdpClient(t, false);
        }
        protected override string BuildSetupMetadataRequest()
        {
            CreateMetadataClients();
            var uri = ResolveTransportUri(StreamDescriptor.MetadataControl, StreamDescriptor.ContentBase, StreamDescriptor.MetadataUri);
            var transport = BuildTransportHeader(_metadataRtpClient, _metadataRtcpClient);
            return BuildSetupRequest(uri, transport);
        }
        protected override bool ValidateMetadataResponse(string response)
        {
            if (!base.ValidateMetadataResponse(response)) return false;
            OpenServerPorts(response, Host, _metadataRtpClient, _metadataRtcpClient);
            return true;
        }
        private static string BuildTransportHeader(UdpClient rtpClient, UdpClient rtcpClient)
        {
            // Ports 50000 and 50001 give "Transport: RTP/AVP;unicast;client_port=50000-50001\r\n".
            return string.Format("Transport: RTP/AVP;unicast;client_port={0}-{1}\r\n", ((IPEndPoint)rtpClient.Client.LocalEndPoint).Port, ((IPEndPoint)rtcpClient.Client.LocalEndPoint).Port);
        }
        private static readonly byte[] HolePunchBytes = new byte[] { 0xCE, 0xFA, 0xED, 0xFE };
        private static void OpenServerPorts(string response, string host, UdpClient rtpClient, UdpClient rtcpClient)
        {
            // If the reply has no server_port, the client's own port numbers are used as the
            // server ports.
            if (!TryParseServerPorts(response, out var rtp, out var rtcp))
            {
                rtp = ((IPEndPoint) rtpClient.Client.LocalEndPoint).Port;
                rtcp = ((IPEndPoint) rtcpClient.Client.LocalEndPoint).Port;
                Logger.Warning("Could not parse RTP/RTCP ports from SETUP response. Will use client ports instead.");
            }

            // A literal IP is used as is; a host name is resolved to an address of the socket's family.
            var hostAddress = ResolveHost(host, rtpClient.Client.AddressFamily);
            var epRtp = new IPEndPoint(hostAddress, rtp);
            // The RTP socket stays unconnected and sends each datagram to an explicit endpoint,
            // twice.
            UdpClientExtensions2.SendDatagram(rtpClient, HolePunchBytes, HolePunchBytes.Length, epRtp);
            UdpClientExtensions2.SendDatagram(rtpClient, HolePunchBytes, HolePunchBytes.Length, epRtp);

            var epRtcp = new IPEndPoint(hostAddress, rtcp);
            // Connect sets the RTCP socket's default destination, so the next sends need no
            // endpoint, and the socket then only receives from that address and port.
            rtcpClient.Connect(epRtcp);
            UdpClientExtensions2.SendDatagram(rtcpClient, HolePunchBytes, HolePunchBytes.Length);
            UdpClientExtensions2.SendDatagram(rtcpClient, HolePunchBytes, HolePunchBytes.Length);
        }

        private static IPAddress ResolveHost(string host, AddressFamily family)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address)) return address;
            var addresses = Dns.GetHostAddresses(host);
            // A host name resolves to its first address in the socket's family, or else its first
            // address of any family; an empty result makes addresses[0] throw.
            return Array.Find(addresses, a => a.AddressFamily == family) ?? addresses[0];
        }

        internal static bool TryParseServerPorts(string response, out int rtpPort, out int rtcpPort)
        {
            // "server_port=6970-6971" gives 6970 and 6971, while "server_port=6970" gives 6970 and
            // then 6971 by adding one. Only the first match counts, and a number beyond int range
            // makes int.Parse throw.
            var match = Regex.Match(response, @"server_port=(?<rtpPort>\d+)(-(?<rtcpPort>\d+))?");
            if (match.Success)
            {
                rtpPort = int.Parse(match.Groups["rtpPort"].Value);
                rtcpPort = match.Groups["rtcpPort"].Success ? int.Parse(match.Groups["rtcpPort"].Value) : rtpPort+1;
                return true;
            }
            rtpPort = rtcpPort = 0;
            return false;
        }

	    public override bool Close2()
	    {
	        // Each UDP socket is closed and nulled, and then the inherited Close2 runs and its
	        // result is returned.
	        if (_videoRtpClient != null)
	        {
	            _videoRtpClient.Close();
	            _videoRtpClient = null;
	        }
	        if (_videoRtcpClient != null)
	        {
	            _videoRtcpClient.Close();
	            _videoRtcpClient = null;
	        }
	        if (_audioRtpClient != null)
	        {
	            _audioRtpClient.Close();
	            _audioRtpClient = null;
	        }
	        if (_audioRtcpClient != null)
	        {
	            _audioRtcpClient.Close();
	            _audioRtcpClient = null;
	        }
	        if (_metadataRtpClient != null)
	        {
	            _metadataRtpClient.Close();
	            _metadataRtpClient = null;
	        }
	        if (_metadataRtcpClient != null)
	        {
	            _metadataRtcpClient.Close();
	            _metadataRtcpClient = null;
	        }
	        return base.Close2();
	    }
	}
}
