/*
 * Runs an RTSP session that describes its media with an SdpVideoOnlyParser and checks each
 * handshake response in two stages. Each response override first asks the base class and only then
 * passes the text to the parser, so a response the base rejects is never parsed. Once
 * NegotiatedStreamType is known, StartReceiving builds RtpSendRequests for the negotiated video
 * and audio channels and runs an RtspInterleavedReader8 over the TCP stream.
 */
using System.Security.Cryptography.X509Certificates;
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using Timer = System.Threading.Timer;
using MideDor.DevCon.CNB.Basic.RTP.Core;

public class RtspValidatingSession : RtspBasicSession
{
    public RtspValidatingSession(string location, string accept, RtspStreamType streamType, string host, int port, string path, bool baseOption1, bool useAuthentication, bool isPlaying, bool allowTcpInterleaving, bool trackIdSeparator, bool hasAudioConfig, bool baseOption2)
        : base(location, accept, streamType, host, port, path, baseOption1, useAuthentication, isPlaying, allowTcpInterleaving, trackIdSeparator, hasAudioConfig, baseOption2)
    {
        SessionInfo = new SdpVideoOnlyParser();
        SessionInfo.IsConnected = false;
        SessionInfo.Location = location;
        SessionInfo.Accept = accept;
        SessionInfo.UseAuthentication = useAuthentication;
        SessionInfo.AllowTcpInterleaving = allowTcpInterleaving;
        SessionInfo.HasAudioConfig = hasAudioConfig;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.IsPlaying = isPlaying;
        SessionInfo.TrackIdSeparator = trackIdSeparator;
        // ContentBase comes from host, port and the base class's RequestPath rather than the path
        // argument; a later DESCRIBE parse may replace it.
        SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, RequestPath);
    }

    /// <summary>
    /// Returns exactly what the base check returns; no further rule is applied to the OPTIONS
    /// reply.
    /// </summary>
    protected override bool IsOptionsResponseOk(string response)
    {
        if (!base.IsOptionsResponseOk(response))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The DESCRIBE body is parsed as SDP only after the base accepts it, and the parser's result
    /// becomes the method's result.
    /// </summary>
    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }
        return SessionInfo.ParseSdp(response, false);
    }

    /// <summary>
    /// For the SETUP reply, the base check runs first, and ParseSetupResponse then decides success.
    /// </summary>
    protected override bool IsSetupResponseOk(string response)
    {
        if (!base.IsSetupResponseOk(response))
        {
            return false;
        }
        return SessionInfo.ParseSetupResponse(response, false);
    }

    /// <summary>
    /// The session setup reply is accepted only if the base accepts it and ParseTransport also
    /// succeeds.
    /// </summary>
    protected override bool IsSessionSetupResponseOk(string response)
    {
        if (!base.IsSessionSetupResponseOk(response))
        {
            return false;
        }
        return SessionInfo.ParseTransport(response, false);
    }

    public override void StartReceiving(Action<byte[], bool> VideoCallback, Action<byte[], bool> AudioCallback, Action<byte[]> RequestCallback, CancellationToken aToken)
    {
        //список каналов
        var arr = new List<RtpSendRequest>();

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Video is registered with no start bytes, and nothing is sent to the video callback
            // before the reader runs.
            var VideoRtpPacketReorderer = new RtpSendRequest(Convert.ToByte(SessionInfo.RtpChannel), Convert.ToByte(SessionInfo.RtcpChannel), SessionInfo.VideoPayloadNumber, null, false, VideoCallback, RequestCallback);

            arr.Add(VideoRtpPacketReorderer);
        }

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio is keyed to the transport channel pair, separate from the RtpChannel and
            // RtcpChannel used for video.
            var AudioRtpPacketReorderer = new RtpSendRequest(Convert.ToByte(SessionInfo.TransportRtpChannel), Convert.ToByte(SessionInfo.TransportRtcpChannel), SessionInfo.AudioPayloadType, null, false, AudioCallback, RequestCallback);

            arr.Add(AudioRtpPacketReorderer);
        }

        if (arr.Count > 0)
        {

            // The TCP stream serves as both stream arguments. An empty list means no media type
            // matched, and an exception is thrown instead.
            var initsys = new RtspInterleavedReader8(tcpClient.GetStream(), tcpClient.GetStream(), arr, SessionInfo);
            initsys.Run(aToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
