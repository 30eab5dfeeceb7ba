/*
 * Receives an H.264 RTSP stream over the TCP connection, with an H.264 SDP parser as StreamState.
 * As in the generic TCP source, each Parse override lets the base check for a 200 status before
 * the parser reads the reply. StartReceiving builds one transmitter per negotiated track and gives
 * the video transmitter the H.264 frame start bytes. It pushes the SPS and PPS from the SDP to the
 * video callback, then blocks while reading interleaved packets from the connection.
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

public class TcpRtspVideoSource : TcpRtspSourceBase
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    public TcpRtspVideoSource(string username, string password, RtspStreamType aRtspStreamType, string aIP, int aPort, string aStreamID, Boolean aIsVideo,
              Boolean aIsPrimary)
        : base(username, password, aRtspStreamType, aIP, aPort, aStreamID, aIsVideo, aIsPrimary)
    {
        // The casts in StartReceiving rely on StreamState staying this H264SdpParser2.
        StreamState = new H264SdpParser2();
        StreamState.RequestedStreamType = aRtspStreamType;
        StreamState.ControlUrl = String.Format("rtsp://{0}:{1}{2}", aIP, aPort, aStreamID);
    }

    protected override Boolean ParseDescribeResponse(String aAnswer)
    {
        if (!base.ParseDescribeResponse(aAnswer))
            return false;

        // Runs only after the base has seen a 200 status; the parser's answer then decides the
        // step.
        return StreamState.ParseMediaDescription(aAnswer, false);
    }

    protected override Boolean ParseSetupVideoResponse(String aAnswer)
    {
        if (!base.ParseSetupVideoResponse(aAnswer))
            return false;

        // Video SETUP replies go to ParseSessionTransport, while audio replies go to
        // ParseSetupResponse.
        return StreamState.ParseSessionTransport(aAnswer, false);
    }

    protected override Boolean ParseSetupAudioResponse(String aAnswer)
    {
        if (!base.ParseSetupAudioResponse(aAnswer))
            return false;

        return StreamState.ParseSetupResponse(aAnswer, false);
    }

    public override void StartReceiving(Action<Byte[], Boolean> OnReceiveCompleteVideo, Action<Byte[], Boolean> OnReceiveCompleteAudio, CancellationToken aCancellationToken)
    {
        List<RTPTransmitter> aTransmitterList = new List<RTPTransmitter>();

        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // The H.264 start bytes from FrameStartCodes go to the video transmitter, where the
            // generic source passes null.
            RTPTransmitter aRtpTransmitter = new RTPTransmitter(Convert.ToByte(StreamState.InterleavedRtpChannel), Convert.ToByte(StreamState.InterleavedRtcpChannel),
                StreamState.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264), false, OnReceiveCompleteVideo);
            aTransmitterList.Add(aRtpTransmitter);

            // Called on this thread before the reader starts, so the consumer gets SPS and then
            // PPS, both flagged true, ahead of any frame data.
            OnReceiveCompleteVideo(((H264SdpParser2)StreamState).SpsBytes, true);
            OnReceiveCompleteVideo(((H264SdpParser2)StreamState).PpsBytes, true);
        }
        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio takes its own channel pair from the audio SETUP and no start bytes.
            RTPTransmitter aRtpTransmitter = new RTPTransmitter(Convert.ToByte(StreamState.SetupInterleavedRtpChannel), Convert.ToByte(StreamState.SetupInterleavedRtcpChannel),
                StreamState.AudioPayloadType, null, false, OnReceiveCompleteAudio);
            aTransmitterList.Add(aRtpTransmitter);
        }

        if (aTransmitterList.Count > 0)
        {
            // Blocks until ReadInterleavedFrames returns, and the token is handed on to it; with
            // VideoAndAudio, both transmitters share this one stream.
            InterleavedPacketReader2 aRtspReceiveRunner = new InterleavedPacketReader2(RtspConnection.GetStream(), aTransmitterList);
            aRtspReceiveRunner.ReadInterleavedFrames(aCancellationToken);
        }
        else
            throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
