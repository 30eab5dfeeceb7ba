/*
 * Runs one RTSP session whose media arrives as RTP interleaved on the TCP control connection. The
 * constructor fills a new RtspResponseParser4 kept in SessionInfo. Each response hook first
 * requires the base class check to pass and then lets SessionInfo parse the DESCRIBE, first SETUP
 * or second SETUP reply. StartReceiving later reads channel numbers and payload types from that
 * same SessionInfo, builds one receive request per negotiated stream and blocks in the interleaved
 * reader until it returns.
 */
using MideDor.DevCon.CNB.Basic;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System;
using System.Runtime.CompilerServices;

public class RtspBasicSession : TcpRtspClient
{
    /// <summary>
    /// Several flags are stored under SessionInfo properties with other names: contract goes to
    /// Location, username to Accept, enableVideoStream to UseAuthentication, AudioOnlyGetStreamType
    /// to AllowTcpInterleaving, debugMode to HasAudioConfig and enableAudioStream to IsPlaying.
    /// </summary>
    public RtspBasicSession(string contract, string username, RtspStreamType rtspStreamType, string RTSPHostname, int RTSPPort, string RTSPUrl, bool RTSPSlash, bool enableVideoStream, bool enableAudioStream, bool AudioOnlyGetStreamType, bool AudioOnlyGetStreamDescription, bool debugMode, bool onlyActiveSegments) : base(contract, username, rtspStreamType, RTSPHostname, RTSPPort, RTSPUrl, RTSPSlash, onlyActiveSegments)
    {
        SessionInfo = new RtspResponseParser4();
        SessionInfo.IsConnected = false;
        SessionInfo.Location = contract;
        SessionInfo.Accept = username;
        SessionInfo.UseAuthentication = enableVideoStream;
        SessionInfo.AllowTcpInterleaving = AudioOnlyGetStreamType;
        SessionInfo.HasAudioConfig = debugMode;
        SessionInfo.RequestedStreamType = rtspStreamType;
        SessionInfo.IsPlaying = enableAudioStream;
        SessionInfo.GetStreamDescription = AudioOnlyGetStreamDescription;
        // RequestPath comes from the base class and is ready here because the base constructor has
        // already run. The format adds nothing between the port and the path.
        SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", RTSPHostname, RTSPPort, RequestPath);
    }

    /// <summary>
    /// This override returns exactly what the base check returns and adds no check of its own.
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
        // The SDP is parsed only after the base accepts the DESCRIBE reply, so a rejected reply
        // never touches SessionInfo.
        return SessionInfo.ParseSdp(RtpServerInfoHeader, false);
    }

    protected override bool IsSetupResponseOk(string RtcpClientInfoHeader)
    {
        if (!base.IsSetupResponseOk(RtcpClientInfoHeader))
        {
            return false;
        }
        // A SETUP reply counts as accepted only if both the base check and SessionInfo's parse
        // succeed.
        return SessionInfo.ParseSetupResponse(RtcpClientInfoHeader, false);
    }

    protected override bool IsSessionSetupResponseOk(string RtpClientInfoHeader)
    {
        if (!base.IsSessionSetupResponseOk(RtpClientInfoHeader))
        {
            return false;
        }
        // The second SETUP reply goes through the same two-step check, using ParseTransport.
        return SessionInfo.ParseTransport(RtpClientInfoHeader, false);
    }

    public override void StartReceiving(Action<byte[], bool> onFrameReady, Action<byte[], bool> onFrameReady2, Action<byte[]> SpsPpsExtractedCallback, System.Threading.CancellationToken token)
    {
        // Holds one entry per stream to receive. VideoAndAudio adds both entries, VideoOnly or
        // AudioOnly adds one.
        System.Collections.Generic.List<RtpSendRequest> list = new System.Collections.Generic.List<RtpSendRequest>();
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws if a channel number does not fit in a byte (0 to 255). Video
            // uses RtpChannel and RtcpChannel, and audio uses the Transport pair below.
            RtpSendRequest item = new RtpSendRequest(Convert.ToByte(SessionInfo.RtpChannel), Convert.ToByte(SessionInfo.RtcpChannel), SessionInfo.VideoPayloadNumber, null, false, onFrameReady, SpsPpsExtractedCallback);
            list.Add(item);
        }
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            RtpSendRequest item2 = new RtpSendRequest(Convert.ToByte(SessionInfo.TransportRtpChannel), Convert.ToByte(SessionInfo.TransportRtcpChannel), SessionInfo.AudioPayloadType, null, false, onFrameReady2, SpsPpsExtractedCallback);
            list.Add(item2);
        }
        if (list.Count > 0)
        {
            // The same network stream of tcpClient is passed as both stream arguments. Run
            // executes on the calling thread, so StartReceiving returns only when Run does.
            new RtspInterleavedReader8(tcpClient.GetStream(), tcpClient.GetStream(), list, SessionInfo).Run(token);
            return;
        }
        // Reached when the negotiated type matched neither branch, so no reader is started.
        throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
