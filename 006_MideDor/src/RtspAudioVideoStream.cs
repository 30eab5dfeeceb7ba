/*
 * Receives video and audio from an RTSP session over the connection's interleaved TCP stream, with
 * SessionDescription holding the parsed session state. Each Validate override runs the base check
 * and then hands the response to the matching SessionState parser. StartReceiving builds one
 * channel descriptor per media kind that the parsed StreamType allows, sends the H.264 parameter
 * sets to the video callback, then passes the descriptors to RtspInterleavedReader3.
 */
using OutgoingPacket3 = OutgoingPacket;
using Gardalor.Config;
using Basic.Deprecated;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
public class RtspAudioVideoStream : TcpRtspConnection
{
    public RtspAudioVideoStream(string S, string L, RtspStreamType PT, string Ip, int Pr, string K, bool D, bool T, bool AU)

                    : base(S, L, PT, Ip, Pr, K, D, AU)

    {

        SessionState = new SessionDescription();

        SessionState.HasSupport = false;

        SessionState.AuthorizationHeader = S;

        SessionState.UserAgent = L;

        SessionState.IsInitialized = T;

        SessionState.RequestedStreamType = PT;

        SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", Ip, Pr, Password);

    }



    protected override bool ValidateOptionsResponse(string sRtspMessage)
    {
        if (!base.ValidateOptionsResponse(sRtspMessage))
            return false;
        return true;
    }

    /// <summary>
    /// ParseDescribe sets StreamType and the SPS/PPS that StartReceiving reads, and it returns
    /// false when the video payload type or the comma-separated parameter sets are missing.
    /// </summary>
    protected override bool ValidateDescribeResponse(string sRtspMessage)
    {
        if (!base.ValidateDescribeResponse(sRtspMessage))
            return false;
        return SessionState.ParseDescribe(sRtspMessage, false);
    }

    protected override bool ValidateSetupResponse(string sRtspMessage)
    {
        if (!base.ValidateSetupResponse(sRtspMessage))
            return false;
        return SessionState.ParseSessionHeaders(sRtspMessage, false);
    }

    /// <summary>
    /// This fills the TransportInterleaved pair, which StartReceiving uses for the audio channels,
    /// while the setup parse fills the video pair.
    /// </summary>
    protected override bool ValidateSessionSetupResponse(string sRtspMessage)
    {
        if (!base.ValidateSessionSetupResponse(sRtspMessage))
            return false;
        return SessionState.ParseTransport(sRtspMessage, false);
    }

    public override void StartReceiving(Action<byte[], bool> aSenderVideo, Action<byte[], bool> aSenderAudio, Action<byte[]> aSenderGPS, CancellationToken aCancellationToken)
    {

        List<OutgoingPacket3> m = new List<OutgoingPacket3>();

        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.VideoOnly)

        {

            // Convert.ToByte parses the channel strings as decimal, so a non-numeric value or one
            // above 255 throws before reading starts. Only the video descriptor gets the H.264
            // frame start bytes.
            OutgoingPacket3 r1 = new OutgoingPacket3(

                                Convert.ToByte(SessionState.RtpChannelRange),

                                Convert.ToByte(SessionState.RtcpChannelRange),

                                SessionState.VideoPayloadType,

                                FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264),

                                false,

                                aSenderVideo,

                                aSenderGPS);

            m.Add(r1);



            // SPS and then PPS, already prefixed with frame start bytes, are sent flagged true
            // before the reader starts, so the video callback has both sets before any frame.
            aSenderVideo((SessionState as SessionDescription).SpropSps, true);



            aSenderVideo((SessionState as SessionDescription).SpropPps, true);



        }

        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.AudioOnly)

        {

            OutgoingPacket3 r1 = new OutgoingPacket3(

                                 Convert.ToByte(SessionState.TransportInterleaved),

                                 Convert.ToByte(SessionState.TransportRtcpInterleaved),

                                 SessionState.AudioPayloadType,

                                 null,

                                 false,

                                 aSenderAudio,

                                 aSenderGPS);

            m.Add(r1);





        }

        // An empty list means StreamType allowed neither video nor audio, and receiving fails with
        // ApplicationException.
        if (m.Count > 0)

        {

            RtspInterleavedReader3 reader =

                  new RtspInterleavedReader3(Connection.GetStream(), Connection.GetStream(), m, SessionState);

            reader.ReadInterleavedStream(aCancellationToken);

        }

        else

        {

            throw new ApplicationException("Не удалось запустить прием данных по RTSP");

        }

    }

}
