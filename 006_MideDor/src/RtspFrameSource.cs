/*
 * RTSP client that receives media after the base source has set up the session. It builds one
 * receiver per negotiated channel: video on the setup interleaved channel pair and audio on the
 * alternate pair. A single interleaved reader then runs over the TCP connection until
 * cancellation. The session's SPS and PPS are pushed into the video callback before any RTP data,
 * so consumers get the decoder parameters first. If neither video nor audio was negotiated, no
 * reader starts and an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Config;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
// The Caldabex RTSP client's stack, joined to the built one that does the same work: its source
// (the same 13 arguments, the same session set-up and SPS/PPS handed on first) is the Acumen family's RtspSourceWithInit,
// its per-channel receiver and interleaved reader CameraStreaming's, its session parser the one with the SPS/PPS.
using RtspStreamSource3 = RtspSourceWithInit;
using StreamChunk = CameraStreaming.StreamChannel;
using RtpStreamReader = CameraStreaming.InterleavedRtpReader;
using RtspSessionParser6 = RtspResponseParser10;
using RtspStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType;

class RtspFrameSource : RtspStreamSource3
{
    /// <summary>
    /// Stream identifier handed in by the owning provider; the shown code only stores it.
    /// </summary>
    private Guid _streamId;

    /// <summary>
    /// The base gets the credentials, server, port, stream name, narrow flag and IPv6 flag, with
    /// fixed values for the five flags in between.
    /// </summary>
    public RtspFrameSource(String rtspUser, String rtspPassword, RtspStreamType rtspStreamType,
            String rtspServerName, int rtspMediaPort,
            String streamName, bool isNarrow, bool isIgnoreChannelAudioEnables, Guid streamId, bool ipv6Enabled)
        : base(rtspUser, rtspPassword, rtspStreamType, rtspServerName, rtspMediaPort, streamName, isNarrow, false, false, false, true, true, ipv6Enabled)
    {
        _streamId = streamId;

    }

    /// <summary>
    /// Blocks for as long as the receive loop runs. The bool argument of the video callback is true
    /// for the SPS and PPS sent here.
    /// </summary>
    public override void StartReceiving(Action<byte[], bool> botifyVideo, Action<byte[], bool> notifyAudio, Action<byte[], bool> videSubStream,
                        Action<byte[]> notifyUnknownData, CancellationToken ct)
    {
        System.Collections.Generic.List<StreamChunk> videAudioRtpNetList = new System.Collections.Generic.List<StreamChunk>();

        // Both VideoAndAudio and VideoOnly carry video; only AudioOnly skips this block.
        if (SessionData.StreamType == RtspStreamType.VideoAndAudio || SessionData.StreamType == RtspStreamType.VideoOnly)
        {

            // Convert.ToByte throws if an interleaved channel number lies outside 0 to 255. The
            // H264 start codes let the receiver mark where each video unit begins.
            StreamChunk avTClientVideo = new StreamChunk(
                                                                        Convert.ToByte(SessionData.SetupInterleavedStart),
                                                                        Convert.ToByte(SessionData.SetupInterleavedEnd),
                                                                        SessionData.VideoPayloadType,
                                                                        FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264),
                                                                        false,
                                                                        botifyVideo,
                                                                        notifyUnknownData
                                                                        );
            videAudioRtpNetList.Add(avTClientVideo);

            // SPS goes first and PPS second. The "as" cast yields null when SessionData is another
            // parser type, and reading SpsBytes then throws.
            botifyVideo((SessionData as RtspSessionParser6).SpsBytes, true);
            botifyVideo((SessionData as RtspSessionParser6).PpsBytes, true);

        }

        if (SessionData.StreamType == RtspStreamType.VideoAndAudio || SessionData.StreamType == RtspStreamType.AudioOnly)
        {
            // The audio receiver gets no start codes and listens on the alternate interleaved
            // channel pair.
            StreamChunk avTClientAudio = new StreamChunk(
                                                                        Convert.ToByte(SessionData.AltSetupInterleavedStart),
                                                                        Convert.ToByte(SessionData.AltSetupInterleavedEnd),
                                                                        SessionData.AudioPayloadType,
                                                                        null,
                                                                        false,
                                                                        notifyAudio,
                                                                        notifyUnknownData
                                                                        );
            videAudioRtpNetList.Add(avTClientAudio);
        }

        // The list is empty only when the stream type has neither video nor audio, for example
        // None.
        if (videAudioRtpNetList.Count > 0)
        {
            // The same TCP network stream is passed for both stream arguments, so all channels
            // share one connection.
            RtpStreamReader avClient = new RtpStreamReader(TcpConnection.GetStream(), 
                                                           TcpConnection.GetStream(), 
                                                           videAudioRtpNetList, 
                                                           SessionData);

            // Returns only when the loop ends, for example when ct is cancelled.
            avClient.ReceiveLoop(ct);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");

    }

}
