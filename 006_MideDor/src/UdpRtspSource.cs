/*
 * Receives an RTSP stream through the tunnel client base, with RtspTrackParser3 as StreamState.
 * Each Parse override keeps the base's check, then passes the reply to the parser with true where
 * the TCP sources pass false. StartReceiving builds a transmitter per negotiated track and
 * forwards the SDP config bytes to the video callback when there are enough of them. It then
 * blocks while reading interleaved packets from the base's connection stream.
 */
using System;
using RTPTransmitter = PendingFrameRecord;
using InterleavedPacketReader2 = InterleavedPacketReader3;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using MideDor.DevCon.Vivotek.Basic.RTP.Utils;
using System.Net.NetworkInformation;
using Gardalor.Config;

public class UdpRtspSource: RtspTunnelClientBase
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    public UdpRtspSource(string username, string password, RtspStreamType aRtspStreamType, string aIP, int aPort, string aStreamID, Boolean aIsVideo,
        Boolean aIsPrimary)
        : base(username, password, aRtspStreamType, aIP, aPort, aStreamID, aIsVideo, aIsPrimary)
    {
        // StartReceiving casts StreamState to RtspTrackParser3 to read ConfigBytes, so it must
        // stay this type.
        StreamState = new RtspTrackParser3();
        StreamState.RequestedStreamType = aRtspStreamType;
        StreamState.ControlUrl = String.Format("rtsp://{0}:{1}{2}", aIP, aPort, aStreamID);
    }

    protected override Boolean ParseDescribeResponse(String aAnswer)
    {
        if (!base.ParseDescribeResponse(aAnswer))
            return false;

        // The base check runs first; only a reply it accepts reaches the parser.
        return StreamState.ParseMediaDescription(aAnswer, true);
    }

    protected override Boolean ParseSetupVideoResponse(String aAnswer)
    {
        if (!base.ParseSetupVideoResponse(aAnswer))
            return false;

        return StreamState.ParseSessionTransport(aAnswer, true);
    }

    protected override Boolean ParseSetupAudioResponse(String aAnswer)
    {
        if (!base.ParseSetupAudioResponse(aAnswer))
            return false;

        return StreamState.ParseSetupResponse(aAnswer, true);
    }

    public override void StartReceiving(Action<Byte[], Boolean> OnReceiveCompleteVideo, Action<Byte[], Boolean> OnReceiveCompleteAudio, CancellationToken aCancellationToken)
    {
        List<RTPTransmitter> aTransmitterList = new List<RTPTransmitter>();

        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // The video transmitter gets no start bytes here, unlike the H.264 source.
            RTPTransmitter aRtpTransmitter = new RTPTransmitter(Convert.ToByte(StreamState.InterleavedRtpChannel), Convert.ToByte(StreamState.InterleavedRtcpChannel),
                StreamState.VideoPayloadType, null, false, OnReceiveCompleteVideo);
            aTransmitterList.Add(aRtpTransmitter);

            // Config bytes are forwarded only when longer than 4 bytes: a 4-byte array is dropped,
            // while a 5-byte one is sent, flagged true, before any frame.
            if (((RtspTrackParser3)StreamState).ConfigBytes != null && ((RtspTrackParser3)StreamState).ConfigBytes.Length > 4)
            {
                OnReceiveCompleteVideo(((RtspTrackParser3)StreamState).ConfigBytes, true);
            }
        }
        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio uses the channel pair from its own SETUP reply; Convert.ToByte throws on a
            // value outside 0–255.
            RTPTransmitter aRtpTransmitter = new RTPTransmitter(Convert.ToByte(StreamState.SetupInterleavedRtpChannel), Convert.ToByte(StreamState.SetupInterleavedRtcpChannel),
                StreamState.AudioPayloadType, null, false, OnReceiveCompleteAudio);
            aTransmitterList.Add(aRtpTransmitter);
        }
        if (aTransmitterList.Count > 0)
        {
            // The stream comes from the base's GetConnection, not from a field of this class; the
            // call blocks until ReadInterleavedFrames returns.
            InterleavedPacketReader2 aRtspReceiveRunner = new InterleavedPacketReader2(GetConnection.GetStream(), aTransmitterList);
            aRtspReceiveRunner.ReadInterleavedFrames(aCancellationToken);
        }
        else
            throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
