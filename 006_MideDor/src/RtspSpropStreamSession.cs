/*
 * Runs the receive side of an RTSP session over UDP on top of UdpRtspSessionBase, with
 * RtspResponseParser3 as the session state. Each response override lets the base class check the
 * message first and parses it into SessionInfo only when that check succeeds. StartReceiving
 * builds one RtpSendRequest per negotiated media, forwards the parser's ConfigBytes to the video
 * callback, and then starts a UDP receiver per media before calling ConnectMedia on each. The
 * parse overrides must run before StartReceiving so that the negotiated type and ports are set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.CNB.Basic.RTP.Core;

public class RtspSpropStreamSession : UdpRtspSessionBase
{
    public RtspSpropStreamSession( string host, string objectId, RtspStreamType channels, string hash, int sid, string mimeType, bool wsPort, bool verbouse, bool useHardware )
        : base( host,
                objectId,
                channels,
                hash,
                sid,
                mimeType,
                wsPort,
                useHardware )
    {
        // StartReceiving casts SessionInfo back to RtspResponseParser3 with as, so it must stay
        // that type; otherwise parser is null and reading ConfigBytes throws.
        SessionInfo = new RtspResponseParser3();

        SessionInfo.Location = host;
        SessionInfo.Accept = objectId;
        SessionInfo.UseAuthentication = verbouse;
        SessionInfo.RequestedStreamType = channels;
    }

    protected override bool ParseDescribeResponse( string receivedMsg )
    {
        if ( !base.ParseDescribeResponse( receivedMsg ) )
            return false;

        return SessionInfo.ParseSdp( receivedMsg, false );
    }

    protected override bool IsSetupResponseOk( string receivedMsg )
    {
        if ( !base.IsSetupResponseOk( receivedMsg ) )
            return false;

        return SessionInfo.ParseSetupResponse( receivedMsg, false );
    }

    protected override bool IsSessionSetupResponseOk( string receivedMsg )
    {
        if ( !base.IsSessionSetupResponseOk( receivedMsg ) )
            return false;

        return SessionInfo.ParseTransport( receivedMsg, false );
    }

    public override void StartReceiving( Action<byte[], bool> firstMessageAction, Action<byte[], bool> secondMessageAction, Action<byte[]> disconnectAction, CancellationToken token )
    {
        List<RtpSendRequest> requests = new List<RtpSendRequest>();
        RtspStreamType streamType = SessionInfo.NegotiatedStreamType;

        if ( streamType == RtspStreamType.VideoAndAudio || streamType == RtspStreamType.VideoOnly )
        {
            requests.Add( new RtpSendRequest( 0, 1, SessionInfo.VideoPayloadNumber, null, false, firstMessageAction, disconnectAction ) );

            RtspResponseParser3 parser = SessionInfo as RtspResponseParser3;
            // Null ConfigBytes, or an array of 4 bytes or fewer, is not forwarded, and receiving
            // still starts.
            if ( parser.ConfigBytes != null && parser.ConfigBytes.Length > 4 )
                firstMessageAction.Invoke( parser.ConfigBytes, true );
        }

        if ( streamType == RtspStreamType.VideoAndAudio || streamType == RtspStreamType.AudioOnly )
        {
            requests.Add( new RtpSendRequest( 0, 1, SessionInfo.AudioPayloadType, null, false, secondMessageAction, disconnectAction ) );
        }

        if ( requests.Count == 0 )
            throw new ApplicationException( "Не удалось запустить прием данных по RTSP" );

        // Only the three handled types get here, since any other type leaves requests empty and
        // throws above; index 0 is video whenever video is present because it is added first.
        switch ( streamType )
        {
            case RtspStreamType.VideoAndAudio:
                VideoChannel = StartVideoReceiver( requests[0] );
                AudioChannel = StartAudioReceiver( requests[1] );
                VideoChannel.ConnectMedia( -1 );
                AudioChannel.ConnectMedia( -1 );
                break;
            case RtspStreamType.VideoOnly:
                VideoChannel = StartVideoReceiver( requests[0] );
                VideoChannel.ConnectMedia( -1 );
                break;
            case RtspStreamType.AudioOnly:
                AudioChannel = StartAudioReceiver( requests[0] );
                AudioChannel.ConnectMedia( -1 );
                break;
        }
    }

    private ThreadHelper StartAudioReceiver( object state )
    {
        RtpSendRequest request = ( RtpSendRequest )state;
        // Audio connects to SetupServerRtpPort and video to ServerRtpPort, each with a 15000 ms
        // receive timeout on the socket.
        AudioUdpClient.Client.ReceiveTimeout = 15000;
        AudioUdpClient.Connect( CameraHost, SessionInfo.SetupServerRtpPort );

        UdpFrameReceiver2 receiver = new UdpFrameReceiver2( AudioUdpClient, request );
        return receiver.BeginReceive();
    }

    private ThreadHelper StartVideoReceiver( object state )
    {
        RtpSendRequest request = ( RtpSendRequest )state;
        VideoUdpClient.Client.ReceiveTimeout = 15000;
        VideoUdpClient.Connect( CameraHost, SessionInfo.ServerRtpPort );

        UdpFrameReceiver2 receiver = new UdpFrameReceiver2( VideoUdpClient, request );
        return receiver.BeginReceive();
    }
}
