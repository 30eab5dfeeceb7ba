/*
 * Receives an RTSP session's media for a client whose session state is an RtspResponseParser9. The
 * constructor seeds that parser, and each validation hook runs the base check before the parser
 * reads the response. StartReceiving turns the parsed channel numbers and payload types into one
 * receiver per requested media type. Video receivers get no start bytes here. Instead, config
 * bytes from the parser, when long enough, go to the video callback before the interleaved reader
 * takes over both connections.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using OutgoingPacket3 = OutgoingPacket;


///Клиент для получения H.264 видеопотока по протоколу RTSP через TCP.
public class RtspVideoSource : RtspHttpTunnelClient3
{
    /// <summary>
    /// Every argument except useProxy goes to the base. A fresh RtspResponseParser9 then replaces
    /// SessionState, so the casts in StartReceiving can rely on that type.
    /// </summary>
    public RtspVideoSource(string url, string login, RtspStreamType streamType, string serverIpAddress, int serverPort, string password, bool useBasicAuth, bool useProxy, bool allowAudio)
        : base(url, login, streamType, serverIpAddress, serverPort, password, useBasicAuth, allowAudio)
    {
        SessionState = new RtspResponseParser9();
        SessionState.HasSupport = true;
        SessionState.AuthorizationHeader = url;
        SessionState.UserAgent = login;
        SessionState.IsInitialized = useProxy;
        SessionState.RequestedStreamType = streamType;
        SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", serverIpAddress, serverPort, Password);
    }


    /// <summary>
    /// Returns exactly what the base returns; this override adds no check.
    /// </summary>
    protected override bool ValidateOptionsResponse(string rtspResponse)
    {
        if (!base.ValidateOptionsResponse(rtspResponse))
            return false;

        return true;
    }


    /// <summary>
    /// The parser sees the DESCRIBE response only if the base accepted it.
    /// </summary>
    protected override bool ValidateDescribeResponse(string rtspResponse)
    {
        if (!base.ValidateDescribeResponse(rtspResponse))
            return false;

        return SessionState.ParseDescribe(rtspResponse, true);
    }


    /// <summary>
    /// A base rejection returns false before the parser stores any session headers.
    /// </summary>
    protected override bool ValidateSetupResponse(string rtspResponse)
    {
        if (!base.ValidateSetupResponse(rtspResponse))
            return false;

        return SessionState.ParseSessionHeaders(rtspResponse, true);
    }


    /// <summary>
    /// The parsed transport supplies the interleaved channel values used for the audio receiver.
    /// </summary>
    protected override bool ValidateSessionSetupResponse(string rtspResponse)
    {
        if (!base.ValidateSessionSetupResponse(rtspResponse))
            return false;

        return SessionState.ParseTransport(rtspResponse, true);
    }


    /// <summary>
    /// Depends on SessionState already holding parsed channels and payload types, and runs the
    /// reader on the calling thread.
    /// </summary>
    public override void StartReceiving(Action<byte[], bool> onVideoFrameReceived, Action<byte[], bool> onAudioFrameReceived, Action<byte[]> onExceptionOccured, CancellationToken cancellationToken)
    {
        List<OutgoingPacket3> streamReceivers = new List<OutgoingPacket3>();

        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws for channel values outside 0 to 255. The start-bytes argument
            // is null here.
            OutgoingPacket3 rtpStreamReceiverVideo = new OutgoingPacket3(
                Convert.ToByte(SessionState.RtpChannelRange),
                Convert.ToByte(SessionState.RtcpChannelRange),
                SessionState.VideoPayloadType,
                null,
                false,
                onVideoFrameReceived,
                onExceptionOccured);
            streamReceivers.Add(rtpStreamReceiverVideo);

            // Forwarded only when present and longer than 4 bytes: a 4-byte array is skipped,
            // while a 5-byte array is sent flagged true before reading begins.
            if((SessionState as RtspResponseParser9).ConfigBytes !=null && (SessionState as RtspResponseParser9).ConfigBytes.Length > 4)
                onVideoFrameReceived((SessionState as RtspResponseParser9).ConfigBytes, true); //For Veldedor.
        }

        // VideoAndAudio satisfies both conditions, so a video and an audio receiver are both
        // listed.
        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.AudioOnly)
        {
            OutgoingPacket3 rtpStreamReceiverAudio = new OutgoingPacket3(Convert.ToByte(SessionState.TransportInterleaved),
                Convert.ToByte(SessionState.TransportRtcpInterleaved),
                SessionState.AudioPayloadType,
                null,
                false,
                onAudioFrameReceived,
                onExceptionOccured);
            streamReceivers.Add(rtpStreamReceiverAudio);
        }

        // If StreamType matched neither branch, no receiver exists and an ApplicationException is
        // thrown instead of reading.
        if (streamReceivers.Count > 0)
        {
            RtspInterleavedReader3 streamReceiverController = new RtspInterleavedReader3(_FirstSock.GetStream(), PostConnection.GetStream(), streamReceivers, SessionState);
            streamReceiverController.ReadInterleavedStream(cancellationToken);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");

    }
}
