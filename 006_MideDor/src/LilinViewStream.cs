/*
 * Runs an RTSP session over TCP for one camera and then turns the interleaved RTP stream into
 * frame callbacks. The constructor installs an SdpMediaDescription as Context2. Each Process
 * override lets the base class check the status line and then has Context2 parse the same reply.
 * StartStreaming builds one packet handler per channel pair from what those parses stored, so
 * DESCRIBE and the SETUP exchanges must run first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.RTP.Core;
using Gardalor.Config;

public class LilinViewStream : RtspClientBase10
{
    public LilinViewStream(string ip, string userName, RtspStreamType streamType, string adress, int port, string session, bool isAudio, bool isVideo)
        : base(ip, userName, streamType, adress, port, session, isAudio, isVideo)
    {
        // Context2 must stay an SdpMediaDescription: the overrides below call its parsers, and the
        // 'as' casts in StartStreaming would yield null for any other type.
        this.Context2 = new SdpMediaDescription();
        this.Context2.DesiredStreamType = streamType;
        this.Context2.PendingHeader = string.Format("rtsp://{0}:{1}{2}", adress, port, session);
    }

    protected override bool ProcessDescribeResponse(string response)
    {
        if (!base.ProcessDescribeResponse(response))
        {
            return false;
        }
        return Context2.ParseMediaDescription(response, false);
    }

    protected override bool ProcessSetupVideoResponse(string response)
    {
        if (!base.ProcessSetupVideoResponse(response))
        {
            return false;
        }

        return Context2.ParseTransportHeader(response, false);
    }

    protected override bool ProcessSetupAudioResponse(string response)
    {
        if (!base.ProcessSetupAudioResponse(response))
        {
            return false;
        }

        return Context2.ParseInterleavedPorts(response, false);
    }

    public override void StartStreaming(Action<byte[], bool> receCallBack, Action<byte[], bool> audiocb, CancellationToken stopToken)
    {
        List<OutgoingRtpPacket2> _playCbList = new List<OutgoingRtpPacket2>();

        // Video is handled for VideoAndAudio or the zero value of RtspStreamType; any other
        // StreamType adds no video handler.
        if ((Context2.StreamType == RtspStreamType.VideoAndAudio) || (Context2.StreamType == 0))
        {
            OutgoingRtpPacket2 cb = new OutgoingRtpPacket2(
                Convert.ToByte(Context2.SessionChannelLow),
                Convert.ToByte(Context2.SessionChannelHigh),
                Context2.VideoPayloadType,
                FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264),
                false,
                receCallBack);

            _playCbList.Add(cb);
            // SPS and then PPS reach the video callback, flagged true, before any packet is read.
            receCallBack((Context2 as SdpMediaDescription).SpropSps, true);
            receCallBack((Context2 as SdpMediaDescription).SpropPps, true);
        }

        if ((Context2.StreamType == RtspStreamType.VideoAndAudio) || (Context2.StreamType == RtspStreamType.AudioOnly))
        {
            OutgoingRtpPacket2 cb = new OutgoingRtpPacket2(
                Convert.ToByte(Context2.TransportChannelLow),
                Convert.ToByte(Context2.TransportChannelHigh),
                Context2.AudioPayloadType,
                null,
                false,
                audiocb);

            _playCbList.Add(cb);
        }

        // An empty list means StreamType matched neither branch, and the method throws instead of
        // reading.
        if (_playCbList.Count > 0)
        {
            InterleavedPacketReader5 rStream = new InterleavedPacketReader5(TcpConnection.GetStream(), _playCbList);
            rStream.ReadPackets(stopToken);
            return;
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
