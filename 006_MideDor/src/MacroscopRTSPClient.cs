/*
 * Runs the receive side of an RTSP session over UDP on top of UdpRtspSessionBase, with an
 * SdpResponseParser2 as the session state. Each RTSP response override first lets the base class
 * check the message and parses it into SessionInfo only when that check passes, so a base
 * rejection skips parsing. StartReceiving then reads the negotiated stream type, pushes the SPS
 * and PPS taken from the SDP to the video callback, and starts one UDP receiver per media before
 * calling ConnectMedia on each. The parse overrides must have filled SessionInfo before
 * StartReceiving is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.CNB.Basic.RTP.Core;

public class MacroscopRTSPClient : UdpRtspSessionBase
{
    public MacroscopRTSPClient( string host, string objectId, RtspStreamType channels, string hash, int sid, string mimeType, bool wsPort, bool verbouse, bool useHardware )
        : base( host,
                objectId,
                channels,
                hash,
                sid,
                mimeType,
                wsPort,
                useHardware )
    {
        // The state object must stay an SdpResponseParser2, because StartReceiving casts
        // SessionInfo back with as; any other type yields null there and reading the SPS bytes
        // throws NullReferenceException. The verbouse flag is stored as UseAuthentication.
        SessionInfo = new SdpResponseParser2();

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
        // Video is added before audio, so with VideoAndAudio index 0 is video and index 1 is
        // audio, while with AudioOnly the single audio request sits at index 0.
        List<RtpSendRequest> connectionInfos = new List<RtpSendRequest>();

        if ( SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
                SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly )
        {
            RtpSendRequest info = new RtpSendRequest( 0, 1, SessionInfo.VideoPayloadNumber, null, false, firstMessageAction, disconnectAction );
            connectionInfos.Add( info );

            // SPS and then PPS reach the video callback with the flag true before any RTP packet
            // is received.
            firstMessageAction.Invoke( ( SessionInfo as SdpResponseParser2 ).VideoSpsBytes, true );
            firstMessageAction.Invoke( ( SessionInfo as SdpResponseParser2 ).VideoPpsBytes, true );
        }

        if ( SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
                SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly )
        {
            RtpSendRequest info = new RtpSendRequest( 0, 1, SessionInfo.AudioPayloadType, null, false, secondMessageAction, disconnectAction );
            connectionInfos.Add( info );
        }

        if ( connectionInfos.Count > 0 )
        {
            if ( SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio )
            {
                VideoChannel = CallFirstReceiver( connectionInfos[0] );
                AudioChannel = CallSecondReceiver( connectionInfos[1] );

                // ConnectMedia is called only after both receivers have been started.
                VideoChannel.ConnectMedia( -1 );
                AudioChannel.ConnectMedia( -1 );
            }
            else if ( SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly )
            {
                VideoChannel = CallFirstReceiver( connectionInfos[0] );
                VideoChannel.ConnectMedia( -1 );
            }
            else if ( SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly )
            {
                AudioChannel = CallSecondReceiver( connectionInfos[0] );
                AudioChannel.ConnectMedia( -1 );

            }
        }
        else
        {
            // The list is empty only when the negotiated type is none of the three handled values.
            throw new ApplicationException( "Не удалось запустить прием данных по RTSP" );
        }
    }

    /// <summary>
    /// The argument must hold an RtpSendRequest or the cast throws InvalidCastException; the caller
    /// keeps the returned ThreadHelper as VideoChannel.
    /// </summary>
    private ThreadHelper CallFirstReceiver( object info )
    {
        RtpSendRequest con = ( RtpSendRequest )info;
        // Receives time out after 15000 ms; video connects to ServerRtpPort, while audio below
        // connects to SetupServerRtpPort.
        VideoUdpClient.Client.ReceiveTimeout = 15000;
        VideoUdpClient.Connect( CameraHost, SessionInfo.ServerRtpPort );

        UdpFrameReceiver2 receiver = new UdpFrameReceiver2( VideoUdpClient, con );
        return receiver.BeginReceive();
    }

    private ThreadHelper CallSecondReceiver( object info )
    {
        RtpSendRequest con = ( RtpSendRequest )info;
        AudioUdpClient.Client.ReceiveTimeout = 15000;
        AudioUdpClient.Connect( CameraHost, SessionInfo.SetupServerRtpPort );
        
        UdpFrameReceiver2 receiver = new UdpFrameReceiver2( AudioUdpClient, con );
        return receiver.BeginReceive();
    }
}
