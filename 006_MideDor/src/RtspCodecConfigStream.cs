/*
 * Receives video and audio from an RTSP session over the connection's interleaved TCP stream, with
 * RtspResponseParser9 holding the parsed session state. Each Validate override runs the base check
 * and then passes the response text to that state's matching parse method. StartReceiving builds a
 * channel descriptor for each media kind StreamType allows, forwards ConfigBytes to the video
 * callback when long enough, and hands the descriptors to RtspInterleavedReader3.
 */
using OutgoingPacket3 = OutgoingPacket;
using Gardalor.Config;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
public class RtspCodecConfigStream : TcpRtspConnection

{

    public RtspCodecConfigStream(string S, string L, RtspStreamType PT, string Ip, int Pr, string K, bool D, bool T, bool AU)
                    : base(S, L, PT, Ip, Pr, K, D, AU)

    {

        SessionState = new RtspResponseParser9();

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
    /// The parse runs only when the base check accepts the message. Its result decides whether the
    /// describe step succeeds.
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
    /// This fills the TransportInterleaved pair used below for audio, separate from the
    /// RtpChannelRange pair used for video.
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

            // Channel strings go through Convert.ToByte, so a non-numeric value or one above 255
            // throws here. No frame start bytes are given, unlike the SessionDescription-based
            // stream.
            OutgoingPacket3 r1 = new OutgoingPacket3(

                                Convert.ToByte(SessionState.RtpChannelRange),

                                Convert.ToByte(SessionState.RtcpChannelRange),

                                SessionState.VideoPayloadType,

                                null,

                                false,

                                aSenderVideo,

                                aSenderGPS);

            m.Add(r1);



            // ConfigBytes reach the video callback, flagged true, only when non-null and longer
            // than 4 bytes. Otherwise nothing is sent, and receiving still goes on.
            if ((SessionState as RtspResponseParser9).ConfigBytes != null && (SessionState as RtspResponseParser9).ConfigBytes.Length > 4)
            {
                aSenderVideo((SessionState as RtspResponseParser9).ConfigBytes, true);
            }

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

        // With no descriptor, StreamType allowed neither video nor audio, and ApplicationException
        // is thrown.
        if (m.Count > 0)

        {

            // The connection's network stream is passed as both reader arguments, together with
            // the shared session state.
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
