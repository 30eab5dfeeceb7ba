/*
 * Three RTSP clients over the HTTP-tunnel base, differing only in which parser object they install
 * as SessionInfo and in what they send to the video callback before reading starts. Each
 * constructor passes the connection settings to the base and copies the credentials and handshake
 * flags into its parser. Each handshake override runs the base check first and only then lets the
 * parser read the response, so the step fails if either rejects it. StartReceiving, used after
 * negotiation, builds one RtpSendRequest per negotiated medium and hands them to an
 * RtspInterleavedReader8 that runs on the calling thread with the given cancellation token.
 */
using System;
using System.Collections.Generic;

using MideDor.DevCon.CNB.Basic.RTP.Core;

using System.Net.Sockets;
using System.Threading;


using Gardalor.Config;

using MacroscopSDK;

/// <summary>
/// Client whose parser is SdpResponseParser2; it is the only one of the three that gives the video
/// request H264 frame start bytes and sends SPS and PPS to the consumer ahead of the stream.
/// </summary>
public class RtspClientSettingsStream : HttpTunnelRtspClient
{
    /// <summary>
    /// Only tcp_connect_forced and post_set_parameter go to the base; the other flags and the
    /// credentials live on the parser, so handshake code that reads them must go through
    /// SessionInfo.
    /// </summary>
    public RtspClientSettingsStream(string user, string password, RtspStreamType streamtype, string host, int port, string path, bool tcp_connect_forced, bool use_web_auth, bool pre_options, bool pre_describe, bool pre_setup, bool post_describe, bool post_set_parameter)
        : base(user, password, streamtype, host, port, path, tcp_connect_forced, post_set_parameter)
    {
        // SessionInfo is replaced here, after the base constructor has run, so the casts to
        // SdpResponseParser2 in StartReceiving rely on this assignment not being changed later.
        SessionInfo = new SdpResponseParser2();
        SessionInfo.IsConnected = true;
        SessionInfo.Location = user;
        SessionInfo.Accept = password;
        SessionInfo.UseAuthentication = use_web_auth;
        SessionInfo.IsPlaying = pre_options;
        SessionInfo.AllowTcpInterleaving = pre_describe;
        SessionInfo.pre_setup = pre_setup;
        SessionInfo.HasAudioConfig = post_describe;
        SessionInfo.RequestedStreamType = streamtype;
        SessionInfo.ContentBase = String.Format("rtsp://{0}:{1}{2}", host, port, RequestPath);
    }

    /// <summary>
    /// Adds no check of its own; the result is exactly the base result.
    /// </summary>
    protected override bool IsOptionsResponseOk(string response)
    {
        if (!base.IsOptionsResponseOk(response))
        {
            return false;
        }

        return true;
    }
    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }
        // The base check must pass before the SDP is parsed; the parser's result then decides
        // whether DESCRIBE is accepted.
        return SessionInfo.ParseSdp(response, true);
    }

    protected override bool IsSetupResponseOk(string response)
    {
        if (!base.IsSetupResponseOk(response))
        {
            return false;
        }
        // A SETUP reply is accepted only if both the base and ParseSetupResponse accept it.
        return SessionInfo.ParseSetupResponse(response, true);
    }


    protected override bool IsSessionSetupResponseOk(string response)
    {
        if (!base.IsSessionSetupResponseOk(response))
        {
            return false;
        }
        // Transport parsing happens only after the base accepts the session setup reply.
        return SessionInfo.ParseTransport(response, true);
    }


    public override void StartReceiving(Action<byte[], bool> videodata, Action<byte[], bool> audiodata, Action<byte[]> test_data, CancellationToken cancel)
    {
        // Collects one request per medium; if it stays empty the method throws instead of starting
        // a reader.
        List<RtpSendRequest> m_udp_threads = new List<RtpSendRequest>();

        // Video uses RtpChannel and RtcpChannel, while audio uses the Transport channel pair;
        // Convert.ToByte throws if a channel value falls outside 0 to 255.
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // The start codes for H264 passed here are the difference from the other two clients,
            // which pass null.
            RtpSendRequest video_udp = new RtpSendRequest(
                            Convert.ToByte(SessionInfo.RtpChannel),
                            Convert.ToByte(SessionInfo.RtcpChannel),
                            SessionInfo.VideoPayloadNumber, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264), false,
                            videodata, test_data);
            m_udp_threads.Add(video_udp);
            // SPS and then PPS go to the consumer with the flag set to true before the reader
            // runs, so the decoder has its parameter sets before the first video frame arrives.
            videodata((SessionInfo as SdpResponseParser2).VideoSpsBytes, true);
            videodata((SessionInfo as SdpResponseParser2).VideoPpsBytes, true);
        }
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            RtpSendRequest audio_udp = new RtpSendRequest(
                        Convert.ToByte(SessionInfo.TransportRtpChannel),
                        Convert.ToByte(SessionInfo.TransportRtcpChannel),
                        SessionInfo.AudioPayloadType, null, false,
                        audiodata, test_data);
            m_udp_threads.Add(audio_udp);

        }
        // Zero requests means NegotiatedStreamType matched neither branch, so nothing could be
        // received.
        if (m_udp_threads.Count > 0)
        {
            // The reader gets the control socket's stream, the data socket's stream, the requests
            // and the parser, and Run blocks here with the token.
            RtspInterleavedReader8 rec = new RtspInterleavedReader8(m_tcpsocket.GetStream(), DataSocket.GetStream(), m_udp_threads, SessionInfo);
            rec.Run(cancel);
        }
        else
        {
            // Thrown as ApplicationException when no medium was negotiated, before any stream is
            // read.
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }

}

/// <summary>
/// Client using RtspResponseParser4 that sends nothing to the callbacks before the reader starts
/// and gives no start codes for either medium.
/// </summary>
public class RtspClientBasicStream : HttpTunnelRtspClient
{
    public RtspClientBasicStream(string user, string password, RtspStreamType streamtype, string host, int port, string path, bool tcp_connect_forced, bool use_web_auth, bool pre_options, bool pre_describe, bool pre_setup, bool post_describe, bool post_set_parameter)
        : base(user, password, streamtype, host, port, path, tcp_connect_forced, post_set_parameter)
    {
        // Same setup as the other clients, only with this parser type.
        SessionInfo = new RtspResponseParser4();
        SessionInfo.IsConnected = true;
        SessionInfo.Location = user;
        SessionInfo.Accept = password;
        SessionInfo.UseAuthentication = use_web_auth;
        SessionInfo.IsPlaying = pre_options;
        SessionInfo.AllowTcpInterleaving = pre_describe;
        SessionInfo.pre_setup = pre_setup;
        SessionInfo.HasAudioConfig = post_describe;
        SessionInfo.RequestedStreamType = streamtype;
        SessionInfo.ContentBase = String.Format("rtsp://{0}:{1}{2}", host, port, RequestPath);
    }

    protected override bool IsOptionsResponseOk(string response)
    {
        if (!base.IsOptionsResponseOk(response))
        {
            return false;
        }

        return true;
    }
    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }
        return SessionInfo.ParseSdp(response, true);
    }

    protected override bool IsSetupResponseOk(string response)
    {
        if (!base.IsSetupResponseOk(response))
        {
            return false;
        }
        return SessionInfo.ParseSetupResponse(response, true);
    }


    protected override bool IsSessionSetupResponseOk(string response)
    {
        if (!base.IsSessionSetupResponseOk(response))
        {
            return false;
        }
        return SessionInfo.ParseTransport(response, true);
    }


    public override void StartReceiving(Action<byte[], bool> videodata, Action<byte[], bool> audiodata, Action<byte[]> test_data, CancellationToken cancel)
    {
        List<RtpSendRequest> m_udp_threads = new List<RtpSendRequest>();

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Null start codes here, unlike the SdpResponseParser2 client.
            RtpSendRequest video_udp = new RtpSendRequest(
                            Convert.ToByte(SessionInfo.RtpChannel),
                            Convert.ToByte(SessionInfo.RtcpChannel),
                            SessionInfo.VideoPayloadNumber, null, false,
                            videodata, test_data);
            m_udp_threads.Add(video_udp);
        }
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            RtpSendRequest audio_udp = new RtpSendRequest(
                        Convert.ToByte(SessionInfo.TransportRtpChannel),
                        Convert.ToByte(SessionInfo.TransportRtcpChannel),
                        SessionInfo.AudioPayloadType, null, false,
                        audiodata, test_data);
            m_udp_threads.Add(audio_udp);

        }
        // With no request built the method throws; otherwise it blocks in the reader.
        if (m_udp_threads.Count > 0)
        {
            RtspInterleavedReader8 rec = new RtspInterleavedReader8(m_tcpsocket.GetStream(), DataSocket.GetStream(), m_udp_threads, SessionInfo);
            rec.Run(cancel);
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }

}

/// <summary>
/// Client using RtspResponseParser3 that can send a single config buffer to the video callback
/// before reading starts.
/// </summary>
public class OpenRtspStreamTestByClient : HttpTunnelRtspClient
{
    public OpenRtspStreamTestByClient(string user, string password, RtspStreamType streamtype, string host, int port, string path, bool tcp_connect_forced, bool use_web_auth, bool pre_options, bool pre_describe, bool pre_setup, bool post_describe, bool post_set_parameter)
        : base(user, password, streamtype, host, port, path, tcp_connect_forced, post_set_parameter)
    {
        // StartReceiving casts SessionInfo to RtspResponseParser3, so it must keep this type.
        SessionInfo = new RtspResponseParser3();
        SessionInfo.IsConnected = true;
        SessionInfo.Location = user;
        SessionInfo.Accept = password;
        SessionInfo.UseAuthentication = use_web_auth;
        SessionInfo.IsPlaying = pre_options;
        SessionInfo.AllowTcpInterleaving = pre_describe;
        SessionInfo.pre_setup = pre_setup;
        SessionInfo.HasAudioConfig = post_describe;
        SessionInfo.RequestedStreamType = streamtype;
        SessionInfo.ContentBase = String.Format("rtsp://{0}:{1}{2}", host, port, RequestPath);
    }

    protected override bool IsOptionsResponseOk(string response)
    {
        if (!base.IsOptionsResponseOk(response))
        {
            return false;
        }

        return true;
    }
    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }
        return SessionInfo.ParseSdp(response, true);
    }

    protected override bool IsSetupResponseOk(string response)
    {
        if (!base.IsSetupResponseOk(response))
        {
            return false;
        }
        return SessionInfo.ParseSetupResponse(response, true);
    }


    protected override bool IsSessionSetupResponseOk(string response)
    {
        if (!base.IsSessionSetupResponseOk(response))
        {
            return false;
        }
        return SessionInfo.ParseTransport(response, true);
    }


    public override void StartReceiving(Action<byte[], bool> videodata, Action<byte[], bool> audiodata, Action<byte[]> test_data, CancellationToken cancel)
    {
        List<RtpSendRequest> m_udp_threads = new List<RtpSendRequest>();

        // The video request is added before the config check, so video is received even when no
        // config is sent.
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            RtpSendRequest video_udp = new RtpSendRequest(
                            Convert.ToByte(SessionInfo.RtpChannel),
                            Convert.ToByte(SessionInfo.RtcpChannel),
                            SessionInfo.VideoPayloadNumber, null, false,
                            videodata, test_data);
            m_udp_threads.Add(video_udp);
            // The config is sent only when present and longer than four bytes, e.g. a 4-byte
            // buffer is skipped and a 5-byte one is sent with the flag set to true.
            if ((SessionInfo as RtspResponseParser3).ConfigBytes != null && (SessionInfo as RtspResponseParser3).ConfigBytes.Length > 4)
            {
                videodata((SessionInfo as RtspResponseParser3).ConfigBytes, true);
            }
        }
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio || SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Audio setup is the same in all three clients: the Transport channel pair,
            // AudioPayloadType and no start codes.
            RtpSendRequest audio_udp = new RtpSendRequest(
                        Convert.ToByte(SessionInfo.TransportRtpChannel),
                        Convert.ToByte(SessionInfo.TransportRtcpChannel),
                        SessionInfo.AudioPayloadType, null, false,
                        audiodata, test_data);
            m_udp_threads.Add(audio_udp);

        }
        if (m_udp_threads.Count > 0)
        {
            // Runs on the calling thread with the same two streams as the other clients.
            RtspInterleavedReader8 rec = new RtspInterleavedReader8(m_tcpsocket.GetStream(), DataSocket.GetStream(), m_udp_threads, SessionInfo);
            rec.Run(cancel);
        }
        else
        {
            // Reached only when neither video nor audio was negotiated.
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }

}
