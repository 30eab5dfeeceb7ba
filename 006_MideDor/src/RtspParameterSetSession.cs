/*
 * Runs an RTSP session over TCP with interleaved RTP, using an RtspResponseParser3 that can hold a
 * video config byte array. The constructor copies the settings into SessionInfo. Each response
 * hook requires the base check first and then SessionInfo's own parse of the DESCRIBE or SETUP
 * reply. StartReceiving sends the config bytes to the video callback, when long enough, before it
 * builds the per-stream requests into a blocking interleaved reader.
 */
using MideDor.DevCon.CNB.Basic;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using System;
using System.Runtime.CompilerServices;

public class RtspParameterSetSession : TcpRtspClient
{
    /// <summary>
    /// Flag names differ from the SessionInfo properties they set. enableVideoStream goes to
    /// UseAuthentication, debugMode to HasAudioConfig, AudioOnlyGetStreamType to
    /// AllowTcpInterleaving and enableAudioStream to IsPlaying. contract and username go to
    /// Location and Accept.
    /// </summary>
    public RtspParameterSetSession(string contract, string username, RtspStreamType rtspStreamType, string RTSPHostname, int RTSPPort, string RTSPUrl, bool RTSPSlash, bool enableVideoStream, bool enableAudioStream, bool AudioOnlyGetStreamType, bool AudioOnlyGetStreamDescription, bool debugMode, bool onlyActiveSegments) : base(contract, username, rtspStreamType, RTSPHostname, RTSPPort, RTSPUrl, RTSPSlash, onlyActiveSegments)
    {
        // StartReceiving casts SessionInfo to RtspResponseParser3 to reach ConfigBytes, so it
        // depends on this concrete type staying in place.
        SessionInfo = new RtspResponseParser3();
        SessionInfo.IsConnected = false;
        SessionInfo.Location = contract;
        SessionInfo.Accept = username;
        SessionInfo.UseAuthentication = enableVideoStream;
        SessionInfo.HasAudioConfig = debugMode;
        SessionInfo.AllowTcpInterleaving = AudioOnlyGetStreamType;
        SessionInfo.RequestedStreamType = rtspStreamType;
        SessionInfo.IsPlaying = enableAudioStream;
        SessionInfo.GetStreamDescription = AudioOnlyGetStreamDescription;
        // Reads RequestPath set by the base constructor. The path follows the port directly.
        SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", RTSPHostname, RTSPPort, RequestPath);
    }

    /// <summary>
    /// Adds nothing to the base check.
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
        // ParseSdp runs only after the base accepts the DESCRIBE reply. This is presumably where
        // ConfigBytes gets its value.
        return SessionInfo.ParseSdp(RtpServerInfoHeader, false);
    }

    protected override bool IsSetupResponseOk(string RtcpClientInfoHeader)
    {
        if (!base.IsSetupResponseOk(RtcpClientInfoHeader))
        {
            return false;
        }
        // The first SETUP reply must pass the base check and ParseSetupResponse.
        return SessionInfo.ParseSetupResponse(RtcpClientInfoHeader, false);
    }

    protected override bool IsSessionSetupResponseOk(string RtpClientInfoHeader)
    {
        if (!base.IsSessionSetupResponseOk(RtpClientInfoHeader))
        {
            return false;
        }
        // The second SETUP reply must pass the base check and ParseTransport.
        return SessionInfo.ParseTransport(RtpClientInfoHeader, false);
    }

    public override void StartReceiving(Action<byte[], bool> onFrameReady, Action<byte[], bool> onFrameReady2, Action<byte[]> SpsPpsExtractedCallback, System.Threading.CancellationToken token)
    {
        System.Collections.Generic.List<RtpSendRequest> list = new System.Collections.Generic.List<RtpSendRequest>();
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws for channel numbers outside 0 to 255. No frame start bytes are
            // passed.
            RtpSendRequest item = new RtpSendRequest(Convert.ToByte(SessionInfo.RtpChannel), Convert.ToByte(SessionInfo.RtcpChannel), SessionInfo.VideoPayloadNumber, null, false, onFrameReady, SpsPpsExtractedCallback);
            list.Add(item);
            // The config goes to the consumer only when it is non-null and longer than 4 bytes. A
            // 4-byte array is skipped, while a 5-byte one is sent with true before Run starts.
            if ((SessionInfo as RtspResponseParser3).ConfigBytes != null && (SessionInfo as RtspResponseParser3).ConfigBytes.Length > 4)
            {
                onFrameReady((SessionInfo as RtspResponseParser3).ConfigBytes, arg2: true);
            }
        }
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio reads from the Transport channel pair and uses the audio payload type.
            RtpSendRequest item2 = new RtpSendRequest(Convert.ToByte(SessionInfo.TransportRtpChannel), Convert.ToByte(SessionInfo.TransportRtcpChannel), SessionInfo.AudioPayloadType, null, false, onFrameReady2, SpsPpsExtractedCallback);
            list.Add(item2);
        }
        if (list.Count > 0)
        {
            // The single tcpClient stream fills both stream arguments. The method returns only
            // after Run ends.
            new RtspInterleavedReader8(tcpClient.GetStream(), tcpClient.GetStream(), list, SessionInfo).Run(token);
            return;
        }
        // Raised when no request was built because the negotiated type matched neither branch.
        throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
