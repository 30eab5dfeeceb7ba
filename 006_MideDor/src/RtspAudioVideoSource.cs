/*
 * Receives an RTSP session's media for a client whose session state is a SessionDescription. The
 * constructor seeds that state. Each overridden validation hook runs the base check and then lets
 * SessionState parse the response, so parsed channels, payload types and parameter sets collect
 * there. StartReceiving reads that state to build one receiver per requested media type and pushes
 * the video parameter sets to the video callback. It then hands the receivers to an interleaved
 * reader over the two connections.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using OutgoingPacket3 = OutgoingPacket;


///Клиент для получения H.264 видеопотока по протоколу RTSP через HTTP.
public class RtspAudioVideoSource : RtspHttpTunnelClient3
{
    /// <summary>
    /// The base receives every argument except useProxy. SessionState is then replaced with a new
    /// SessionDescription, so only the values assigned below are seeded in it.
    /// </summary>
    public RtspAudioVideoSource(string url, string login, RtspStreamType streamType, string serverIpAddress, int serverPort, string password, bool useBasicAuth, bool useProxy, bool allowAudio)
        : base(url, login, streamType, serverIpAddress, serverPort, password, useBasicAuth, allowAudio)
    {
        SessionState = new SessionDescription();
        SessionState.HasSupport = true;
        SessionState.AuthorizationHeader = url;
        SessionState.UserAgent = login;
        SessionState.IsInitialized = useProxy;
        SessionState.RequestedStreamType = streamType;
        SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", serverIpAddress, serverPort, Password);
    }


    /// <summary>
    /// Both paths return the base result, so this override adds no check of its own.
    /// </summary>
    protected override bool ValidateOptionsResponse(string rtspResponse)
    {
        if (!base.ValidateOptionsResponse(rtspResponse))
            return false;
        
        return true;
    }


    /// <summary>
    /// Parsing runs only when the base accepts the response, and a false from either the base or
    /// the parse fails the step.
    /// </summary>
    protected override bool ValidateDescribeResponse(string rtspResponse)
    {
        if (!base.ValidateDescribeResponse(rtspResponse))
            return false;

        return SessionState.ParseDescribe(rtspResponse, true);
    }


    /// <summary>
    /// Session headers are stored in SessionState only after the base check passes.
    /// </summary>
    protected override bool ValidateSetupResponse(string rtspResponse)
    {
        if (!base.ValidateSetupResponse(rtspResponse))
            return false;

        return SessionState.ParseSessionHeaders(rtspResponse, true);
    }


    /// <summary>
    /// The transport parse runs only after the base check passes. It is what fills the state with
    /// the interleaved channel values that the audio receiver reads in StartReceiving.
    /// </summary>
    protected override bool ValidateSessionSetupResponse(string rtspResponse)
    {
        if (!base.ValidateSessionSetupResponse(rtspResponse))
            return false;

        return SessionState.ParseTransport(rtspResponse, true);
    }


    /// <summary>
    /// Receivers are built from the parsed SessionState, so the validation hooks must have
    /// succeeded before this is called; reading then runs on the calling thread.
    /// </summary>
    public override void StartReceiving(Action<byte[], bool> onVideoFrameReceived, Action<byte[], bool> onAudioFrameReceived, Action<byte[]> onExceptionOccured, CancellationToken cancellationToken)
    {
        List<OutgoingPacket3> streamReceivers = new List<OutgoingPacket3>();

        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws when a channel value falls outside 0 to 255 rather than
            // truncating it. Only this video receiver gets the H.264 start bytes, while the audio
            // receiver gets null.
            OutgoingPacket3 rtpStreamReceiverVideo = new OutgoingPacket3(
                Convert.ToByte(SessionState.RtpChannelRange),
                Convert.ToByte( SessionState.RtcpChannelRange),
                SessionState.VideoPayloadType,
                FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264),
                false,
                onVideoFrameReceived,
                onExceptionOccured);
            streamReceivers.Add(rtpStreamReceiverVideo);
            // Both parameter sets are passed flagged true before any packet is read, so the
            // consumer has them ahead of the first frame. The cast holds because the constructor
            // always stores a SessionDescription.
            onVideoFrameReceived(((SessionDescription)SessionState).SpropSps, true); //For Melnonex and Honeywell.
            onVideoFrameReceived(((SessionDescription)SessionState).SpropPps, true); //For Samsung.
        }

        // With VideoAndAudio both blocks run, so the list holds two receivers, video first.
        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.AudioOnly)
        {
            OutgoingPacket3 rtpStreamReceiverAudio = new OutgoingPacket3(Convert.ToByte( SessionState.TransportInterleaved),
                Convert.ToByte(SessionState.TransportRtcpInterleaved),
                SessionState.AudioPayloadType,
                null,
                false,
                onAudioFrameReceived,
                onExceptionOccured);
            streamReceivers.Add(rtpStreamReceiverAudio);
        }

        // An empty list means StreamType matched none of the handled values, and the method throws
        // instead of starting a reader.
        if (streamReceivers.Count > 0)
        {
            RtspInterleavedReader3 streamReceiverController = new RtspInterleavedReader3(_FirstSock.GetStream(), PostConnection.GetStream(), streamReceivers, SessionState);
            streamReceiverController.ReadInterleavedStream(cancellationToken);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");

    }
}
