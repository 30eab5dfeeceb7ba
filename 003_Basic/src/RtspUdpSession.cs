/*
 * Keeps RTSP commands on the inherited TCP connection while media arrives over UDP. For each
 * track, the Build...Request step binds a local RTP socket and an RTCP socket on the port after
 * it, and it advertises both in a client_port Transport header. The matching Parse...Response step
 * reads server_port from the camera's reply and sends short packets to those ports from the local
 * sockets. Each Build call must therefore run before its Parse call. Teardown closes all six UDP
 * sockets before the TCP teardown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

public class RtspUdpSession : RtspTcpSession
{
    private UdpClient _udpRtpClient, _udpRtcpClient; 
    private UdpClient _udpRtpClientForAudio, _udpRtcpClientForAudio; 
    private UdpClient _udpRtpClientForMetadata, _udpRtcpClientForMetadata; 

    public RtspUdpSession(RtspStreamSettings unitSettings, Gardalor.ITcpClientFactory tcpFactory)
        : base(unitSettings, tcpFactory)
    {
    }

    /// <summary>
    /// Each getter wraps the current socket in a new UdpClientStream, so the sockets exist only
    /// after the matching SETUP request was built. MetadataStream reads the TCP connection, while
    /// the metadata UDP pair is exposed through the Backchannel properties.
    /// </summary>
    public override Stream VideoStream => new UdpClientStream(_udpRtpClient);

    public override Stream AudioStream => new UdpClientStream(_udpRtcpClient);

    public override Stream MetadataStream => tcpClient.GetStream();

    public Stream AudioRtpStream => new UdpClientStream(_udpRtpClientForAudio);

    public Stream AudioRtcpStream => new UdpClientStream(_udpRtcpClientForAudio);

    public Stream BackchannelRtpStream => new UdpClientStream(_udpRtpClientForMetadata);

    public Stream BackchannelRtcpStream => new UdpClientStream(_udpRtcpClientForMetadata);

    protected override string ProtocolName => "UDP";

    /// <summary>
    /// Opens an IPv6 socket bound to IPv6Any when UseInterleaved is true, otherwise an IPv4 socket
    /// bound to Any, on localPort; port 0 lets the OS pick. If any step throws, the socket is
    /// closed before the rethrow, so a failed call leaves nothing open.
    /// </summary>
    private UdpClient CreateUdpClient(int localPort, bool applyTimeouts = true)
    {
        UdpClient clientForPort = new UdpClient(UseInterleaved ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);            

        try
        {
        // Timeouts are in milliseconds: 15000, or 45000 when ConnectionParams marks the link as
        // narrow-bandwidth. With applyTimeouts false they keep the socket default, under which a
        // receive waits without limit.
        int udpTimeout = 15000;
        if(ConnectionParams.IsNarrowBandwidth)
        {
            udpTimeout *= 3;
        }
        
        if(applyTimeouts)
        {
        clientForPort.Client.SendTimeout = udpTimeout;
        clientForPort.Client.ReceiveTimeout = udpTimeout;
        }

        DisableConnectionReset(clientForPort);

        // Buffers are raised to at least 65536 bytes but never lowered when the default is already
        // larger.
        if(clientForPort.Client.ReceiveBufferSize < 65536)
        {
            clientForPort.Client.ReceiveBufferSize = 65536;
        }

        if(clientForPort.Client.SendBufferSize < 65536)
        {
            clientForPort.Client.SendBufferSize = 65536;
        }

        IPEndPoint endPointTo = new IPEndPoint(UseInterleaved ? IPAddress.IPv6Any : IPAddress.Any, localPort);
        clientForPort.Client.Bind(endPointTo);
        }
        catch
        {
            clientForPort.Close();
            throw;
        }

        return clientForPort;
    }

    //Отключаем ICMP port unreachable messages на созданном UDP сокете
    private static void DisableConnectionReset(UdpClient udpClient)
    {
        int SIO_UDP_CONNRESET = unchecked((int)(0x80000000u | 0x18000000u | 12u));

        // A single byte holding false as the input buffer switches that behaviour off for this
        // socket.
        udpClient.Client.IOControl(SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);

    }

    private void CreateVideoUdpClients() 
    {
        // The RTP port comes from SequenceCounter, and the RTCP port is the bound port read back
        // plus one, so 50000 gives the pair 50000-50001. If the second port is taken, Bind throws
        // and the RTP socket stays in its field until Teardown.
        int localPort = SequenceCounter.NextSequence();

        _udpRtpClient = CreateUdpClient(localPort);

        int localPortForRtcp = ((IPEndPoint)_udpRtpClient.Client.LocalEndPoint).Port + 1;

        _udpRtcpClient = CreateUdpClient(localPortForRtcp);

    }

    protected override string BuildSetupVideoRequest()
    {
        // Sockets are created here because the Transport header needs their bound ports.
        CreateVideoUdpClients();
        
        string trackUri = ResolveTrackUri(StreamInfo.VideoControlPath, StreamInfo.LastSdpResponse, StreamInfo.TrackId);
        string transportHeader = BuildTransportHeader(_udpRtpClient, _udpRtcpClient);
        string setupRequest = BuildSetupRequest(trackUri, transportHeader);
        return setupRequest;
    }

    protected override bool ParseSetupVideoResponse(string setupResponse)
    {
        // Ports are used only after the base class accepts the reply; a rejected reply returns
        // false and the sockets stay unconnected.
        if(!base.ParseSetupVideoResponse(setupResponse))
        {
            return false;
        }

        ConnectToServerPorts(setupResponse, Host, _udpRtpClient, _udpRtcpClient);
        return true;
    }


    private void CreateAudioUdpClients() 
    {
        // Port 0 lets the OS choose the audio RTP port, and RTCP again takes the port after it.
        _udpRtpClientForAudio = CreateUdpClient(0);

        int localPortForRtcp = ((IPEndPoint)_udpRtpClientForAudio.Client.LocalEndPoint).Port + 1;

        _udpRtcpClientForAudio = CreateUdpClient(localPortForRtcp);

    }

    protected override string BuildSetupAudioRequest()
    {
        CreateAudioUdpClients();
        
        string trackUri = ResolveTrackUri(StreamInfo.AudioControlPath, StreamInfo.LastSdpResponse, StreamInfo.AudioTrackId);
        string transportHeader = BuildTransportHeader(_udpRtpClientForAudio, _udpRtcpClientForAudio);

        string setupRequest = BuildSetupRequest(trackUri, transportHeader);
        return setupRequest;
    }

    protected override bool ParseSetupAudioResponse(string setupResponse)
    {
        if(!base.ParseSetupAudioResponse(setupResponse))
        {
            return false;
        }

        ConnectToServerPorts(setupResponse, Host, _udpRtpClientForAudio, _udpRtcpClientForAudio);
        return true;
    }

    private void CreateMetadataUdpClients() 
    {
        // Metadata sockets skip the timeouts, so reads on them can block without limit.
        _udpRtpClientForMetadata = CreateUdpClient(0, false);

        int localPortForRtcp = ((IPEndPoint)_udpRtpClientForMetadata.Client.LocalEndPoint).Port + 1;

        _udpRtcpClientForMetadata = CreateUdpClient(localPortForRtcp, false);
    }

    protected override string BuildSetupMetadataRequest()
    {
        CreateMetadataUdpClients();
        
        string trackUri = ResolveTrackUri(StreamInfo.MetadataControlPath, StreamInfo.LastSdpResponse, StreamInfo.MetadataTrackId);
        string transportHeader = BuildTransportHeader(_udpRtpClientForMetadata, _udpRtcpClientForMetadata);

        string setupRequest = BuildSetupRequest(trackUri, transportHeader);
        return setupRequest;
    }

    protected override bool ParseSetupMetadataResponse(string setupResponse)
    {
        if(!base.ParseSetupMetadataResponse(setupResponse))
        {
            return false;
        }

        ConnectToServerPorts(setupResponse, Host, _udpRtpClientForMetadata, _udpRtcpClientForMetadata);
        return true;
    }

    private static string BuildTransportHeader(UdpClient localUdpClientRtp, UdpClient localUdpClientRtcp)
    {
        // Ports 57668 and 57669 give "Transport: RTP/AVP;unicast;client_port=57668-57669" followed
        // by CRLF.
        return $"Transport: RTP/AVP;unicast;client_port={((IPEndPoint)localUdpClientRtp.Client.LocalEndPoint).Port}-{((IPEndPoint)localUdpClientRtcp.Client.LocalEndPoint).Port}\r\n";
    }

//"unicast;client_port=57668-57669;server_port=10338-10339;ssrc=00463C35;mode=play\r\n"
//вытащим порты и заполним их в наши клиенты, чтобы впоследствии правильно видеть что нам камера отправит
//Если парсинг упадёт, передадим такие порты, как мы сами инициализировали
private static void ConnectToServerPorts(string setupAnswer, string cameraIpAdress, UdpClient localUdpClientRtp, UdpClient localUdpClientRtcp)
{
        int rtpPort;
        int rtcpPort;
        
        bool parsingResult = TryParseServerPorts(setupAnswer, out rtpPort, out rtcpPort);
        if(!parsingResult)
        {
            //значит, не удалось сделать разбор ответа камеры, чтобы получить порт для rtp и rtcp
            //будем использовать собственные клиентские порты
            rtpPort = ((IPEndPoint)localUdpClientRtp.Client.LocalEndPoint).Port;
            rtcpPort = ((IPEndPoint)localUdpClientRtcp.Client.LocalEndPoint).Port;

            LogFacade.LogDebugMessage("Could not parse RTP/RTCP ports from SETUP response. Will use client ports instead.");
        }

        // Host must be a literal IP address, because IPAddress.Parse throws on a host name.
        IPEndPoint endPointTo = new IPEndPoint(IPAddress.Parse(cameraIpAdress), rtpPort);
        // The RTP socket stays unconnected and sends two copies of the four-byte packet to an
        // explicit endpoint, from the same local port that client_port announced.
        UdpClientExtensions.Send(localUdpClientRtp, RtcpTrickPacket, RtcpTrickPacket.Length, endPointTo);
        UdpClientExtensions.Send(localUdpClientRtp, RtcpTrickPacket, RtcpTrickPacket.Length, endPointTo);

        IPEndPoint endPointToRtcp = new IPEndPoint(IPAddress.Parse(cameraIpAdress), rtcpPort);
        // Connecting the RTCP socket sets the default target for the endpoint-less Send and makes
        // the socket drop datagrams from other sources.
        localUdpClientRtcp.Connect(endPointToRtcp);
        UdpClientExtensions.Send(localUdpClientRtcp, RtcpTrickPacket, RtcpTrickPacket.Length);
        UdpClientExtensions.Send(localUdpClientRtcp, RtcpTrickPacket, RtcpTrickPacket.Length);
}

    //"unicast;client_port=57668-57669;server_port=10338-10339;ssrc=00463C35;mode=play\r\n"
    internal static bool TryParseServerPorts(string setupAnswer, out int rtpPort, out int rtcpPort)
    {
        // Only the first server_port in the text counts. "server_port=10338-10339" yields 10338
        // and 10339, and "server_port=10338" alone yields 10338 and 10339 as well. A run of digits
        // too long for int makes int.Parse throw OverflowException out of this method.
        System.Text.RegularExpressions.Match regExPorts = System.Text.RegularExpressions.Regex.Match(setupAnswer, "server_port=(?<rtpPort>\\d+)(-(?<rtcpPort>\\d+))?");
        if(regExPorts.Success)
        {
            rtpPort = int.Parse(regExPorts.Groups["rtpPort"].Value);
            rtcpPort = regExPorts.Groups["rtcpPort"].Success ? int.Parse(regExPorts.Groups["rtcpPort"].Value) : rtpPort + 1;
            return true;
        }

        // Without a match the method returns false and sets both ports to 0.
        rtpPort = rtcpPort = 0;

        return false;
    }

    public override bool Teardown()
    {
        // UDP sockets close before base.Teardown closes the TCP connection. Sockets that were
        // never created are skipped, and each field is nulled so a later SETUP starts from
        // scratch.
        _udpRtpClient?.Close();
        _udpRtpClient = null;

        _udpRtcpClient?.Close();
        _udpRtcpClient = null;

        _udpRtpClientForAudio?.Close();
        _udpRtpClientForAudio = null;

        _udpRtcpClientForAudio?.Close();
        _udpRtcpClientForAudio = null;

        _udpRtpClientForMetadata?.Close();
        _udpRtpClientForMetadata = null;

        _udpRtcpClientForMetadata?.Close();
        _udpRtcpClientForMetadata = null;

        return base.Teardown();
    }


    /// <summary>
    /// The same four bytes go out twice to each camera port in ConnectToServerPorts.
    /// </summary>
    private static readonly byte[] RtcpTrickPacket = new byte[] {0xCE, 0xFA , 0xED, 0xFE}; //RTCP_TRICK

}
