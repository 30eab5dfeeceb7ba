/*
 * Receives an RTSP stream over the TCP connection, with a generic SDP parser as the shared
 * StreamState. The constructor sets the requested stream type and the control URL. Each Parse
 * override first lets the base check for a 200 status, then has the parser read the same reply, so
 * StreamState is filled from DESCRIBE, video SETUP and audio SETUP in turn. StartReceiving then
 * turns the negotiated channels and payload types into one transmitter per track and blocks while
 * reading interleaved packets from the connection stream.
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

public class TcpRtspSource : TcpRtspSourceBase  
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    public TcpRtspSource(string username, string password, RtspStreamType aRtspStreamType, string aIP, int aPort, string aStreamID, Boolean aIsVideo,
              Boolean aIsPrimary)
        : base(username, password, aRtspStreamType, aIP, aPort, aStreamID, aIsVideo, aIsPrimary)
    {
        StreamState = new GenericSdpParser();
        StreamState.RequestedStreamType = aRtspStreamType;
        StreamState.ControlUrl = String.Format("rtsp://{0}:{1}{2}", aIP, aPort, aStreamID);
    }

    protected override Boolean ParseDescribeResponse(String aAnswer)
    {
        // The base check rejects anything but a 200 reply before the parser sees it; after that,
        // the parser's result decides the step.
        if (!base.ParseDescribeResponse(aAnswer))
            return false;  

        return StreamState.ParseMediaDescription(aAnswer, false);
    }

    protected override Boolean ParseSetupVideoResponse(String aAnswer)
    {
        if (!base.ParseSetupVideoResponse(aAnswer))
            return false;   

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
            // The video transmitter gets null where the H.264 source passes frame start bytes;
            // Convert.ToByte throws when a channel value does not fit 0–255.
            RTPTransmitter aRtpTransmitter = new RTPTransmitter(Convert.ToByte(StreamState.InterleavedRtpChannel), Convert.ToByte(StreamState.InterleavedRtcpChannel),
                StreamState.VideoPayloadType, null, false, OnReceiveCompleteVideo);
            aTransmitterList.Add(aRtpTransmitter);
        }
        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio uses the channel pair taken from the audio SETUP reply, separate from the
            // video pair.
            RTPTransmitter aRtpTransmitter = new RTPTransmitter(Convert.ToByte(StreamState.SetupInterleavedRtpChannel), Convert.ToByte(StreamState.SetupInterleavedRtcpChannel),
                StreamState.AudioPayloadType, null, false, OnReceiveCompleteAudio);
            aTransmitterList.Add(aRtpTransmitter);
        }

        if (aTransmitterList.Count > 0)
        {
            // The reader gets the whole list, so with VideoAndAudio both tracks are read from one
            // stream; this method returns only when ReadInterleavedFrames does.
            InterleavedPacketReader2 aRtspReceiveRunner = new InterleavedPacketReader2(RtspConnection.GetStream(), aTransmitterList);
            aRtspReceiveRunner.ReadInterleavedFrames(aCancellationToken);
        }
        else
            throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
