/*
 * Drives a camera session with an RtspPortTrackParser as stream state, and sends no header data to
 * the video handler before reading. Each Validate override first requires status 200 from the base
 * class and then has the parser read, in turn, the SDP, the video transport and the second
 * transport. StartReceiving turns the parsed channel pairs and payload types into
 * PendingFrameRecords and runs InterleavedPacketReader3 over the socket's stream until
 * ReadInterleavedFrames returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using MideDor.DevCon.Ganz.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspSingleStreamClient : GanzRtspTcpSession
{
    public RtspSingleStreamClient(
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
        // The parser chosen here sets which fields the three Validate overrides fill. The
        // ContentBase built from host, port and path is overwritten by Connect.
        StreamState2 = new RtspPortTrackParser();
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

        // A 200 status alone is not enough; a false result from ParseMediaDescription fails
        // DESCRIBE.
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
        
        // Track records follow ActualStreamType, so a requested type that the parsed description
        // does not confirm gets no record.
        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio ||
            StreamState2.ActualStreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws OverflowException when a parsed channel is outside 0 to 255,
            // before any reading starts.
            PendingFrameRecord videoRecord = new PendingFrameRecord(
                Convert.ToByte(StreamState2.ChannelFirst),
                Convert.ToByte(StreamState2.ChannelSecond),
                StreamState2.VideoPayloadType,
                null,
                false,
                videoHandler);
            records.Add(videoRecord);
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

        // With neither track present, ApplicationException is thrown instead of reading from the
        // socket.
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
