/*
 * Drives a camera session with an H264SdpTrackParser as stream state, adding a parser call after
 * each successful 200 check in DESCRIBE, video SETUP and audio SETUP. StartReceiving builds
 * records for the active tracks, giving the video record the H.264 frame start bytes. It then
 * hands spsBytes followed by ppsBytes to the video handler with the flag true, and after that runs
 * InterleavedPacketReader3 over the socket's stream until ReadInterleavedFrames returns. The
 * DESCRIBE step must have succeeded first, because both byte arrays and the track data come from
 * the parser.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Gardalor.Config;

using MideDor.DevCon.Ganz.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspVideoAndAudioClient : GanzRtspTcpSession
{
    public RtspVideoAndAudioClient(
        string userName,
        string password,
        RtspStreamType streamType,
        string host,
        int port,
        string path,
        bool useTcp,
        bool keepAlive)
        : base(userName, password, streamType, host, port, path, useTcp, keepAlive)
    {
        // The parser must be an H264SdpTrackParser, because StartReceiving casts StreamState2 to
        // it to read spsBytes and ppsBytes.
        StreamState2 = new H264SdpTrackParser();
        StreamState2.RequestedStreamType = streamType;
        StreamState2.ContentBase = string.Format("rtsp://{0}:{1}{2}",
            host,
            port,
            path);
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        if(!base.ValidateDescribeResponse(response))
        {
            return false;
        }

        return StreamState2.ParseMediaDescription(response, false);
    }

    protected override bool ValidateSetupVideoResponse(string response)
    {
        if (!base.ValidateSetupVideoResponse(response))
        {
            return false;
        }

        return StreamState2.ParseSessionTransport(response, false);
    }

    protected override bool ValidateSetupAudioResponse(string response)
    {
        if (!base.ValidateSetupAudioResponse(response))
        {
            return false;
        }

        return StreamState2.ParseSecondTransport(response, false);
    }

    public override void StartReceiving(
        Action<byte[], bool> videoHandler,
        Action<byte[], bool> audioHandler,
        CancellationToken cancellationToken)
    {
        List<PendingFrameRecord> records = new List<PendingFrameRecord>();
        
        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio ||
            StreamState2.ActualStreamType == RtspStreamType.VideoOnly)
        {
            // This record alone gets FrameStartCodes.GetFrameStartBytes for H264 where the other
            // records pass null.
            PendingFrameRecord videoRecord = new PendingFrameRecord(
                Convert.ToByte(StreamState2.ChannelFirst),
                Convert.ToByte(StreamState2.ChannelSecond),
                StreamState2.VideoPayloadType,
                FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264),
                false,
                videoHandler);
            records.Add(videoRecord);
            // SPS goes first and PPS second, both before any frame is read. Neither has a null or
            // length check here, so the handler gets whatever the parser holds.
            videoHandler((StreamState2 as H264SdpTrackParser).spsBytes,
                true);
            videoHandler((StreamState2 as H264SdpTrackParser).ppsBytes,
                true);
        }

        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio ||
            StreamState2.ActualStreamType == RtspStreamType.AudioOnly)
        {
            PendingFrameRecord audioRecord = new PendingFrameRecord(
                Convert.ToByte(StreamState2.SecondChannelFirst),
                Convert.ToByte(StreamState2.SecondChannelSecond),
                StreamState2.AudioPayloadType, 
                null, 
                false, 
                audioHandler);
            records.Add(audioRecord);
        }

        // Throws ApplicationException rather than reading when the parsed stream type gives no
        // track.
        if (records.Count > 0)
        {
            InterleavedPacketReader3 reader = new InterleavedPacketReader3(
                tcpClient.GetStream(), records);
            reader.ReadInterleavedFrames(cancellationToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }

}
