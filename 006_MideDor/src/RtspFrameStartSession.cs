/*
 * Runs an RTSP session over TCP with interleaved RTP, like the basic session, but uses an
 * SdpResponseParser2 that exposes parsed SPS and PPS bytes. The constructor stores the settings in
 * SessionInfo. The response hooks chain the base check with SessionInfo's parsers for the DESCRIBE
 * and two SETUP replies. StartReceiving hands the stored SPS and PPS to the video callback before
 * the interleaved reader starts. It also gives the video request H264 frame start bytes, which the
 * audio request does not get.
 */
using MideDor.DevCon.CNB.Basic;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

public class RtspFrameStartSession : TcpRtspClient
{
    /// <summary>
    /// contract and username go to Location and Accept. enableVideoStream goes to
    /// UseAuthentication, debugMode to HasAudioConfig, AudioOnlyGetStreamType to
    /// AllowTcpInterleaving and enableAudioStream to IsPlaying.
    /// </summary>
    public RtspFrameStartSession(string contract, string username, RtspStreamType rtspStreamType, string RTSPHostname, int RTSPPort, string RTSPUrl, bool RTSPSlash, bool enableVideoStream, bool enableAudioStream, bool AudioOnlyGetStreamType, bool AudioOnlyGetStreamDescription, bool debugMode, bool onlyActiveSegments) : base(contract, username, rtspStreamType, RTSPHostname, RTSPPort, RTSPUrl, RTSPSlash, onlyActiveSegments)
    {
        // StartReceiving casts SessionInfo back to SdpResponseParser2. Replacing this object with
        // another type would make those casts yield null.
        SessionInfo = new SdpResponseParser2();
        SessionInfo.IsConnected = false;
        SessionInfo.Location = contract;
        SessionInfo.Accept = username;
        SessionInfo.UseAuthentication = enableVideoStream;
        SessionInfo.HasAudioConfig = debugMode;
        SessionInfo.AllowTcpInterleaving = AudioOnlyGetStreamType;
        SessionInfo.RequestedStreamType = rtspStreamType;
        SessionInfo.IsPlaying = enableAudioStream;
        SessionInfo.GetStreamDescription = AudioOnlyGetStreamDescription;
        // The base constructor set RequestPath, so it is ready here. The path is appended right
        // after the port with no separator.
        SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", RTSPHostname, RTSPPort, RequestPath);
    }

    /// <summary>
    /// Passes the base result through unchanged.
    /// </summary>
    protected override bool IsOptionsResponseOk(string RtcpServerInfoHeader)
    {
        if (!base.IsOptionsResponseOk(RtcpServerInfoHeader))
        {
            return false;
        }
        return true;
    }

    protected override bool ParseDescribeResponse(string RtpServerInfoHeader)
    {
        if (!base.ParseDescribeResponse(RtpServerInfoHeader))
        {
            return false;
        }
        // SessionInfo parses the SDP only if the base accepted the reply. Any SPS and PPS later
        // sent in StartReceiving come from here.
        return SessionInfo.ParseSdp(RtpServerInfoHeader, false);
    }

    protected override bool IsSetupResponseOk(string RtcpClientInfoHeader)
    {
        if (!base.IsSetupResponseOk(RtcpClientInfoHeader))
        {
            return false;
        }
        // Both the base check and ParseSetupResponse must succeed for the first SETUP reply to be
        // accepted.
        return SessionInfo.ParseSetupResponse(RtcpClientInfoHeader, false);
    }

    protected override bool IsSessionSetupResponseOk(string RtpClientInfoHeader)
    {
        if (!base.IsSessionSetupResponseOk(RtpClientInfoHeader))
        {
            return false;
        }
        // The second SETUP reply is accepted only if the base check and ParseTransport both
        // succeed.
        return SessionInfo.ParseTransport(RtpClientInfoHeader, false);
    }

    public override void StartReceiving(Action<byte[], bool> onFrameReady, Action<byte[], bool> onFrameReady2, Action<byte[]> SpsPpsExtractedCallback, System.Threading.CancellationToken token)
    {
        System.Collections.Generic.List<RtpSendRequest> list = new System.Collections.Generic.List<RtpSendRequest>();
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Only the video request gets H264 frame start bytes. Convert.ToByte throws when a
            // channel number is outside 0 to 255.
            RtpSendRequest item = new RtpSendRequest(Convert.ToByte(SessionInfo.RtpChannel), Convert.ToByte(SessionInfo.RtcpChannel), SessionInfo.VideoPayloadNumber, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264), false, onFrameReady, SpsPpsExtractedCallback);
            list.Add(item);
            // SPS and then PPS reach onFrameReady with true before Run starts, so the consumer
            // sees them ahead of any received frame. No null or length check is made here.
            onFrameReady((SessionInfo as SdpResponseParser2).VideoSpsBytes, arg2: true);
            onFrameReady((SessionInfo as SdpResponseParser2).VideoPpsBytes, arg2: true);
        }
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // The audio request uses the Transport channel pair and no frame start bytes.
            RtpSendRequest item2 = new RtpSendRequest(Convert.ToByte(SessionInfo.TransportRtpChannel), Convert.ToByte(SessionInfo.TransportRtcpChannel), SessionInfo.AudioPayloadType, null, false, onFrameReady2, SpsPpsExtractedCallback);
            list.Add(item2);
        }
        if (list.Count > 0)
        {
            // Both stream arguments are the one tcpClient stream. The call blocks until Run
            // returns.
            new RtspInterleavedReader8(tcpClient.GetStream(), tcpClient.GetStream(), list, SessionInfo).Run(token);
            return;
        }
        // Thrown when the negotiated type is none of VideoAndAudio, VideoOnly or AudioOnly.
        throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
