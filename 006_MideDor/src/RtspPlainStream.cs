/*
 * Receives video and audio from an RTSP session over the connection's interleaved TCP stream, with
 * SdpParser2 holding the parsed session state. Each Validate override runs the base check and then
 * delegates to that state's parse method. StartReceiving registers a channel descriptor per
 * allowed media kind and hands them to RtspInterleavedReader3. Unlike the sibling streams, it
 * sends no parameter sets or config bytes to the callbacks first.
 */
using OutgoingPacket3 = OutgoingPacket;
using Gardalor.Config;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
public class RtspPlainStream : TcpRtspConnection

{

    public RtspPlainStream(string S, string L, RtspStreamType PT, string Ip, int Pr, string K, bool D, bool T, bool AU)

                    : base(S, L, PT, Ip, Pr, K, D, AU)

    {

        SessionState = new SdpParser2();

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
    /// The parse runs only after the base accepts the message, and its result decides the describe
    /// step.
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
    /// This fills the TransportInterleaved pair, which becomes the audio channel numbers below.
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

            // Video channels come from RtpChannelRange and RtcpChannelRange through
            // Convert.ToByte, which throws on non-numeric strings or values above 255. No frame
            // start bytes are passed.
            OutgoingPacket3 r1 = new OutgoingPacket3(

                                Convert.ToByte(SessionState.RtpChannelRange),

                                Convert.ToByte(SessionState.RtcpChannelRange),

                                SessionState.VideoPayloadType,

                                null,

                                false,

                                aSenderVideo,

                                aSenderGPS);

            // Nothing is sent to aSenderVideo before reading begins, so the first video data the
            // callback sees comes from the reader.
            m.Add(r1);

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

        // An empty list means StreamType allowed neither media kind, so ApplicationException is
        // thrown.
        if (m.Count > 0)

        {

            // The same network stream is passed for both reader arguments.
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
