/*
 * Specializes a tunnelled RTSP client by keeping its session state in an RtspSession3 and chaining
 * extra parsing onto each handshake step. Every Parse override first requires the base class to
 * accept the response, then lets the session object parse the same text. StartStreaming runs after
 * the handshake: it turns the negotiated stream type and channel numbers into receive channels and
 * hands them to an interleaved reader.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using MideDor.DevCon.Sellaro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspStreamSource6 : TunnelledRtspClient
{
    /// <summary>
    /// The constructor arguments are copied onto the session exactly as paired below, so any code
    /// reading these session properties sees the matching argument values.
    /// </summary>
    public RtspStreamSource6(string host, string port, RtspStreamType streamType, string rtspOnvifIp, int rtspOnvifPort, string rtspOnvifUrl, bool isCpOnvif, 
        bool isAxis, bool isPanasonic, bool isPelco, bool isMips, bool refResOnvifPortalInsteadRtspPortal)
        : base(host, port, streamType, rtspOnvifIp, rtspOnvifPort, rtspOnvifUrl, isCpOnvif, refResOnvifPortalInsteadRtspPortal)
    {
        ConnectionState = new RtspSession3();
        ConnectionState.IsEncrypted = true;
        ConnectionState.ServerName = host;
        ConnectionState.ContentType = port;

        ConnectionState.IsPaused = isAxis;
        ConnectionState.IsVideoEnabled = isPelco;
        ConnectionState.RequestedStreamType = streamType;
        ConnectionState.IsAuthenticated = isPanasonic;
        ConnectionState.IsMips = isMips;
        ConnectionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", rtspOnvifIp, rtspOnvifPort, UrlSuffix);
    }

    /// <summary>
    /// Adds nothing to the base check and returns its result unchanged.
    /// </summary>
    protected override bool ParseOptionsResponse(String response)
    {
        if (!base.ParseOptionsResponse(response))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A DESCRIBE succeeds only if both the base check and the session's SDP parse return true.
    /// </summary>
    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }

        return ConnectionState.ParseSdp(response, true);
    }

    protected override bool ParseVideoSetupResponse(string response)
    {
        if (!base.ParseVideoSetupResponse(response))
        {
            return false;
        }

        return ConnectionState.ParseSetupResponse(response, true);
    }

    /// <summary>
    /// Audio SETUP uses the session's transport parser rather than the full setup parser used for
    /// video.
    /// </summary>
    protected override bool ParseAudioSetupResponse(string response)
    {
        if (!base.ParseAudioSetupResponse(response))
        {
            return false;
        }

        return ConnectionState.ParseTransport(response, true);
    }

    /// <summary>
    /// Builds up to two channels from ActualStreamType, as negotiated during setup, rather than the
    /// requested type.
    /// </summary>
    public override void StartStreaming(Action<byte[], bool> videoDataCallback, Action<byte[], bool> audioDataCallback,
        Action<byte[]> jpgDataCallback, CancellationToken externToken)
    {
        List < ReceiveChannel > channels = new List < ReceiveChannel >();

        if (ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio ||
            ConnectionState.ActualStreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws if a channel number does not fit in a byte.
            ReceiveChannel videoChannel = new ReceiveChannel(Convert.ToByte(ConnectionState.RtpChannel),
                                                     Convert.ToByte(ConnectionState.RtcpChannel),
                                                     ConnectionState.VideoPayloadType,
                                                     null,
                                                     false,
                                                     videoDataCallback,
                                                     jpgDataCallback);

            channels.Add(videoChannel);

            // Config bytes are delivered first, flagged true, only when longer than 4 bytes; null
            // or shorter data is skipped.
            if ((ConnectionState as RtspSession3).VideoConfigBytes != null && 
                (ConnectionState as RtspSession3).VideoConfigBytes.Length > 4)
            {
                videoDataCallback((ConnectionState as RtspSession3).VideoConfigBytes, true);
            }

        }

        if (ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio ||
            ConnectionState.ActualStreamType == RtspStreamType.AudioOnly)
        {

            ReceiveChannel audioChannel = new ReceiveChannel(Convert.ToByte(ConnectionState.AudioRtpChannel),
                                                      Convert.ToByte(ConnectionState.AudioRtcpChannel),
                                                      ConnectionState.AudioPayloadType,
                                                      null,
                                                      false,
                                                      audioDataCallback,
                                                      jpgDataCallback);
            channels.Add(audioChannel);
        }

        // An empty list means ActualStreamType matched none of the three handled values.
        if (channels.Count > 0)
        {
            // The reader receives the control and data socket streams plus the session, and stops
            // according to externToken.
            RtspInterleavedReader5 reader = new RtspInterleavedReader5(ControlSocket.GetStream(),
                                            DataSocket.GetStream(), channels, ConnectionState);
            reader.ReceivePackets(externToken);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
