/*
 * Runs a camera session whose stream state is a CameraRtspSessionState, adding a parser call after
 * each successful 200 check in DESCRIBE, video SETUP and audio SETUP. StartReceiving builds one
 * PendingFrameRecord for each active track from the channel pair and payload type held in the
 * state, then runs InterleavedPacketReader3 over the socket's stream on the calling thread until
 * ReadInterleavedFrames returns. Before any reading, ConfigBytes of sufficient length are passed
 * once to the video handler with the flag true. Connect and the DESCRIBE and SETUP steps must run
 * first, because the channels, payload types and tcpClient all come from them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using MideDor.DevCon.Ganz.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
// The state parser this client names (ConfigBytes, the stream's configuration header) is the built CameraRtspSessionState.
using RtspStateParser = CameraRtspSessionState;

/// <summary>
/// This client uses the RtspStateParser parser and sends its ConfigBytes to the video
/// handler as a header.
/// </summary>
public class RtspConfiguredVideoClient : GanzRtspTcpSession
{
    /// <summary>
    /// Installs the parser and records the requested stream type. The ContentBase built here from
    /// host, port and path is overwritten later by Connect.
    /// </summary>
    public RtspConfiguredVideoClient(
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
        StreamState2 = new RtspStateParser();
        StreamState2.RequestedStreamType = streamType;
        StreamState2.ContentBase = string.Format("rtsp://{0}:{1}{2}",
            host,
            port,
            path);
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        if (!base.ValidateDescribeResponse(response))
        {
            return false;
        }

        // A false result from ParseMediaDescription fails DESCRIBE even when the status was 200.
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

        // ActualStreamType, not RequestedStreamType, decides which tracks get records.
        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio ||
            StreamState2.ActualStreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws OverflowException for a channel outside 0 to 255. The null
            // argument is where the H.264 client passes frame start bytes.
            PendingFrameRecord videoRecord = new PendingFrameRecord(
                Convert.ToByte(StreamState2.ChannelFirst),
                Convert.ToByte(StreamState2.ChannelSecond),
                StreamState2.VideoPayloadType,
                null,
                false,
                videoHandler);
            records.Add(videoRecord);
            // The header is sent only when ConfigBytes exists and is longer than 4 bytes; for
            // example, a 4-byte array is skipped and a 5-byte one is sent. It is sent on this
            // thread before the reader starts, so the handler gets it ahead of any frame.
            if(((StreamState2 as RtspStateParser).ConfigBytes != null &&
                (StreamState2 as RtspStateParser).ConfigBytes.Length > 4))
            {
                videoHandler((StreamState2 as RtspStateParser).ConfigBytes, 
                    true);
            }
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

        // With no track type to match, the method throws instead of reading, so callers must be
        // ready for ApplicationException.
        if (records.Count > 0)
        {
            // The reader uses the same socket stream the RTSP exchange ran on, so the media
            // arrives interleaved on that connection.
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
