/*
 * Opens an HTTP tunnel for RTSP to a camera and formats the RTSP requests that travel through it.
 * OpenTunnel connects a GET socket and waits for a 200 on it, then connects a POST socket that
 * carries the same x-sessioncookie. SendCommand writes Init1 traffic to the GET socket and
 * everything else to the POST socket, while ReadResponse always reads from the GET socket. Each
 * Build method takes the next CSeq from SessionState.PacketCounter and returns the request
 * Base64-encoded, and each Validate method accepts only a 200 reply code. ValidateDescribeResponse
 * turns a 401 challenge into the Authentication mode and digest challenge that the later builders
 * read, so digest requests depend on a validated DESCRIBE.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Globalization;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Overrides the base client's tunnel, transport and request hooks with a pair of TcpClient
/// connections: the GET socket is used for the Init1 exchange and for every read, and the POST
/// socket is used for every other write.
/// </summary>
public abstract class RtspHttpTunnelClient3 : RtspClientBase12
{
    /// <summary>
    /// Сокет для отправки запроса
    /// </summary>
    protected TcpClient PostConnection;
    
    /// <summary>
    /// Сокет для прёма ответа
    /// </summary>
    protected TcpClient _FirstSock;
    
    /// <summary>
    /// The request lines append a literal 1 to this value, so the default produces HTTP/1.1; the
    /// same value is the key used to find the reply code in the GET response.
    /// </summary>
    protected string RtspVersion = "HTTP/1.";
    
    /// <summary>
    /// Passes every argument to the base unchanged; both sockets stay null until OpenTunnel assigns
    /// them.
    /// </summary>
    public RtspHttpTunnelClient3(String clientId, String appInstanceId, RtspStreamType type, String url, Int32 port, String streamName, Boolean usesUdp, Boolean useTls)
        : base(clientId, appInstanceId, type, url, port, streamName, usesUdp, useTls)
    { }

    /// <summary>
    /// Разорвать соединение для команд и для данных.
    /// </summary>
    /// <returns>Признак успешности разрыва соединения.</returns>
    public override Boolean CloseConnections()
    {
        // Starts from the base result, so a failure there is still reported even if both sockets
        // here close without error.
        var result = base.CloseConnections();
        try
        {
            // Each socket is closed in its own try block, so an exception on the GET socket still
            // lets the POST socket be closed; an exception in either block turns the result false.
            if (_FirstSock != null)
            {
                _FirstSock.SendTimeout = 1;
                _FirstSock.ReceiveTimeout = 1;
                _FirstSock.Close();
                // Nulling the field after Close makes SendCommand return false and ReadResponse
                // return null instead of touching a closed client, and a second CloseConnections
                // call skips this block.
                _FirstSock = null;
            }
        }
        catch(Exception ex)
        {
            Logger.LogError2(ex, "");
            result = false;
        }
        try
        {
            if (PostConnection != null)
            {
                PostConnection.SendTimeout = 1;
                PostConnection.ReceiveTimeout = 1;
                PostConnection.Close();
                // Same handling as the GET socket: once nulled, any later send with a command type
                // other than Init1 returns false.
                PostConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Выполнить соединение для команд и для данных.
    /// </summary>
    /// <returns>Признак успешности соединения</returns>
    protected override Boolean OpenTunnel()
    {
        try
        {
            // The cookie is a new Guid, so each tunnel has its own. GET and POST must carry the same
            // value so the server pairs them.
            String cookie = Guid.NewGuid().ToString("N");  
            // Both messages are formatted before either socket connects; the GET socket is created
            // first, and the POST socket is created before the GET socket connects.
            _FirstSock = SocketFactory.CreateClient(UseInterleaved, UseKeepAlive);
            // The request line is GET, then Password as the path, then RtspVersion plus a literal
            // 1, e.g. Password /p gives GET /p HTTP/1.1. The Authorization line, and with it the
            // {6} placeholder, is spliced in only when Uri or Host is non-empty; otherwise
            // String.Format ignores the seventh argument. Its value is Base64 of Uri and Host
            // joined by a colon, and the Host header is UserName, a colon and Port.
            String msg = String.Format(
                                              "GET {0} {1}1\r\n" +
                                              "x-sessioncookie: {2}\r\n" +
                                              "User-Agent: {3}\r\n" +
                                              "Host: {4}:{5}\r\n" +
                                              "Connection: Keep-Alive\r\n" +
                                              "Accept: application/x-rtsp-tunnelled\r\n" +
                                              "Pragma: no-cache\r\n" +
                                              "Cache-Control: no-cache" + (String.IsNullOrEmpty(Uri) && String.IsNullOrEmpty(Host) ? "" : "\r\n" +
                                              "Authorization: Basic {6}") +
                                              "\r\n\r\n",
                                              Password,
                                              RtspVersion,
                                              cookie,
                                              ClientInfo.UserAgent,
                                              UserName,
                                              Port,
                                              BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", Uri, Host)));
            // The POST differs from the GET in its Content-Type, a fixed Content-Length text of
            // 32767 followed by a space, and a Host header holding UserName without the port; the
            // cookie and Authorization rule are the same.
            PostConnection = SocketFactory.CreateClient(UseInterleaved, UseKeepAlive);
            String msg2 = String.Format(
                                                "POST {0} {1}1\r\n" +
                                                "Content-Type: application/x-rtsp-tunnelled\r\n" +
                                                "x-sessioncookie: {2}\r\n" +
                                                "Content-Length: {3}\r\n" +
                                                "User-Agent: {4}\r\n" +
                                                "Host: {5}\r\n" +
                                                "Connection: Keep-Alive\r\n" +
                                                "Pragma: no-cache\r\n" +
                                                "Cache-Control: no-cache" + (String.IsNullOrEmpty(Uri) && String.IsNullOrEmpty(Host) ? "" : "\r\n" +
                                                "Authorization: Basic {6}") +
                                                "\r\n\r\n",
                                                Password,
                                                RtspVersion,
                                                cookie,
                                                "32767 ",
                                                ClientInfo.UserAgent,
                                                UserName,
                                                BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", Uri, Host)));
            // The GET socket connects to UserName at Port and must get a 200 before the POST
            // socket is even connected, so a rejected GET leaves the POST client created but
            // unconnected.
            _FirstSock.Connect(UserName, Port);
            if (!SendCommand(msg, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }
            // ResponseTimeoutMs is passed as ReadResponse's first argument, which forwards it
            // unchanged to ReadFromStream; null means no socket or a logged read failure.
            var replyMessage = ReadResponse(ResponseTimeoutMs, RtspCommandType.Init1);
            if (replyMessage == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            String rtspReplyCode = StringParser.GetFieldValue(replyMessage, RtspVersion, new Char[] { ' ' }, new Char[] { ' ' });
            // A missing code or any code other than 200 ends the attempt without logging; a
            // non-numeric code makes Convert.ToInt32 throw, which the outer catch logs and turns
            // into false.
            if (rtspReplyCode == String.Empty || Convert.ToInt32(rtspReplyCode, CultureInfo.InvariantCulture) != 200)
            {
                return false;
            }
            // No reply is read for the POST; success means only that the POST header was written.
            // After this the POST socket carries the Base64 requests built below.
            PostConnection.Connect(UserName, Port);
            if (!SendCommand(msg2, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            // Any exception, including a failed connect, is logged and reported as false; sockets
            // already created stay assigned, and CloseConnections releases them.
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Отправить данные на удалённый компьютер
    /// </summary>
    /// <param name="data">отсылаемые данные</param>
    /// <returns>Признак успешности отправки</returns>
    protected override Boolean SendCommand(String data, RtspCommandType dataType)
    {
        try
        {
            // Only Init1 goes to the GET socket; Init2 and every other command type, including the
            // tunnelled RTSP requests, go to the POST socket.
            if (dataType == RtspCommandType.Init1)
            {
                if (_FirstSock != null)
                {
                    // TcpClient.GetStream throws on a client that is not connected, which the
                    // catch logs and turns into false; a null client gives false with nothing
                    // logged.
                    if(_FirstSock.GetStream() != null)
                    {
                        return RtspClientBase12.WriteToStream(_FirstSock.GetStream(), data, dataType);
                    }
                }
            }
            else
            {
                if (PostConnection != null)
                {
                    if (PostConnection.GetStream() != null)
                    {
                        return RtspClientBase12.WriteToStream(PostConnection.GetStream(), data, dataType);
                    }
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Прочитать ответ, с камеры по протоколу RTSP.
    /// </summary>
    /// <param name="totalBytesToRead">количество читаемых байт</param>
    /// <param name="type">команда, на которую идет ответ</param>
    /// <returns>ответ камеры</returns>
    protected override String ReadResponse(Int32 totalBytesToRead, RtspCommandType type)
    {
        try
        {
            // Every response is read from the GET socket whatever the type; the type and
            // HeaderTerminator are only forwarded to ReadFromStream.
            if (_FirstSock != null)
            {
                if (_FirstSock.GetStream() != null)
                {
                    return RtspClientBase12.ReadFromStream(_FirstSock.GetStream(), HeaderTerminator, totalBytesToRead, type);
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Сформировать сообщение для запроса OPTIONS
    /// </summary>
    /// <returns>сообщение для запроса</returns>
    protected override String BuildOptionsRequest()
    {
        // The Authorization line carries its own CRLF, so without it the message still ends in one
        // blank line after Session. Only Basic mode adds a header here; the digest modes send
        // OPTIONS without one. The post-increment puts the current PacketCounter in CSeq and
        // advances it, e.g. a counter of 3 gives CSeq: 3 and leaves 4 for the next request.
        String msg = String.Format("OPTIONS * RTSP/1.0\r\n" +
                            "CSeq: {0}\r\n" +
                            "User-Agent: {1}\r\n" +
                            "Session: {2}\r\n" +
                            "{3}" + "\r\n",
                            SessionState.PacketCounter++,
                            ClientInfo.UserAgent,
                            SessionState.SessionId,
                            Authentication == AuthenticationType.Basic ? "Authorization: Basic " + BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", Uri, Host)) + "\r\n" : String.Empty);
        // The whole request is Base64-encoded before it is returned, and every builder below ends
        // the same way, so callers never see plain text from these methods.
        return BitConverterHelper.ToBase64Ascii(msg);
    }

    /// <summary>
    /// Проанализировать ответ на запрос OPTIONS
    /// </summary>
    /// <param name="data">сообщение</param>
    /// <returns>признак успешности выполнения запроса</returns>
    protected override Boolean ValidateOptionsResponse(String data)
    {
        // The code is the field after RTSP/1.0 delimited by spaces; empty or anything but 200
        // gives false, and a non-numeric code throws out of this method because nothing here
        // catches it.
        String rtspReplyCode = StringParser.GetFieldValue(data, "RTSP/1.0", new Char[] { ' ' }, new Char[] { ' ' });
        if (rtspReplyCode == String.Empty || Convert.ToInt32(rtspReplyCode, CultureInfo.InvariantCulture) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Сформировать сообщение для запроса DESCRIBE
    /// </summary>
    /// <returns>сообщение для запроса</returns>
    protected override String BuildDescribeRequest()
    {
        String msg = String.Empty;
        if (Authentication == AuthenticationType.None)
        {
            msg = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                                "CSeq: {2}\r\n" +
                                "User-Agent: {3}\r\n" +
                                "Accept: application/sdp\r\n\r\n",
                                UserName,
                                Password,
                                SessionState.PacketCounter++,
                                ClientInfo.UserAgent);
        }
        else
        {
            String authorization = String.Empty;
            if (Authentication == AuthenticationType.Basic)
            {
                // Basic credentials come from Uri and Host through BasicAuthEncoder.EncodeBasic,
                // not from the Base64 helper used in the tunnel headers.
                authorization = String.Format("Basic {0}", BasicAuthEncoder.EncodeBasic(Uri, Host));
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                authorization = String.Format("Digest {0}", BasicAuthEncoder.BuildDigestAuthorization(Uri, Host, SessionState.DigestChallenge.Realm, SessionState.DigestChallenge.Nonce, "DESCRIBE", String.Format("rtsp://{0}{1}", UserName, Password), ""));
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                authorization = String.Format("");
            }
            // CSeq is taken inside each branch, so each call consumes exactly one counter value
            // whichever branch runs.
            msg = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                                          "CSeq: {2}\r\n" +
                                          "User-Agent: {3}\r\n" +
                                          "Authorization: {4}\r\n" +
                                          "Accept: application/sdp\r\n\r\n",
                                          UserName,
                                          Password,
                                          SessionState.PacketCounter++,
                                          ClientInfo.UserAgent,
                                          authorization);
        }
        return BitConverterHelper.ToBase64Ascii(msg);
    }

    /// <summary>
    /// Проанализировать ответ на запрос DESCRIBE
    /// </summary>
    /// <param name="data">сообщение</param>
    /// <returns>признак успешности выполнения запроса</returns>
    protected override Boolean ValidateDescribeResponse(String data)
    {
        String rtspReplyCode = StringParser.GetFieldValue(data, "RTSP/1.0", new Char[] { ' ' }, new Char[] { ' ' });
        // A 401 is handled first and always returns false, after recording which scheme the
        // challenge asks for so that the next DESCRIBE carries credentials.
        if (rtspReplyCode != String.Empty && Convert.ToInt32(rtspReplyCode) == 401)
        {
            // The checks are plain substring searches over the whole reply in this order, so a
            // reply mentioning Basic anywhere selects Basic even if it also offers Digest; a reply
            // matching none leaves Authentication unchanged.
            if (data.Contains("Basic"))
            {
                Authentication = AuthenticationType.Basic;
            }
            else
                if (data.Contains("Digest") && !data.Contains("qop"))
                {
                    Authentication = AuthenticationType.DigestWithoutQop;
                    // Only this branch parses the challenge; the digest builders later read Realm
                    // and Nonce from SessionState.DigestChallenge.
                    SessionState.DigestChallenge = HttpAuthenticator.ParseDigestChallenge(data);
                }
                else
                    if (data.Contains("Digest") && data.Contains("qop"))
                    {
                        Authentication = AuthenticationType.DigestWithQop;
                    }
            return false;
        }
        // Any other code must be exactly 200; as in the 401 check, a non-numeric code makes
        // Convert.ToInt32 throw out of this method.
        if (rtspReplyCode == String.Empty || Convert.ToInt32(rtspReplyCode) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Сформировать сообщение для запроса SETUP
    /// </summary>
    /// <returns>сообщение для запроса</returns>
    protected override String BuildSetupRequest()
    {
        String msg = String.Empty;
        // The track URL is ContentBase and VideoTrackId concatenated with nothing between them,
        // and this SETUP carries no Session header, unlike BuildSessionSetupRequest.
        if (Authentication == AuthenticationType.None)
        {
            // Transport asks for RTP over TCP in unicast and names no interleaved channel numbers.
            msg = String.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                     "CSeq: {2}\r\n" +
                                     "User-Agent: {3}\r\n" +
                                     "Transport: RTP/AVP/TCP;unicast" + "\r\n\r\n",
                                      SessionState.ContentBase,
                                      SessionState.VideoTrackId,
                                      SessionState.PacketCounter++,
                                      ClientInfo.UserAgent);
        }
        else
        {
            String authorization = String.Empty;
            if (Authentication == AuthenticationType.Basic)
            {
                authorization = String.Format("Basic {0}", BasicAuthEncoder.EncodeBasic(Uri, Host));
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                authorization = String.Format("Digest {0}", BasicAuthEncoder.BuildDigestAuthorization(Uri, Host, SessionState.DigestChallenge.Realm, SessionState.DigestChallenge.Nonce, "SETUP", String.Format("rtsp://{0}{1}", UserName, Password), ""));
            }
            else
                if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = String.Format("");
                }

            msg = String.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                             "CSeq: {2}\r\n" +
                                             "User-Agent: {3}\r\n" +
                                             "Authorization: {4}\r\n" +
                                             "Transport: RTP/AVP/TCP;unicast" + "\r\n\r\n",
                                              SessionState.ContentBase,
                                              SessionState.VideoTrackId,
                                              SessionState.PacketCounter++,
                                              ClientInfo.UserAgent,
                                              authorization);
        }
        return BitConverterHelper.ToBase64Ascii(msg);
    }

    /// <summary>
    /// Проанализировать ответ на запрос SETUP
    /// </summary>
    /// <param name="data">сообщение</param>
    /// <returns>признак успешности выполнения запроса</returns>
    protected override Boolean ValidateSetupResponse(String data)
    {
        String rtspReplyCode = StringParser.GetFieldValue(data, "RTSP/1.0", new Char[] { ' ' }, new Char[] { ' ' });
        // Only the reply code is checked; the Session header of the reply is not read here.
        if (rtspReplyCode == String.Empty || Convert.ToInt32(rtspReplyCode) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Сформировать сообщение для запроса SETUP
    /// </summary>
    /// <returns>сообщение для запроса</returns>
    protected override String BuildSessionSetupRequest()
    {
        int questionPosition = Password.IndexOf("?");
        String key = String.Empty;
        if (questionPosition == -1)
        {
            key = Password;
        }
        else
        {
            key = Password.Substring(0, questionPosition);
        }
        String msg = String.Empty;
        // Same shape as BuildSetupRequest but for AudioTrackId, and it adds a Session header with
        // SessionState.SessionId so the second track joins the existing session.
        if (Authentication == AuthenticationType.None)
        {
            msg = String.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                     "CSeq: {2}\r\n" +
                                     "Session: {3}\r\n" +
                                     "User-Agent: {4}\r\n" +
                                     "Transport: RTP/AVP/TCP;unicast" + "\r\n\r\n",
                                      SessionState.ContentBase,
                                      SessionState.AudioTrackId,
                                      SessionState.PacketCounter++,
                                      SessionState.SessionId,
                                      ClientInfo.UserAgent);
        }
        else
        {
            String authorization = String.Empty;
            if (Authentication == AuthenticationType.Basic)
            {
                authorization = String.Format("Basic {0}", BasicAuthEncoder.EncodeBasic(Uri, Host));
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                authorization = String.Format("Digest {0}", BasicAuthEncoder.BuildDigestAuthorization(Uri, Host, SessionState.DigestChallenge.Realm, SessionState.DigestChallenge.Nonce, "SETUP", String.Format("rtsp://{0}{1}", UserName, Password), ""));
            }
            else
                if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = String.Format("");
                }
            msg = String.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                             "CSeq: {2}\r\n" +
                                             "Session: {3}\r\n" +
                                             "User-Agent: {4}\r\n" +
                                             "Authorization: {5}\r\n" +
                                             "Transport: RTP/AVP/TCP;unicast" + "\r\n\r\n",
                                              SessionState.ContentBase,
                                              SessionState.AudioTrackId,
                                              SessionState.PacketCounter++,
                                              SessionState.SessionId,
                                              ClientInfo.UserAgent,
                                              authorization);
        }
        return BitConverterHelper.ToBase64Ascii(msg);
    }

    /// <summary>
    /// Проанализировать ответ на запрос SETUP
    /// </summary>
    /// <param name="data">сообщение</param>
    /// <returns>признак успешности выполнения запроса</returns>
    protected override Boolean ValidateSessionSetupResponse(String data)
    {
        String rtspReplyCode = StringParser.GetFieldValue(data, "RTSP/1.0", new Char[] { ' ' }, new Char[] { ' ' });
        // Accepts only a 200 code; a non-numeric code throws out of this method.
        if (rtspReplyCode == String.Empty || Convert.ToInt32(rtspReplyCode) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Сформировать сообщение для запроса PLAY
    /// </summary>
    /// <returns>сообщение для запроса</returns>
    protected override String BuildPlayRequest()
    {
        String msg = String.Empty;
        if (Authentication == AuthenticationType.None)
        {
            // The request targets ContentBase alone, and Range npt=0.000- asks for playback from
            // the start with no end point.
            msg = String.Format("PLAY {0} RTSP/1.0\r\n" +
                    "CSeq: {1}\r\n" +
                    "User-Agent: {2}\r\n" +
                    "Range: npt=0.000-\r\n" +
                    "Session: {3}\r\n\r\n",
                     SessionState.ContentBase,
                     SessionState.PacketCounter++,
                     ClientInfo.UserAgent,
                     SessionState.SessionId);
        }
        else
        {
            String authorization = String.Empty;
            if (Authentication == AuthenticationType.Basic)
            {
                authorization = String.Format("Basic {0}", BasicAuthEncoder.EncodeBasic(Uri, Host));
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed for method PLAY; Authorization sits between Range and
                // Session in this branch.
                authorization = String.Format("Digest {0}", BasicAuthEncoder.BuildDigestAuthorization(Uri, Host, SessionState.DigestChallenge.Realm, SessionState.DigestChallenge.Nonce, "PLAY", String.Format("rtsp://{0}{1}", UserName, Password), ""));
            }
            else
                if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = String.Format("");
                }

            msg = String.Format("PLAY {0} RTSP/1.0\r\n" +
                                             "CSeq: {1}\r\n" +
                                             "User-Agent: {2}\r\n" +
                                             "Range: npt=0.000-\r\n" +
                                             "Authorization: {3}\r\n" +
                                             "Session: {4}\r\n\r\n",
                                              SessionState.ContentBase,
                                              SessionState.PacketCounter++,
                                              ClientInfo.UserAgent,
                                              authorization,
                                              SessionState.SessionId);
        }
        return BitConverterHelper.ToBase64Ascii(msg);
    }

    /// <summary>
    /// Проанализировать ответ на запрос PLAY
    /// </summary>
    /// <param name="data">сообщение</param>
    /// <returns>признак успешности выполнения запроса</returns>
    protected override Boolean ValidatePlayResponse(String data)
    {
        String rtspReplyCode = StringParser.GetFieldValue(data, "RTSP/1.0", new Char[] { ' ' }, new Char[] { ' ' });
        // Accepts only a 200 code; an empty code gives false before Convert.ToInt32 is reached.
        if (rtspReplyCode == String.Empty || Convert.ToInt32(rtspReplyCode) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Сформировать сообщение для запроса TEARDOWN
    /// </summary>
    /// <returns>сообщение для запроса</returns>
    protected override String BuildTeardownRequest()
    {
        String msg = String.Empty;
        if (Authentication == AuthenticationType.None)
        {
            // Targets ContentBase with the current SessionId; like every builder it still consumes
            // one CSeq value.
            msg = String.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                    "CSeq: {1}\r\n" +
                    "User-Agent: {2}\r\n" +
                    "Session: {3}\r\n\r\n",
                     SessionState.ContentBase,
                     SessionState.PacketCounter++,
                     ClientInfo.UserAgent,
                     SessionState.SessionId);
        }
        else
        {
            String authorization = String.Empty;
            if (Authentication == AuthenticationType.Basic)
            {
                authorization = String.Format("Basic {0}", BasicAuthEncoder.EncodeBasic(Uri, Host));
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed for method TEARDOWN with the stored realm and nonce.
                authorization = String.Format("Digest {0}", BasicAuthEncoder.BuildDigestAuthorization(Uri, Host, SessionState.DigestChallenge.Realm, SessionState.DigestChallenge.Nonce, "TEARDOWN", String.Format("rtsp://{0}{1}", UserName, Password), ""));
            }
            else
                if (Authentication == AuthenticationType.DigestWithQop)
                {
                    authorization = String.Format("");
                }

            msg = String.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                                             "CSeq: {1}\r\n" +
                                             "User-Agent: {2}\r\n" +
                                             "Authorization: {3}\r\n" +
                                             "Session: {4}\r\n\r\n",
                                              SessionState.ContentBase,
                                              SessionState.PacketCounter++,
                                              ClientInfo.UserAgent,
                                              authorization,
                                              SessionState.SessionId);
        }
        return BitConverterHelper.ToBase64Ascii(msg);
    }

    /// <summary>
    /// Проанализировать ответ на запрос TEARDOWN
    /// </summary>
    /// <param name="data">сообщение</param>
    /// <returns>признак успешности выполнения запроса</returns>
    protected override Boolean ValidateTeardownResponse(String data)
    {
        String rtspReplyCode = StringParser.GetFieldValue(data, "RTSP/1.0", new Char[] { ' ' }, new Char[] { ' ' });
        // Accepts only a 200 code, the same rule as the other Validate methods.
        if (rtspReplyCode == String.Empty || Convert.ToInt32(rtspReplyCode) != 200)
        {
            return false;
        }
        return true;
    }
}
