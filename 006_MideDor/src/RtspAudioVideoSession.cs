/*
 * Receives an RTSP session's media over its TCP connection, using an SdpAudioVideoParser as the
 * session description. The constructor copies the connection options into the parser.
 * StartReceiving is called once negotiation has set NegotiatedStreamType. It builds one
 * RtpSendRequest per negotiated media, pushes the parser's stored SPS and PPS bytes to the video
 * callback, and hands the requests to an RtspInterleavedReader8 that runs on the TCP stream.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Timer = System.Threading.Timer;
using MideDor.DevCon.CNB.Basic.RTP.Core;

public class RtspAudioVideoSession : RtspFrameStartSession
{
    public RtspAudioVideoSession(string location, string accept, RtspStreamType streamType, string host, int port, string path, bool baseOption1, bool useAuthentication, bool isPlaying, bool allowTcpInterleaving, bool trackIdSeparator, bool hasAudioConfig, bool baseOption2)
        : base(location, accept, streamType, host, port, path, baseOption1, useAuthentication, isPlaying, allowTcpInterleaving, trackIdSeparator, hasAudioConfig, baseOption2)
    {
        SessionInfo = new SdpAudioVideoParser();
        SessionInfo.IsConnected = false;
        SessionInfo.Location = location;
        SessionInfo.Accept = accept;
        SessionInfo.UseAuthentication = useAuthentication;
        SessionInfo.HasAudioConfig = hasAudioConfig;
        SessionInfo.AllowTcpInterleaving = allowTcpInterleaving;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.IsPlaying = isPlaying;
        SessionInfo.TrackIdSeparator = trackIdSeparator;
        // ContentBase is built from the rtsp scheme, host, a colon, port and the base class's
        // RequestPath, so the path argument itself is not used here.
        SessionInfo.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, RequestPath);
    }

    public override void StartReceiving(Action<byte[], bool> VideoCallback, Action<byte[], bool> AudioCallback, Action<byte[]> RequestCallback, CancellationToken aToken)
    {
        //список каналов
        var arr = new List<RtpSendRequest>();

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Video is keyed to RtpChannel and RtcpChannel and carries the start bytes that
            // FrameStartCodes gives for the MJPEG format setting.
            var VideoRtpPacketReorderer = new RtpSendRequest(Convert.ToByte(SessionInfo.RtpChannel), Convert.ToByte(SessionInfo.RtcpChannel), SessionInfo.VideoPayloadNumber, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.ONVIF_MediaVideoStreamFormat_MJPEG), false, VideoCallback, RequestCallback);

            arr.Add(VideoRtpPacketReorderer);

            // Both parameter sets go to the video callback, flagged true, before the reader is
            // started, so the consumer receives them ahead of any packet data.
            VideoCallback((SessionInfo as SdpAudioVideoParser).VideoSpsBytes, true);
            VideoCallback((SessionInfo as SdpAudioVideoParser).VideoPpsBytes, true);
        }

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio uses TransportRtpChannel and TransportRtcpChannel, not the channel pair used
            // for video, and gets no start bytes.
            var AudioRtpPacketReorderer = new RtpSendRequest(Convert.ToByte(SessionInfo.TransportRtpChannel), Convert.ToByte(SessionInfo.TransportRtcpChannel), SessionInfo.AudioPayloadType, null, false, AudioCallback, RequestCallback);

            arr.Add(AudioRtpPacketReorderer);
        }

        if (arr.Count > 0)
        {

            // The same TCP stream is passed as both stream arguments. If the list is empty,
            // neither media was negotiated and the else branch throws.
            var initsys = new RtspInterleavedReader8(tcpClient.GetStream(), tcpClient.GetStream(), arr, SessionInfo);
            initsys.Run(aToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
