/*
 * Runs an RTSP session tunnelled through HTTP, using two TCP connections tied together by one
 * shared x-sessioncookie value. Connect opens the GET connection first and requires a 200 reply on
 * it, then opens the POST connection. From then on, SendRequest writes every command except Init1
 * to the POST socket, and ReceiveResponse always reads from the GET socket. Each RTSP request is
 * built as plain text and then Base64-encoded as a whole. The H.264 and MJPEG subclasses add SDP
 * and transport parsing through StreamState2, then read interleaved RTP data from the GET stream.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.Config;
using MideDor.DevCon.Ganz;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using System.Threading;
using System.Collections.Concurrent;
using MideDor.DevCon.Ganz.Basic.RTP;
using System.Net.Sockets;
using System.Net;
using RtspCommandType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
// The tunnel clients' Base64 encoder, RTSP reply field reader and configuration-header state parser are the built
// BitConverterHelper.ToBase64Ascii, ResponseParser.GetFieldValue and CameraRtspSessionState (as in GanzRtspTcpSession.cs).
using HeaderParser = ResponseParser;
using MjpegTrackParser = CameraRtspSessionState;

/// <summary>
/// Поток RTP с авторизацией, туннелированный через HTTP
/// Параметры, отличные от родительского класса:
/// Соединение устанавливается двумя сокетами: GET для приема ответов и POST для отправки команд
/// Команды RTSP перед отправкой кодируются в Base64
/// </summary>
public abstract class RtspTunnelClientBase2: RtspSessionBase6
{
    //Сокет запроса GET
    protected TcpClient GetConnection;
    //Сокет запроса POST
    protected TcpClient PostConnection;
    //Переопределеяем для того, чтобы была короче команда и стояла 1.1.
    protected string HttpVersionPrefix = "HTTP/1.";

    /// <summary>
    /// Passes every argument to the base session unchanged; the tunnel sockets stay null until
    /// Connect runs.
    /// </summary>
    public RtspTunnelClientBase2(string login, string password, RtspStreamType streamType, string host, int port, string path, bool useTcp, bool keepAlive): base(login, password, streamType, host, port, path, useTcp, keepAlive)
    {
        
    }

    /// <summary>
    /// Masks everything after "Authorization: Basic " up to the end of that line, so logged
    /// requests never show the encoded value; "Authorization: Basic abc==\r\n" becomes
    /// "Authorization: Basic ***\r\n".
    /// </summary>
    private static string HideAuthorization(string request)
    {
        return Regex.Replace(request, "Authorization: Basic [^\r\n]*", "Authorization: Basic ***");
    }

    public override bool StopSession()
    {
        // The base teardown runs first. Each socket is then closed in its own try block, so a
        // failure on GET still lets POST close. Any failure turns the result false.
        bool result = base.StopSession();
        try
        {
            if (GetConnection != null)
            {
                GetConnection.Close();
                // Nulling the field makes a second StopSession call skip this socket instead of
                // closing it again.
                GetConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            result = false;
        }
        try
        {
            if (PostConnection != null)
            {
                PostConnection.Close();
                PostConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            result = false;
        }
        return result;
    }

    protected override bool Connect()
    {
        try
        {
            // The same cookie goes into both the GET and the POST so the server can pair the two
            // connections. A new Guid gives each session its own cookie.
            string sessionCookie = Guid.NewGuid().ToString("N");

            // Both sockets are created here, but GET connects only at the line that calls
            // GetConnection.Connect. POST connects only after GET has returned a 200 reply.
            GetConnection = SocketFactory.CreateClient(UseTcpTransport, KeepAlive);
            // The request line ends in HttpVersionPrefix plus "1", giving "HTTP/1.1". The
            // Authorization line is added unless ServerAddress and ResourcePath are both empty.
            // When it is left out, the format has no {6} placeholder and the last argument is
            // ignored.
            string getRequest = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ResourcePath) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", new object[]
            {
                Credentials,
                HttpVersionPrefix,
                sessionCookie,
                ClientInfo.UserAgent,
                Password,
                _rtspTimeoutMs,
                BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", ServerAddress, ResourcePath))
            });

            PostConnection = SocketFactory.CreateClient(UseTcpTransport, KeepAlive);
            // Content-Length is written as "32767 " with a trailing space. No body is sent here;
            // later encoded commands go out on this same socket through SendRequest.
            string postRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ResourcePath) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", new object[]
            {
                Credentials,
                HttpVersionPrefix,
                sessionCookie,
                32767.ToString() + " ",
                ClientInfo.UserAgent,
                Password,
                BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", ServerAddress, ResourcePath))
            });

            GetConnection.Connect(Password, _rtspTimeoutMs);
            Logger.Log("Начинается отправление GET-запроса." + Environment.NewLine + "Запрос: " + HideAuthorization(getRequest));
            // Init1 routes the write to the GET socket; see the routing in SendRequest.
            if (!SendRequest(getRequest, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }
            string getResponse;
            // The reply is read from the GET stream using HeaderTerminator; null means the read
            // failed or threw.
            if ((getResponse = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            Logger.Log("Принят ответ на GET-запрос." + Environment.NewLine + "Ответ: " + getResponse);
            // The status token is read after the "HTTP/1." prefix, with spaces as delimiters. A
            // non-numeric token makes Convert.ToInt32 throw, and the catch below turns that into
            // false.
            string statusCode = HeaderParser.GetFieldValue(getResponse, HttpVersionPrefix, new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            // Any status other than 200, or an empty token, stops the setup before the POST socket
            // is connected.
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            // The POST socket gets no reply read here, because all responses, including later RTSP
            // replies, are read from the GET stream.
            PostConnection.Connect(Password, _rtspTimeoutMs);
            Logger.Log("Начинается отправление POST-запроса." + Environment.NewLine + "Запрос: " + HideAuthorization(postRequest));
            if (!SendRequest(postRequest, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            // True means only that GET got 200 and the POST headers were written; nothing on the
            // POST side has been answered yet.
            return true;
        }
        catch (Exception ex)
        {
            // Any exception during setup is logged and reported as false. Sockets already opened
            // stay assigned until StopSession closes them.
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    protected override bool SendRequest(string request, RtspCommandType commandType)
    {
        try
        {
            // Init1 is the only command type written to the GET socket; every other type,
            // including Init2 and all RTSP commands, goes to POST.
            if (commandType == RtspCommandType.Init1)
            {
                if (GetConnection != null && GetConnection.GetStream() != null)
                {
                    return RtspSessionBase6.WriteRequest(GetConnection.GetStream(), request, commandType);
                }
            }
            else
            {
                if (PostConnection != null && PostConnection.GetStream() != null)
                {
                    return RtspSessionBase6.WriteRequest(PostConnection.GetStream(), request, commandType);
                }
            }
            // Returns false when the target socket is null or its stream is null.
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
    {
        try
        {
            // The commandType is passed through but never changes the socket: replies are always
            // read from GET.
            if (GetConnection != null && GetConnection.GetStream() != null)
            {
                return RtspSessionBase6.ReadRtspResponse(GetConnection.GetStream(), HeaderTerminator, timeout, commandType);
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override string BuildDescribeRequest()
    {
        // CSeq uses the current SequenceNumber and then increments it. Building any request uses
        // up one sequence number, even if the request is never sent.
        string request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n" + (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ResourcePath) ? "" : "Authorization: Basic {4}\r\n") + "\r\n", new object[]
        {
            Password,
            Credentials,
            SequenceNumber++,
            ClientInfo.UserAgent,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", ServerAddress, ResourcePath))
        });
        // The whole RTSP text, header block included, is Base64-encoded before being handed back
        // for sending over the POST connection.
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        // Unlike Connect, nothing here catches the FormatException that Convert.ToInt32 throws on
        // a non-numeric status, so it reaches the caller.
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[]
        {
            ' '
        }, new char[]
        {
            ' '
        });
        // Only exactly 200 passes; a status such as 401 or 454 returns false.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildSetupVideoRequest()
    {
        // The track URL is ContentBase followed by "/" and VideoTrackId. This request carries no
        // Session header, unlike the audio SETUP and PLAY.
        string request = string.Format("SETUP {0}/{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\n" + (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ResourcePath) ? "" : "Authorization: Basic {4}\r\n") + "\r\n", new object[]
        {
            StreamState2.ContentBase,
            StreamState2.VideoTrackId,
            SequenceNumber++,
            ClientInfo.UserAgent,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", ServerAddress, ResourcePath))
        });
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateSetupVideoResponse(string response)
    {
        // Same 200-only status test as DESCRIBE; a non-numeric status throws to the caller.
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[]
        {
            ' '
        }, new char[]
        {
            ' '
        });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildSetupAudioRequest()
    {
        // Anything from the first "?" onward is dropped before the audio track id is appended.
        // "/live?ch=1" gives "/live", so the URL ends "/live/" plus AudioTrackId. A value without
        // "?" is used whole.
        int queryStart = Credentials.IndexOf("?");
        string basePath = string.Empty;
        if (queryStart == -1)
        {
            basePath = Credentials;
        }
        else
        {
            basePath = Credentials.Substring(0, queryStart);
        }
        // The Session header takes StreamState2.SessionId as it stands at build time, so this
        // request reflects whatever an earlier reply stored there.
        string request = string.Format("SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\nCSeq: {3}\r\nUser-Agent: {4}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\nSession: {5}\r\n" + (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ResourcePath) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", new object[]
        {
            Password,
            basePath,
            StreamState2.AudioTrackId,
            SequenceNumber++,
            ClientInfo.UserAgent,
            StreamState2.SessionId,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", ServerAddress, ResourcePath))
        });
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateSetupAudioResponse(string response)
    {
        // Same 200-only status test; a non-200 audio SETUP reply fails here before any subclass
        // parsing.
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[]
        {
            ' '
        }, new char[]
        {
            ' '
        });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildPlayRequest()
    {
        // PLAY repeats the stored SessionId and, like the other requests, includes Authorization
        // only when ServerAddress or ResourcePath is non-empty.
        string request = string.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\n" + (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ResourcePath) ? "" : "Authorization: Basic {5}\r\n") + "\r\n", new object[]
        {
            Password,
            Credentials,
            SequenceNumber++,
            ClientInfo.UserAgent,
            StreamState2.SessionId,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", ServerAddress, ResourcePath))
        });
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidatePlayResponse(string response)
    {
        // Same 200-only status test as the other replies.
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[]
        {
            ' '
        }, new char[]
        {
            ' '
        });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildTeardownRequest()
    {
        // Unlike the other builders, TEARDOWN always includes the Authorization line, even when
        // both ServerAddress and ResourcePath are empty.
        string request = string.Format("TEARDOWN rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\nAuthorization: Basic {5}\r\n\r\n", new object[]
        {
            Password,
            Credentials,
            SequenceNumber++,
            ClientInfo.UserAgent,
            StreamState2.SessionId,
            BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", ServerAddress, ResourcePath))
        });
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateTeardownResponse(string response)
    {
        // Same 200-only status test; an exception from a non-numeric status is not caught here.
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[]
        {
            ' '
        }, new char[]
        {
            ' '
        });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }
}
/// <summary>
/// Класс потока RTP на кодировании H.264 с авторизацией
/// Параметры, отличные от родительского класса:
/// Метод StartReceiving перед приемом видео передает обработчику параметры SPS и PPS.
/// </summary>
public class RtspTunnelClient4: RtspTunnelClientBase2
{

    public RtspTunnelClient4(string login, string password, RtspStreamType streamType, string host, int port, string path, bool useTcp, bool keepAlive): base(login, password, streamType, host, port, path, useTcp, keepAlive)
    {
        StreamState2 = new H264SdpTrackParser();
        StreamState2.RequestedStreamType = streamType;
        StreamState2.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, path);
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        // The status must be 200 before the SDP body is parsed; short-circuiting keeps the parser
        // from seeing error replies.
        if (!base.ValidateDescribeResponse(response))
        {
            return false;
        }
        return StreamState2.ParseMediaDescription(response, true);
    }

    protected override bool ValidateSetupVideoResponse(string response)
    {
        if (!base.ValidateSetupVideoResponse(response))
        {
            return false;
        }
        // Transport parsing for the video track runs only after a 200 reply.
        return StreamState2.ParseSessionTransport(response, true);
    }

    protected override bool ValidateSetupAudioResponse(string response)
    {
        if (!base.ValidateSetupAudioResponse(response))
        {
            return false;
        }
        // ParseSecondTransport handles the audio SETUP reply, keeping it apart from the video
        // transport data.
        return StreamState2.ParseSecondTransport(response, true);
    }

    public override void StartReceiving(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, CancellationToken token)
    {
        // One PendingFrameRecord per active track; the reader uses this list to send interleaved
        // packets to the matching handler.
        List<PendingFrameRecord> tracks = new List<PendingFrameRecord>();
        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio || StreamState2.ActualStreamType == RtspStreamType.VideoOnly)
        {
            // Convert.ToByte throws if a channel number is outside 0–255. The video track gets the
            // H.264 frame start bytes; the audio track further down gets none.
            tracks.Add(new PendingFrameRecord(Convert.ToByte(StreamState2.ChannelFirst), Convert.ToByte(StreamState2.ChannelSecond), StreamState2.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264), false, videoHandler));
            // SPS and then PPS are pushed to the video handler, flagged true, before any RTP data
            // is read, so the handler has them before the first frame.
            videoHandler((StreamState2 as H264SdpTrackParser).spsBytes, true);
            videoHandler((StreamState2 as H264SdpTrackParser).ppsBytes, true);
        }
        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio || StreamState2.ActualStreamType == RtspStreamType.AudioOnly)
        {
            tracks.Add(new PendingFrameRecord(Convert.ToByte(StreamState2.SecondChannelFirst), Convert.ToByte(StreamState2.SecondChannelSecond), StreamState2.AudioPayloadType, null, false, audioHandler));
        }
        // When ActualStreamType is neither video nor audio, the list stays empty and the exception
        // below is thrown instead of starting a reader.
        if (tracks.Count > 0)
        {
            // Interleaved RTP data is read from the GET stream only, the same socket that carries
            // RTSP replies.
            InterleavedPacketReader3 packetReader = new InterleavedPacketReader3(GetConnection.GetStream(), tracks);
            packetReader.ReadInterleavedFrames(token);
            return;
        }
        throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}

/// <summary>
/// Класс потока RTP на кодировании MJPEG с авторизацией
/// Параметры, отличные от родительского класса:
/// Метод StartReceiving перед приемом видео передает обработчику конфигурационные данные потока, если они получены.
/// </summary>
public class RtspTunnelBufferedClient: RtspTunnelClientBase2
{
    public RtspTunnelBufferedClient(string login, string password, RtspStreamType streamType, string host, int port, string path, bool useTcp, bool keepAlive): base(login, password, streamType, host, port, path, useTcp, keepAlive)
    {
        // Same setup as the H.264 client, but StreamState2 is the MJPEG parser, which supplies
        // ConfigBytes.
        StreamState2 = new MjpegTrackParser();
        StreamState2.RequestedStreamType = streamType;
        StreamState2.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, path);
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        if (!base.ValidateDescribeResponse(response))
        {
            return false;
        }
        // As in the H.264 client, the base 200 check gates the media description parse.
        return StreamState2.ParseMediaDescription(response, true);
    }

    protected override bool ValidateSetupVideoResponse(string response)
    {
        if (!base.ValidateSetupVideoResponse(response))
        {
            return false;
        }
        // The video SETUP reply is parsed only when its status is 200.
        return StreamState2.ParseSessionTransport(response, true);
    }

    protected override bool ValidateSetupAudioResponse(string response)
    {
        if (!base.ValidateSetupAudioResponse(response))
        {
            return false;
        }
        // The audio SETUP reply is parsed into the second-track fields after the 200 check.
        return StreamState2.ParseSecondTransport(response, true);
    }

    public override void StartReceiving(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, CancellationToken token)
    {
        List<PendingFrameRecord> tracks = new List<PendingFrameRecord>();
        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio || StreamState2.ActualStreamType == RtspStreamType.VideoOnly)
        {
            // No frame start bytes are given for this video track, unlike the H.264 client.
            tracks.Add(new PendingFrameRecord(Convert.ToByte(StreamState2.ChannelFirst), Convert.ToByte(StreamState2.ChannelSecond), StreamState2.VideoPayloadType, null, false, videoHandler));
            // Configuration data is passed on only when it has more than 4 bytes; a null or 4-byte
            // array is skipped, and reading still starts.
            if ((StreamState2 as MjpegTrackParser).ConfigBytes != null && (StreamState2 as MjpegTrackParser).ConfigBytes.Length > 4)
            {
                videoHandler((StreamState2 as MjpegTrackParser).ConfigBytes, true);
            }
        }
        if (StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio || StreamState2.ActualStreamType == RtspStreamType.AudioOnly)
        {
            // The audio record uses the second channel pair and the audio payload type from the
            // parsed transport.
            tracks.Add(new PendingFrameRecord(Convert.ToByte(StreamState2.SecondChannelFirst), Convert.ToByte(StreamState2.SecondChannelSecond), StreamState2.AudioPayloadType, null, false, audioHandler));
        }
        if (tracks.Count > 0)
        {
            // Reading runs on the GET stream until ReadInterleavedFrames returns, with the token
            // passed through for cancellation.
            InterleavedPacketReader3 packetReader = new InterleavedPacketReader3(GetConnection.GetStream(), tracks);
            packetReader.ReadInterleavedFrames(token);
            return;
        }
        // Reached only when no track was added, so an unrecognised ActualStreamType ends in an
        // exception rather than a silent return.
        throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
