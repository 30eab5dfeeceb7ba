/*
 * Implements the TCP transport and the request text of an RTSP client session: OpenTunnel opens a
 * TcpClient, SendCommand and ReadResponse pass text through the base class's static stream
 * helpers, and CloseConnections releases the socket after the base reset. Paired Build/Validate
 * methods cover OPTIONS, DESCRIBE, a SETUP for the video track, a SETUP for the audio track, PLAY
 * and TEARDOWN. Each builder picks its header set from the current Authentication value and takes
 * its CSeq from SessionState.PacketCounter, post-incrementing it, so every built request uses up
 * one number whether or not it is sent. ValidateDescribeResponse is the only validator that
 * changes state: on a 401 it switches Authentication and may store a digest challenge, which the
 * later builders read. The builders also read ContentBase, the track ids and SessionId from
 * SessionState, so those must be filled in before the step that uses them.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using RtspCommandType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using AuthenticationType = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType;

/// <summary>
/// Класс специализированный для работы с сессией RTSP по протоколу TCP
/// </summary>
public abstract class TcpRtspConnection : RtspClientBase12
{
    /// <summary>
    /// TCP-сокет для общения с камерой
    /// </summary>
    protected TcpClient Connection;

    /// <summary>
    /// Конструктор класса
    /// </summary>
    /// <param name="serverName">локальный IP-адрес или имя локального 
    /// ПК в сети, с которым производится соединение для стриминга</param>
    /// <param name="userName">имя пользователя, уполномоченного на просмотр конкретного потока</param>
    /// <param name="streamType">тип потока для командной строки</param>
    /// <param name="uri">адрес потока, переданный камерой</param>
    /// <param name="port">порт, на котором ведется прием данных от камеры
    /// при получении записи командой PLAY</param>
    /// <param name="password">пароль пользователя</param>
    /// <param name="clientFirstHandshake">признак первого соединения с камерой</param>
    /// <param name="isLocalHost">признак доступности локального потока</param>
    public TcpRtspConnection(string serverName, string userName, RtspStreamType streamType, string uri, int port, string password, bool clientFirstHandshake, bool isLocalHost) : base(serverName, userName, streamType, uri, port, password, clientFirstHandshake, isLocalHost)
    {
    }

    /// <summary>
    /// Метод для сброса всех значений, которые нужны для установки соединения
    /// </summary>
    public override bool CloseConnections()
    {
        // The base reset runs first, and its result is what this method returns unless closing the
        // socket throws.
        bool isSelfReset = base.CloseConnections();

        try
        {
            if (Connection != null)
            {
                // Timeouts are cut to 1 ms right before Close so that any further send or receive
                // on this client gives up almost at once instead of blocking.
                Connection.SendTimeout = 1;
                Connection.ReceiveTimeout = 1;
                Connection.Close();
                // Clearing the field makes a second call skip this block and makes SendCommand and
                // ReadResponse report failure (false or null) until OpenTunnel runs again.
                Connection = null;
            }

        }
        catch (Exception exc)
        {
            // If Close throws, the assignment to null above is skipped, so Connection still holds
            // the old client; the method then returns false even when the base reset succeeded.
            Logger.LogError2(exc, "");
            return false;
        }

        return isSelfReset;
    }

    /// <summary>
    /// Метод для установления соединения, который работает на уровне TCP, то есть 
    /// не знает какие данные должны быть переданы камере.
    /// </summary>
    protected override bool OpenTunnel()
    {
        try
        {
            // A client left over from an earlier open is closed and dropped first, so calling
            // OpenTunnel again replaces the socket instead of keeping two.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }

            // The interleaving and keep-alive flags are handed to the factory; the client it
            // returns is not yet connected.
            Connection = SocketFactory.CreateClient(UseInterleaved, UseKeepAlive);
            // TcpClient.Connect takes a host name and a port, so the value of UserName is used as
            // the host name here and Port as the TCP port.
            Connection.Connect(UserName, Port);

            // True only means the TCP connection is up; no RTSP bytes have been exchanged yet.
            return true;
        }
        catch (Exception exc)
        {
            // A client that was created but failed to connect (name lookup, refusal, timeout) is
            // closed too, so Connection is always null after a failed open.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            // The failure is logged with the full exception text and reported as false rather than
            // rethrown, leaving the retry decision to the caller.
            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", exc.ToString()));
            return false;
        }
    }
    /// <summary>
    /// Метод для отправления данных камере через протокол RTSP с использованием транспортного
    /// уровня Tcp при установлении соединения
    /// </summary>
    protected override bool SendCommand(string strCmd, RtspCommandType commandType)
    {
        // Stays false when there is no connection, so sending on a closed tunnel is a silent
        // failure rather than an exception.
        bool result = false;
        try
        {
            // TcpClient.GetStream throws when the client is not connected or has been closed; that
            // exception lands in the catch below and yields false.
            if (Connection != null && Connection.GetStream() != null)
            {
                // Whether the write counts as a success is decided entirely by WriteToStream,
                // which also receives the command type.
                result = RtspClientBase12.WriteToStream(Connection.GetStream(), strCmd, commandType);
            }
        }
        catch (Exception exc)
        {
            Logger.LogError2(exc, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            // Exceptions never leave this method; the caller sees only false, and the detail goes
            // to the log.
            return false;
        }
        return result;
    }
    /// <summary>
    /// Метод для чтения данных с камеры через протокол RTSP с использованием транспортного
    /// уровня Tcp при установлении соединения
    /// </summary>
    protected override string ReadResponse(int readLen, RtspCommandType commandType)
    {
        try
        {
            if (Connection != null && Connection.GetStream() != null)
            {
                // HeaderTerminator and readLen are passed through unchanged, so how much of the
                // reply is consumed is decided by ReadFromStream, not here.
                return RtspClientBase12.ReadFromStream(Connection.GetStream(), HeaderTerminator, readLen, commandType);
            }
        }
        catch (Exception exc)
        {
            Logger.LogError2(exc, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            // Both failure paths return null, so callers must treat null as "no reply" before
            // passing the text to a Validate method.
            return null;
        }
        return null;

    }
    /// <summary>
    /// Метод для установления соединения с камерой
    /// </summary>
    protected override string BuildOptionsRequest()
    {
        // OPTIONS carries a Basic Authorization header only when Authentication is Basic.
        // It also carries the current SessionId, which may still be empty when OPTIONS is sent
        // before any SETUP.
        string request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n",
                                       (SessionState.PacketCounter++).ToString(),
                                       ClientInfo.UserAgent,
                                       SessionState.SessionId,
                                       Authentication == AuthenticationType.Basic ? "Authorization: Basic " + BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", Uri, Host)) + "\r\n" : string.Empty);
        // Example: with PacketCounter at 1 and Authentication None, the request goes out with
        // CSeq: 1, the counter becomes 2, and because the last slot is empty the Session line is
        // followed directly by the blank line that ends the headers.
        return request;
    }
    /// <summary>
    /// Проверить результаты обработки команды OPTION
    /// </summary>
    /// <param name="answerOPTION"> - данные от камеры</param>
    /// <returns> - возвращает результат выполнения операции</returns>
    protected override bool ValidateOptionsResponse(string answerOPTION)
    {
        // The token found after "RTSP/1.0" in the reply is treated as the numeric status code, for
        // instance the 200 in a line starting "RTSP/1.0 200".
        string status = StringParser.GetFieldValue(answerOPTION, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // An empty token means no status was found; a token that is not a number makes
        // Convert.ToInt32 throw FormatException, which this method does not catch. Any code other
        // than exactly 200 is a failure.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;

    }
    /// <summary>
    /// Метод для установления соединения с камерой
    /// </summary>
    protected override string BuildDescribeRequest()
    {
        // If Authentication matches none of the cases, the method returns this empty string.
        string request = string.Empty;

        switch (Authentication)
        {
            case AuthenticationType.None:
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
                                        UserName,
                                        Password,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent);
                break;
            case AuthenticationType.Basic:
                // The Basic credential comes from EncodeBasic applied to Uri and Host, the same
                // pair used by every Basic header in this class.
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                                        UserName,
                                        Password,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Basic " + BasicAuthEncoder.EncodeBasic(Uri, Host));
                break;
            case AuthenticationType.DigestWithoutQop:

                // The digest is recomputed for each request because, under HTTP digest
                // authentication, the method name ("DESCRIBE" here) is part of the hashed
                // response. Realm and Nonce come from SessionState.DigestChallenge, which
                // ValidateDescribeResponse stores on a 401 that offers Digest without qop; before
                // that it is not set here.
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                                        UserName,
                                        Password,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Digest "+ BasicAuthEncoder.EncodeDigest(Uri, 
                                                                                         Host, 
                                                                                         SessionState.DigestChallenge.Realm, 
                                                                                         SessionState.DigestChallenge.Nonce, 
                                                                                         "DESCRIBE", 
                                                                                         "rtsp://" + UserName + Password, 
                                                                                         ""));
                break;

            case AuthenticationType.DigestWithQop:
                string responseDigestStr = "";
                                        
                request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                                        UserName,
                                        Password,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        responseDigestStr);
                break;
        }

        // Building the request does not send it; the counter has already advanced, so a request
        // that is built but never sent leaves a gap in the CSeq sequence.
        return request;
    }

    /// <summary>
    /// Проверить результаты обработки команды DESCRIBE   
    /// </summary>
    /// <param name="answerDESCRIBE"> - данные от камеры</param>
    /// <returns>возвращает true, если данные корректны. Если содержится everorisation без автризации, то
    /// данные для авторизации записываются в классе на основании этого пакета</returns>
    protected override bool ValidateDescribeResponse(string answerDESCRIBE)
    {
        // The status is parsed the same way as in ValidateOptionsResponse, with the same exception
        // on a non-numeric token.
        string status = StringParser.GetFieldValue(answerDESCRIBE, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // A 401 is the only reply that changes state here. The reply text is searched as a whole
        // and case-sensitively, and "Basic" is tested first, so a reply that mentions both schemes
        // selects Basic.
        if (status != "" && Convert.ToInt32(status) == 401)
        {
            if(answerDESCRIBE.Contains("Basic"))
            {
                Authentication = AuthenticationType.Basic;
            }
            else if (answerDESCRIBE.Contains("Digest") && !answerDESCRIBE.Contains("qop"))
            {
                Authentication = AuthenticationType.DigestWithoutQop;
                // Example: a 401 carrying WWW-Authenticate: Digest realm="r", nonce="n" with no
                // "qop" anywhere selects DigestWithoutQop and stores that challenge for the later
                // Digest headers.
                SessionState.DigestChallenge = HttpAuthenticator.ParseDigestChallenge(answerDESCRIBE);
            }
            else if(answerDESCRIBE.Contains("Digest") && answerDESCRIBE.Contains("qop"))
            {
                Authentication = AuthenticationType.DigestWithQop;
            }

            // A 401 always reports failure, even after a scheme was learned, so success needs a
            // second DESCRIBE built after Authentication has changed; a 401 naming neither scheme
            // leaves Authentication as it was.
            return false;
        }
        // After the 401 branch, only a plain 200 passes; empty status and all other codes fail.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Метод для получения и последующей записи данных, которые позаоляют реализовать прием потоков от камеры
    /// </summary>
    protected override string BuildSetupRequest()
    {
        // The first SETUP has no Session header because no session exists yet; the reply to it is
        // what opens one on the camera side.
        string request = "";

        switch (Authentication)
        {
            case AuthenticationType.None:
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.VideoTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent);
                break;
            case AuthenticationType.Basic:
                // Same credential as the Basic DESCRIBE; Basic headers carry no per-request data,
                // so only CSeq differs between steps.
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.VideoTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Basic " + BasicAuthEncoder.EncodeBasic(Uri, Host));
                break;

            case AuthenticationType.DigestWithoutQop:

                // The digest is computed with the method name "SETUP", so it differs from the one
                // sent with DESCRIBE even though realm and nonce are the same.
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.VideoTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Digest "+BasicAuthEncoder.EncodeDigest(Uri, 
                                                                                       Host, 
                                                                                       SessionState.DigestChallenge.Realm, 
                                                                                       SessionState.DigestChallenge.Nonce, 
                                                                                       "SETUP", 
                                                                                       "rtsp://" + UserName + Password, 
                                                                                       ""));
                break;

            case AuthenticationType.DigestWithQop:
                string responseDigestStr = "";
                                        
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.VideoTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        responseDigestStr);
                break;
        }
        // Only the counter changes; no other session state is touched by this builder.
        return request;
    }
    /// <summary>
    /// Проверить результаты обработки команды SETUP
    /// </summary>
    /// <param name="answerSETUP"> - данные, в которых будет выполняться поиск
    /// информации об аутентификации клиента</param>
    /// <returns> - возвращает результат выполнения операции</returns>
    protected override bool ValidateSetupResponse(string answerSETUP)
    {
        // Only the status code is checked; this method does not read the Session header or the
        // Transport reply.
        string status = StringParser.GetFieldValue(answerSETUP, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            // As in the other validators, a non-numeric status token throws here instead of
            // returning false.
            return false;
        }


        return true;

    }
    /// <summary>
    /// Метод для установления параметров передачи потоков, доступных в данном соединении, для работы с TCP транспортом
    /// </summary>
    protected override string BuildSessionSetupRequest()
    {
        // The second SETUP targets AudioTrackId and, unlike the first, carries the Session header,
        // so the track is added to the session the first SETUP opened; SessionId must be known
        // before this is built.
        string request = "";

        switch (Authentication)
        {
            case AuthenticationType.None:
                // The Session line comes before User-Agent here, the reverse of the order in PLAY
                // and TEARDOWN; RTSP headers are not order-dependent.
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.AudioTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        SessionState.SessionId,
                                        ClientInfo.UserAgent);
                break;
            case AuthenticationType.Basic:
                // Example: with PacketCounter at 4 the request carries CSeq: 4 and the counter
                // becomes 5, while the session id, audio track id and credential are taken from
                // SessionState and EncodeBasic as they stand.
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.AudioTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        SessionState.SessionId,
                                        ClientInfo.UserAgent,
                                        "Basic " + BasicAuthEncoder.EncodeBasic(Uri, Host));
                break;

            case AuthenticationType.DigestWithoutQop:
                // The digest is computed with "SETUP" again, from the same stored realm and nonce
                // as the video-track SETUP.
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.AudioTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        SessionState.SessionId,
                                        ClientInfo.UserAgent,
                                        "Digest "+BasicAuthEncoder.EncodeDigest(Uri, 
                                                                                       Host, 
                                                                                       SessionState.DigestChallenge.Realm, 
                                                                                       SessionState.DigestChallenge.Nonce, 
                                                                                       "SETUP", 
                                                                                       "rtsp://" + UserName + Password, 
                                                                                       ""));
                break;

            case AuthenticationType.DigestWithQop:

                string responseDigestStr = "";
                                        
                request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                                        SessionState.ContentBase,
                                        SessionState.AudioTrackId,
                                        (SessionState.PacketCounter++).ToString(),
                                        SessionState.SessionId,
                                        ClientInfo.UserAgent,
                                        responseDigestStr);
                break;
        }

        return request;
    }
    /// <summary>
    /// Проверить результат обработки команды SETUP об устанвлении режимов передачи
    /// </summary>
    /// <param name="answerSETUP"> - данные, в которых будет выполняться поиск
    /// информации об аутентификации клиента</param>
    /// <returns> - возвращает результат выполнения операции</returns>
    protected override bool ValidateSessionSetupResponse(string answerSETUP)
    {
        // Acceptance depends only on a status of exactly 200, as for the first SETUP.
        string status = StringParser.GetFieldValue(answerSETUP, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }
        
        return true;
    }
    /// <summary>
    /// Метод для установления режима передачи потоков в полнодуплексном режиме между двумя 
    /// конечными точками. Играние и стоп происходят без дополнительных посылок команд в 
    /// общей сессии
    /// </summary>
    protected override string BuildPlayRequest()
    {
        // PLAY targets ContentBase itself rather than a track URL, so one request starts every
        // track set up in the session identified by SessionId.
        string request = "";
        switch (Authentication)
        {
            case AuthenticationType.None:

                // Only the unauthenticated PLAY sends Range: npt=0.000-, which asks for playback
                // from the start onward; the authenticated variants send no Range header.
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        SessionState.SessionId);
                break;

            case AuthenticationType.Basic:

                // The Authorization header precedes Session here; the header set is otherwise the
                // same as the unauthenticated PLAY minus Range.
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Basic " + BasicAuthEncoder.EncodeBasic(Uri, Host),
                                        SessionState.SessionId);
                break;

            case AuthenticationType.DigestWithoutQop:
                // The digest is computed with "PLAY", so it has to be rebuilt rather than reused
                // from SETUP.
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Digest " + BasicAuthEncoder.EncodeDigest(Uri, 
                                                                                          Host, 
                                                                                          SessionState.DigestChallenge.Realm, 
                                                                                          SessionState.DigestChallenge.Nonce, 
                                                                                          "PLAY", 
                                                                                          "rtsp://" + UserName + Password, 
                                                                                          ""),
                                        SessionState.SessionId);
                break;

            case AuthenticationType.DigestWithQop:
                string responseDigestStr = "";
                                        
                request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        responseDigestStr,
                                        SessionState.SessionId);
                break;
        }
        // Like the other builders, the method formats text only; the counter has advanced whether
        // or not the request is sent.
        return request;
    }
    /// <summary>
    /// Проверить результаты обработки команды PLAY
    /// </summary>
    /// <param name="answerPLAY"> - данные, в которых будет выполняться поиск
    /// информации об аутентификации клиента</param>
    /// <returns> - возвращает результат выполнения операции</returns>
    protected override bool ValidatePlayResponse(string answerPLAY)
    {
        // Only a status of exactly 200 counts as a started stream; the rest of the reply is not
        // examined.
        string status = StringParser.GetFieldValue(answerPLAY, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });


        if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;

    }
    /// <summary>
    /// Метод для остановки передачи потоков в полнодуплексном режиме. Все посылки и приемы осуществляются
    /// в одной общей сессии, камера знает сессию с ком работает
    /// </summary>
    protected override string BuildTeardownRequest()
    {
        // TEARDOWN, like PLAY, targets ContentBase with the current SessionId, so it ends the
        // whole session rather than a single track.
        string request = "";
        switch (Authentication)
        {
            case AuthenticationType.None:
                // Example: with PacketCounter at 7, the request goes out with CSeq: 7 and leaves
                // the counter at 8 for any later request.
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        SessionState.SessionId);
                break;

            case AuthenticationType.Basic:

                // The same Basic credential as in the earlier steps; teardown does not skip
                // authentication.
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Basic " + BasicAuthEncoder.EncodeBasic(Uri, Host),
                                        SessionState.SessionId);
                break;

            case AuthenticationType.DigestWithoutQop:
                // The digest is computed with "TEARDOWN" from the same stored realm and nonce as
                // the earlier Digest requests.
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        "Digest " + BasicAuthEncoder.EncodeDigest(Uri, 
                                                                                          Host, 
                                                                                          SessionState.DigestChallenge.Realm, 
                                                                                          SessionState.DigestChallenge.Nonce, 
                                                                                          "TEARDOWN", 
                                                                                          "rtsp://" + UserName + Password, 
                                                                                          ""),
                                        SessionState.SessionId);
                break;

            case AuthenticationType.DigestWithQop:
                string responseDigestStr = "";
                                        
                request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                        SessionState.ContentBase,
                                        (SessionState.PacketCounter++).ToString(),
                                        ClientInfo.UserAgent,
                                        responseDigestStr,
                                        SessionState.SessionId);
                break;
        }
        return request;
    }
    /// <summary>
    /// Проверить результаты обработки команды TEARDOWN
    /// </summary>
    /// <param name="answerTEARDOWN"> - данные, в которых будет выполняться поиск
    /// информации об аутентификации клиента</param>
    /// <returns> - возвращает результат выполнения операции</returns>
    protected override bool ValidateTeardownResponse(string answerTEARDOWN)
    {
        // The status is parsed the same way as for the other replies, with the same exception on a
        // non-numeric token.
        string status = StringParser.GetFieldValue(answerTEARDOWN, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });


        // A reply other than 200 reports failure; this method does not close the socket, which is
        // left to CloseConnections.
        if (status == string.Empty || Convert.ToInt32(status) != 200)
        {
            return false;
        }

        return true;

    }
}
