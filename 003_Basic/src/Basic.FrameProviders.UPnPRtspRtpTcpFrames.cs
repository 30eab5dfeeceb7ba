/*
 * Opens an RTSP camera stream by trying transport types in turn, and for the UDP case builds the
 * SETUP request and the local UDP sockets that media arrives on. RtspProviderBase reads options
 * from the sub-stream's query-string parameters, then for each connection type rebuilds the
 * session settings, creates a negotiation and calls StartStreaming until one succeeds. The type
 * that succeeded later decides which frame reader CreateRtpParser returns. UdpRtspClient binds two
 * UDP sockets on adjacent ports while building SETUP, sends their ports in the Transport header,
 * and after a 200 reply sends short packets to the server ports; StopStreaming closes both
 * sockets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;
using Rtsp = Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// RTSP client whose SETUP asks for unicast RTP over UDP; the two sockets exist only between
/// GetSetupVideoRequest and StopStreaming.
/// </summary>
public class UdpRtspClient : RtspCameraClient
{
     UdpClient _dataClient;

     UdpClient _controlClient;

    public UdpRtspClient( RtspStreamSettings streamSettings, Gardalor.ITcpClientFactory tcpClientFactory ) : base( streamSettings, tcpClientFactory )
    {
    }

    /// <summary>
    /// Each access wraps the current socket in a new InterleavedStream.
    /// </summary>
    public override Stream DataStream
    {
        get { return new InterleavedStream( _dataClient ); }
    }
    public override Stream VideoStream
    {
        get { return new InterleavedStream( _controlClient ); }
    }
    public override Stream MetadataStream
    {
        get { return CameraConnection.GetStream(); }
    }

    /// <summary>
    /// Builds one UDP socket bound to the IPv4 or IPv6 wildcard address; port 0 lets the OS choose
    /// a free port.
    /// </summary>
    private UdpClient PrepareUdpClient( int port )
    {
        int addressFamily = Ipv6Enabled ? (int)AddressFamily.InterNetworkV6 : (int)AddressFamily.InterNetwork;
        IPAddress ipAnyAddress = Ipv6Enabled ? IPAddress.IPv6Any : IPAddress.Any;
        UdpClient ret = new UdpClient( (AddressFamily)addressFamily );
        // Send and receive timeouts are 15000 ms, or 45000 ms on narrow-bandwidth links.
        int rtpSendTimeoutMs = 15000;
        if( ConnectionParams.IsNarrowBandwidth ) rtpSendTimeoutMs = rtpSendTimeoutMs * 3;
        ret.Client.SendTimeout = rtpSendTimeoutMs;
        ret.Client.ReceiveTimeout = rtpSendTimeoutMs;
        
        // Turns off SIO_UDP_CONNRESET so an ICMP port-unreachable reply does not make later
        // receives fail with a connection-reset error.
        DisableUdpConnectionReset( ret );
        // Buffers are only raised to at least 0x10000 (65536) bytes, never lowered.
        if( ret.Client.ReceiveBufferSize < 0x10000 )
            ret.Client.ReceiveBufferSize = 0x10000;
        if( ret.Client.SendBufferSize < 0x10000 )
            ret.Client.SendBufferSize = 0x10000;
        IPEndPoint endpoint = new IPEndPoint( ipAnyAddress, port );
        try
        {
            // If Bind fails, for example because the port is taken, the socket is closed before
            // the exception is rethrown.
            ret.Client.Bind( endpoint );
        }
        catch
        {
            ret.Close();
            throw;
        }

        return ret;
    }

    private static void DisableUdpConnectionReset( UdpClient client )
    {
        uint SIO_UDP_CONNRESET = 0x80000000 | 0x18000000 | 12;
        client.Client.IOControl( (int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte( false ) }, null );
    }

    /// <summary>
    /// Closes any sockets left from an earlier SETUP, then binds the data socket on a free port and
    /// the control socket on the next one, e.g. 50000 and 50001.
    /// </summary>
    private void PrepareTransportsForRtsp()
    {
        if( _dataClient != null )
        {
            _dataClient.Close();
            _dataClient = null;
        }
        if( _controlClient != null )
        {
            _controlClient.Close();
            _controlClient = null;
        }
        _dataClient = PrepareUdpClient( 0 );
        int dataPort = ((IPEndPoint)_dataClient.Client.LocalEndPoint).Port;
        // If dataPort + 1 is already in use, Bind throws and the exception leaves
        // GetSetupVideoRequest with no request built.
        _controlClient = PrepareUdpClient( dataPort + 1 );
    }

    protected override string GetSetupVideoRequest()
    {
        // The sockets must exist before the request is formatted, because their local ports go
        // into the Transport header.
        PrepareTransportsForRtsp();

        string setupRequest = "";
        string uri = StreamInfo.BaseUri;
        uri = ( StreamInfo.ControlUri == "" ) ? uri + ( ( uri.Substring( uri.Length - 1 ) == "/" ) ? StreamInfo.VideoTrackName : "/" + StreamInfo.VideoTrackName ) : StreamInfo.ControlUri;

        StreamInfo.RequestNumber = 1;
        if( AuthType == Rtsp.AuthenticationType.None )
        {
            // CSeq is post-incremented, so this request carries the current value and the next
            // request gets one more.
            setupRequest = String.Format(
                "SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP;unicast;client_port={3}-{4}\r\n\r\n",
                uri, StreamInfo.CSeq++,
                StreamInfo.UserAgent,
                ( (IPEndPoint)_dataClient.Client.LocalEndPoint ).Port,
                ( (IPEndPoint)_controlClient.Client.LocalEndPoint ).Port );
        }
        else
        {
            // An authentication type not matched below leaves this empty, giving an empty
            // Authorization header.
            string authParamsString = "";
            if( AuthType == Rtsp.AuthenticationType.Basic )
            {
                authParamsString = "Basic " + AuthHeaderBuilder.ComputeBasic(
                    Login,
                    Password );
            }
            else if( AuthType == Rtsp.AuthenticationType.DigestNoneQop )
            {
                authParamsString = "Digest " + AuthHeaderBuilder.ComputeDigestNoneQop(
                    Login,
                    Password,
                    StreamInfo.Digest.Realm,
                    StreamInfo.Digest.Nonce,
                    "SETUP",
                    StreamInfo.Digest.Method,
                    StreamInfo.Digest.Uri );
            }
            else if( AuthType == Rtsp.AuthenticationType.DigestAuthQop )
            {
                // NonceCount is incremented before use, so each digest SETUP sends a new nonce
                // count.
                authParamsString = "Digest " + AuthHeaderBuilder.ComputeDigestAuthQop(
                    Login,
                    Password,
                    StreamInfo.Digest.Realm,
                    StreamInfo.Digest.Nonce,
                    ++StreamInfo.Digest.NonceCount,
                    StreamInfo.Digest.ClientNonce,
                    StreamInfo.Digest.Qop,
                    "SETUP",
                    StreamInfo.Digest.Method,
                    StreamInfo.Digest.Uri );
            }

            setupRequest = String.Format(
                "SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP;unicast;client_port={4}-{5}\r\n\r\n",
                uri, StreamInfo.CSeq++,
                StreamInfo.UserAgent,
                authParamsString,
                ( (IPEndPoint)_dataClient.Client.LocalEndPoint ).Port,
                ( (IPEndPoint)_controlClient.Client.LocalEndPoint ).Port );
        }

        return setupRequest;
    }

    protected override bool ValidateSetupVideoResponse( string response )
    {
        // Takes the text between "RTSP/1.0" and the next space, e.g. "200" from "RTSP/1.0 200 OK";
        // anything other than 200 is rejected.
        string status = ResponseParser.GetDataBetweenTokens( response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' } );
        if( ( status == string.Empty ) || ( Convert.ToInt32( status ) != 200 ) ) return false;

        // Reads the server ports from the Transport reply, e.g. "server_port=6970-6971" gives 6970
        // and 6971; with only "server_port=6970" the RTCP port becomes 6971.
        Match m = Regex.Match( response, "server_port=(?<rtpPort>\\d+)(-(?<rtcpPort>\\d+))?" );
        if( !m.Success ) return false;
        int rtpPort = Int32.Parse( m.Groups["rtpPort"].Value );
        int rtcpPort;
        if( m.Groups["rtcpPort"].Success ) rtcpPort = Int32.Parse( m.Groups["rtcpPort"].Value );
        else rtcpPort = rtpPort + 1;

        // Host must be a literal IP address for IPAddress.Parse to accept it.
        IPEndPoint point = new IPEndPoint( IPAddress.Parse( Host ), rtpPort );

        // A fixed four-byte packet is sent twice from each local socket to the matching server
        // port before any media is read.
        byte[] btFirstPackage = new byte[4] { 206, 250, 237, 254 };
        UdpPacketSender.Send( _dataClient, btFirstPackage, btFirstPackage.Length, point );
        UdpPacketSender.Send( _dataClient, btFirstPackage, btFirstPackage.Length, point );
        IPEndPoint pointC = new IPEndPoint( IPAddress.Parse( Host ), rtcpPort );
        // Connecting fixes the default destination for the sends below, which pass no endpoint.
        _controlClient.Connect( pointC );
        UdpPacketSender.Send( _controlClient, btFirstPackage, btFirstPackage.Length );
        UdpPacketSender.Send( _controlClient, btFirstPackage, btFirstPackage.Length );
        return true;
    }

    /// <summary>
    /// Null checks let this run repeatedly; the base class's StopStreaming runs after the sockets
    /// are closed.
    /// </summary>
    public override bool StopStreaming()
    {
        if( _dataClient != null )
        {
            _dataClient.Close();
            _dataClient = null;
        }
        if( _controlClient != null )
        {
            _controlClient.Close();
            _controlClient = null;
        }
        return base.StopStreaming();
    }
}

/// <summary>
/// Shared opening logic for RTSP providers: parses options, tries each connection type in order and
/// remembers the one that worked.
/// </summary>
public abstract class RtspProviderBase : RtspFrameProviderBase
{
    private Rtsp.ConnectionType m_connectionType;
    /// <summary>
    /// When set, a connection order from the parameters is ignored and connectionOrder keeps its
    /// value.
    /// </summary>
    protected bool connectionOrderLocked;
    protected IEnumerable<Rtsp.ConnectionType> connectionOrder = new List<Rtsp.ConnectionType>() { Rtsp.ConnectionType.Tcp, Rtsp.ConnectionType.Http, Rtsp.ConnectionType.Udp };

    protected RtspProviderBase( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams ) { }

    /// <summary>
    /// Parameters are lowercased once here, which is why AssignIfDefined and ParseConnectionOrder
    /// match lowercase keys.
    /// </summary>
    protected override bool TryOpenConnection()
    {
        string parameters = subParams.AdditionalParams;
        if( parameters != null )
        {
            parameters = parameters.ToLowerInvariant();
            NameValueCollection prms = System.Web.HttpUtility.ParseQueryString( parameters );
            // Each setter runs only if its key is present; absent keys leave the session setting
            // as it was.
            AssignIfDefined( prms, "RtspUseAnyKeepAlive", SetRtspUseAnyKeepAlive, true );
            AssignIfDefined( prms, "UseRtcpKeepAlive", SetUseRtcpKeepAlive, true );
            AssignIfDefined( prms, "UseRtspKeepAlive", SetUseRtspKeepAlive, true );
            AssignIfDefined( prms, "ForceRtspKeepAlive", SetForceRtspKeepAlive, true );
            AssignIfDefined( prms, "RtspUseOneConnectionPerRequest", SetRtspUseOneConnectionPerRequest, true );
        }

        SessionSettings.NetworkStreamType = GetNetworkStreamType();

        SessionSettings.DeviceAddress = CameraIpAddress;
        if( String.IsNullOrEmpty( SessionSettings.DeviceAddress ) )
        {
            // Fails when the address is null or empty, while the media path below fails only on
            // null, so an empty path is accepted.
            throw new Basic.Exceptions.ConnectionException( "Отсутствует IP-адрес для подключения" );
        }
        SessionSettings.ProfileName = GetRtspMediaPath();
        if( SessionSettings.ProfileName == null )
        {
            throw new Basic.Exceptions.ConnectionException( "Отсутствует RTSP медиапуть для подключения" );
        }
        List<Rtsp.ConnectionType> processingOrder = ParseConnectionOrder( parameters );
        // An empty parse result, including null parameters, keeps the existing order, by default
        // Tcp, Http, Udp.
        if( !connectionOrderLocked && processingOrder.Any() ) connectionOrder = processingOrder;
        
        bool res = false;
        foreach( var conType in connectionOrder )
        {
            // Each attempt gets freshly built settings and a new negotiation object, so a failed
            // attempt leaves nothing behind for the next.
            RebuildContextOptionsForConnectionType( conType );
            res = _rtspNegotiation.StartStreaming();
            if( res )
            {
                RtpChannels = CreateRtpChannels( _rtspNegotiation.ActiveStreamInfo );
                // Recorded only on success; CreateRtpParser reads it, so it reflects the last
                // successful open.
                m_connectionType = conType;
                break;
            }
        }
        return res;
    }

    /// <summary>
    /// Maps the connection type to a lookup key, 554 for Tcp and Udp and 80 for Http, and uses an
    /// externally defined port stored under that key or else GetDefaultPort.
    /// </summary>
    private void RebuildContextOptionsForConnectionType( Rtsp.ConnectionType connType )
    {
        // default to 554, since this is value for Tcp, Udp ...
        int port = 554;
        switch( connType )
        {
            case Rtsp.ConnectionType.Tcp:
            case Rtsp.ConnectionType.Udp:
                port = 554;
                break;
            case Rtsp.ConnectionType.Http:
                port = 80;
                break;
        }

        SessionSettings.StreamIndex =
            conParams.ExternalNetworkPortStorage[ port ].IsExternallyDefined
            ? conParams.ExternalNetworkPortStorage[ port ].PortValue : GetDefaultPort( connType );
        _rtspNegotiation = CreateConnection(
            SessionSettings, connType );
    }

    protected virtual int GetDefaultPort( Rtsp.ConnectionType connType )
    {
        // Http uses ConnectionPort; all other types use GetDefaultRtspPort.
        if( connType == Rtsp.ConnectionType.Http ) return ConnectionPort;
        return GetDefaultRtspPort();
    }

    protected override RtspRtpParserBase CreateRtpParser()
    {
        // Udp gets an RtpFrameReader; every other type gets an InterleavedFrameReader.
        if( m_connectionType == Rtsp.ConnectionType.Udp ) return FrameReaderFactory.Create<RtpFrameReader>( _ResolveRtspEndpoint );
        return FrameReaderFactory.Create<InterleavedFrameReader>( _ResolveRtspEndpoint );
    }

    protected internal static System.Collections.Generic.List<Rtsp.ConnectionType>
        ParseConnectionOrder( string str )
    {
        // Each "\w+" capture is one type name; the match ends at the first character that is
        // neither a word character nor "|", such as "&".
        var connTypeRegEx = new Regex( @"connectionorder=((?<connType>\w+)\|?)+" );
        var result = new List<Rtsp.ConnectionType>();
        if( string.IsNullOrEmpty( str ) ) return result;

        Match m = connTypeRegEx.Match( str );
        if( !m.Success ) return result;
        var groupVals = m.Groups[ "connType" ].Captures.OfType<Capture>()
            .Select( x => x.Value );
        // Names are parsed case-insensitively, unknown names are skipped and repeats are kept
        // once, e.g. "connectionorder=udp|foo|tcp|udp" gives Udp, Tcp.
        foreach( var connTypeVal in groupVals )
        {
            Rtsp.ConnectionType connType;
            if( Enum.TryParse<Rtsp.ConnectionType>( connTypeVal, true, out connType ) )
            {
                if( !result.Contains( connType ) ) result.Add( connType );
            }
        }
        return result;
    }

    /// <summary>
    /// Converts the value with ToBoolOrDefault, so with default true a present value that is not
    /// "true" or "false", such as "1" or "no", sets true.
    /// </summary>
    private static void AssignIfDefined( NameValueCollection prms, string paramName, Action<bool> assign, bool defaultValue )
    {
        paramName = paramName.ToLowerInvariant();
        if( prms.AllKeys.Contains( paramName ) )
        {
            assign( prms[ paramName ].ToBoolOrDefault( defaultValue ) );
        }
    }

    private void SetRtspUseAnyKeepAlive( bool value )
    {
        SessionSettings.IsFrameDropEnabled = value;
    }

    private void SetUseRtcpKeepAlive( bool value )
    {
        SessionSettings.IsHeartbeatEnabled = value;
    }

    private void SetUseRtspKeepAlive( bool value )
    {
        // Stores the inverse of the parsed value.
        SessionSettings.IsAutoReconnectEnabled = !value;
    }

    private void SetForceRtspKeepAlive( bool value )
    {
        SessionSettings.IsVideoEnabled = value;
    }

    private void SetRtspUseOneConnectionPerRequest( bool value )
    {
        SessionSettings.IsAudioEnabled = value;
    }
}

internal static class BoolStringExtensions
{
    /// <summary>
    /// bool.TryParse takes only "true" or "false" (any case, surrounding whitespace allowed); other
    /// text or null returns defVal.
    /// </summary>
    public static bool ToBoolOrDefault( this string str, bool defVal )
    {
        bool result;
        if( bool.TryParse( str, out result ) ) return result;
        return defVal;
    }
}
