using System;
using System.Linq;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Net.Sockets;

/// <summary>
/// Класс описывает функциональность для работы по протоколу <b>RTSP</b> с помошью <b>TCP</b> соединения.
/// </summary>
public abstract class RtspTcpConnection : RtspClientBase3
{
    /// <summary>
    /// Поле содержит объект класса <see cref="TcpClient"/>, описывающий TCP соединение с камерой.
    /// </summary>
    protected TcpClient socket = null;

    #region Методы

    /// <summary>
    /// Конструктор.
    /// </summary>        
    /// <param name="host">Адрес устройства, к которому осуществляется подключение.</param>
    /// <param name="mediaPath">Путь к данным мультимедиа на устройстве.</param>
    /// <param name="streamType">Тип передаваемого потока.</param>
    /// <param name="login">Регистрационное имя пользователя.</param>
    /// <param name="port">Порт камеры по протоколу RTSP.</param>
    /// <param name="password">Пароль пользователя.</param>
    public RtspTcpConnection(string host, string mediaPath, RtspStreamType streamType, string login, int port, string password, bool enableDebugTrace, bool isVipNetDevice)
        : base(host, mediaPath, streamType, login, port, password, enableDebugTrace, isVipNetDevice)
    {

    }

    /// <summary>
    /// Метод предназначен для очистки ресурсов.
    /// </summary>
    /// <returns>Возвращает значение <b>false</b> в случае, когда метод не удалось выполнить корректно и <b>true</b> в обратном случае.</returns>
    public override bool Stop()
    {
        // Base cleanup runs first, and its result is kept. The socket close below can only turn
        // the result to false, never back to true.
        bool isSuccess = base.Stop();

        try
        {
            if (socket != null)
            {
                // Timeouts are set to 1 ms before Close, so any blocking send or receive left on
                // the socket ends almost at once.
                socket.SendTimeout = 1;
                socket.ReceiveTimeout = 1;
                socket.Close();
                // The field is set to null so SendCommand and ReceiveResponse return failure
                // instead of touching a closed client.
                socket = null;
            }
        }
        catch (Exception excp)
        {
            // Any exception from closing is logged and reported through the return value, not
            // rethrown.
            Logger.LogError2(excp, "");
            isSuccess = false;
        }

        return isSuccess;
    }

    #endregion

    #region Реализация абстрактных методов базового класса

    /// <summary>
    /// Метод предназначен для создания соединения с устройством.
    /// </summary>
    /// <returns>Возвращает значение <b>false</b> в случае, когда метод не удалось выполнить корректно и <b>true</b> в обратном случае.</returns>
    protected override bool OpenSocket()
    {
        try
        {
            // Reopening always discards the previous connection first, so only one TcpClient is
            // ever held.
            if (socket != null) //Проверка на наличия ранее установленного соединения.
            {
                socket.Close();  //Закрываем соединение.
                socket = null;
            }

            //Создаем объект TCP клиента.
            socket = SocketFactory.CreateClient(UseTcp, KeepAlive);

            //Устанавливаем соединение.
            socket.Connect(Host, Port);

            return true;
        }
        catch (Exception excp)
        {
            // A client created but not connected is closed, so a failed open never leaves a
            // half-open socket in the field.
            if (socket != null)
            {
                socket.Close();  //Закрываем соединение.
                socket = null;
            }

            // Connection failures are logged and returned as false, never thrown to the caller.
            Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", excp.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Метод предназначен для отправки команды устройству.
    /// </summary>
    /// <param name="command">Команда для отправки.</param>
    /// <returns>Возвращает значение <b>false</b> в случае, когда метод не удалось выполнить корректно и <b>true</b> в обратном случае.</returns>
    protected override bool SendCommand(string command, RtspCommandType commandType)
    {
        try
        {
            // GetStream throws InvalidOperationException when the client is not connected. The
            // catch below turns that into false.
            if (socket != null && socket.GetStream() != null)
                return SendRequest(socket.GetStream(), command, commandType);
            else
                return false;
        }
        catch (Exception excp)
        {
            // Send errors are logged and reported as false, never thrown.
            Logger.LogError2(excp, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Метод предназначен для получения ответа от устройства.
    /// </summary>
    /// <param name="streamInitTimeout">Величина тайм-аута операции в миллисекундах.</param>
    /// <returns>В случае успешного выполнения метода - возвращается ответ от устройства, в обратном случае - <b>null</b>.</returns>
    protected override string ReceiveResponse(int streamInitTimeout, RtspCommandType commandType)
    {
        try
        {
            // A null return means no reply, whether there is no socket, no connection, or a read
            // error. The caller must treat null as failure.
            if (socket != null && socket.GetStream() != null)
                return ReadResponse(socket.GetStream(), HeaderTerminator, streamInitTimeout, commandType);
            else
                return null;
        }
        catch (Exception excp)
        {
            // Read errors are logged and reported as null, never thrown.
            Logger.LogError2(excp, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Метод предназначен для формирования команды типу <see cref="RtspCommands.OPTION"/>.
    /// </summary>
    /// <returns>Возвращает сформированную команду.</returns>
    protected override string BuildOptionsRequest()
    {
        string command;

        if (Authentication == AuthenticationType.Basic)
        {
            // CSeq is post-incremented, so every built request takes the next number even if it is
            // never sent. Session may still hold no id before SETUP. Basic credentials are base64
            // of "user:password", e.g. "u:p" gives "dTpw".
            command = String.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n",
                              SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId, Service.EncodeBase64(String.Format("{0}:{1}", UserName, Password)));
        }
        else
        {
            command = String.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n\r\n",
                              SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
        }

        return command;
    }

    /// <summary>
    /// Метод предназначен для проверки ответа камеры на запрос типа <see cref="RtspCommands.OPTION"/>.
    /// </summary>
    /// <param name="reply">Ответ от камеры на запрос типа <see cref="RtspCommands.OPTION"/>.</param>
    /// <returns>Возвращает значение <b>true</b> в случае, когда проверка была успешно пройдена и <b>false</b> - в обратном случае.</returns>
    protected override bool ParseOptionsResponse(string reply)
    {
        // Takes the token after "RTSP/1.0" in the status line, e.g. "RTSP/1.0 200 OK" gives "200".
        string returncode = RtspReplyParser.GetFieldValue(reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Any status other than 200 counts as failure, including other 2xx codes. The empty check
        // must come first because Convert.ToInt32 throws on an empty or non-numeric field.
        if (returncode == String.Empty || Convert.ToInt32(returncode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Метод предназначен для формирования команды типу <see cref="RtspCommands.DESCRIBE"/>.
    /// </summary>
    /// <returns>Возвращает сформированную команду.</returns>
    protected override string BuildDescribeRequest()
    {
        string command = String.Empty;

        // Without credentials the request carries no Authorization header. The 401 handled in
        // ParseDescribeResponse switches the scheme for the retry.
        if (Authentication == AuthenticationType.None)
        {
            command = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
                Host, Path, SessionState.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string authorization = String.Empty;

            if (Authentication == AuthenticationType.Basic)
            {
                authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                // Without qop, the digest response depends only on credentials, realm, nonce,
                // method and URI. No client nonce or counter is involved.
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponseNoneQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   "DESCRIBE",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                // NonceCount is stored as text and parsed as a decimal number. Int32.Parse throws
                // on anything else, e.g. a hex value like "0000000a". The exception leaves this
                // builder uncaught.
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponserAuthQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   Int32.Parse(SessionState.Digest.NonceCount),
                                                   SessionState.Digest.ClientNonce,
                                                   SessionState.Digest.Qop,
                                                   "DESCRIBE",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }

            // The header is stored in SessionState so that the request and any later reader of the
            // session see the exact value sent. The digest is computed for the "DESCRIBE" method
            // and must match the method in the request line.
            SessionState.AuthorizationHeader = authorization;
            command = String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                Host, Path, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.AuthorizationHeader);
        }

        return command;
    }

    /// <summary>
    /// Метод предназначен для проверки ответа камеры на запрос типа <see cref="RtspCommands.DESCRIBE"/>.
    /// </summary>
    /// <param name="reply">Ответ от камеры на запрос типа <see cref="RtspCommands.DESCRIBE"/>.</param>
    /// <returns>Возвращает значение <b>true</b> в случае, когда проверка была успешно пройдена и <b>false</b> - в обратном случае.</returns>
    protected override bool ParseDescribeResponse(string reply)
    {
        string returncode = RtspReplyParser.GetFieldValue(reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // 401 must be checked before the generic non-200 branch, or the challenge would be treated
        // as a plain failure and no scheme would be chosen. The empty check comes first because
        // Convert.ToInt32 throws FormatException on an empty or non-numeric code.
        if (returncode != String.Empty && Convert.ToInt32(returncode) == 401)
        {
            // Digest is tested before Basic, so a 401 that offers both schemes makes the client
            // use Digest. A 401 that names neither leaves Authentication unchanged.
            if (reply.Contains("Digest"))
            {
                Authentication = AuthenticationType.DigestNoneQop;
                SessionState.Digest = new DigestAuthorization(reply, "rtsp://" + Host + Path);
            }
            else if (reply.Contains("Basic"))
            {
                Authentication = AuthenticationType.Basic;
            }

            // Still false even after a scheme is picked. The caller has to send DESCRIBE again,
            // and the next BuildDescribeRequest reads the updated Authentication and adds the
            // header.
            return false;
        }
        else if (returncode == String.Empty || Convert.ToInt32(returncode) != 200)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Метод предназначен для формирования команды типу <see cref="RtspCommands.SETUP"/> для видеопотока.
    /// </summary>
    /// <returns>Возвращает сформированную команду .</returns>
    protected override string BuildSetupVideoRequest()
    {
        string connecttype = String.Empty;
        string contentBase = SessionState.ContentBase;

        if (Authentication == AuthenticationType.None)
        {
            connecttype = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                    SessionState.VideoControl == String.Empty ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? SessionState.VideoTrack : "/" + SessionState.VideoTrack) : SessionState.VideoControl, SessionState.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string authorization = String.Empty;

            if (Authentication == AuthenticationType.Basic)
            {
                authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                // The digest is computed for the SETUP method; the server checks it against the
                // method in the request line.
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponseNoneQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   "SETUP",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponserAuthQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   Int32.Parse(SessionState.Digest.NonceCount),
                                                   SessionState.Digest.ClientNonce,
                                                   SessionState.Digest.Qop,
                                                   "SETUP",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }

            SessionState.AuthorizationHeader = authorization;
            connecttype = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                    SessionState.VideoControl == String.Empty ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? SessionState.VideoTrack : "/" + SessionState.VideoTrack) : SessionState.VideoControl, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.AuthorizationHeader);
        }

        return connecttype;
    }

    /// <summary>
    /// Метод предназначен для проверки ответа камеры на запрос типа <see cref="RtspCommands.SETUP"/> для видеопотока.
    /// </summary>
    /// <param name="reply">Ответ от камеры на запрос типа <see cref="RtspCommands.SETUP"/>.</param>
    /// <returns>Возвращает значение <b>true</b> в случае, когда проверка была успешно пройдена и <b>false</b> - в обратном случае.</returns>
    protected override bool ParseSetupVideoResponse(string reply)
    {
        string returncode = RtspReplyParser.GetFieldValue(reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only 200 is accepted; an empty code short-circuits before Convert.ToInt32, which would
        // throw.
        if (returncode == String.Empty || Convert.ToInt32(returncode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Метод предназначен для формирования команды типу <see cref="RtspCommands.SETUP"/> для аудиопотока.
    /// </summary>
    /// <returns>Возвращает сформированную команду .</returns>
    protected override string BuildSetupAudioRequest()
    {
        string contentBase = SessionState.ContentBase;
        string connecttype = String.Empty;

        if (Authentication == AuthenticationType.None)
        {
            // The Session header reuses the id from the video SETUP reply, so video must be set up
            // first. Audio uses interleaved channels 2-3 so its packets do not mix with video's
            // 0-1 on the shared connection. The URL is built the same way as for video.
            connecttype = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                    SessionState.AudioControl == String.Empty ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? SessionState.AudioTrack : "/" + SessionState.AudioTrack) : SessionState.AudioControl, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            string authorization = String.Empty;

            if (Authentication == AuthenticationType.Basic)
            {
                authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                // The same SETUP digest as for video; each request recomputes it rather than
                // reusing the stored header.
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponseNoneQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   "SETUP",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponserAuthQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   Int32.Parse(SessionState.Digest.NonceCount),
                                                   SessionState.Digest.ClientNonce,
                                                   SessionState.Digest.Qop,
                                                   "SETUP",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }

            SessionState.AuthorizationHeader = authorization;
            // The audio URL is built as in the unauthorized branch, and it carries the
            // session id from the video SETUP.
            connecttype = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                    SessionState.AudioControl == String.Empty ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? SessionState.AudioTrack : "/" + SessionState.AudioTrack) : SessionState.AudioControl, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent, SessionState.AuthorizationHeader);
        }

        return connecttype;
    }

    /// <summary>
    /// Метод предназначен для проверки ответа камеры на запрос типа <see cref="RtspCommands.SETUP"/> для аудиопотока.
    /// </summary>
    /// <param name="reply">Ответ от камеры на запрос типа <see cref="RtspCommands.SETUP"/>.</param>
    /// <returns>Возвращает значение <b>true</b> в случае, когда проверка была успешно пройдена и <b>false</b> - в обратном случае.</returns>
    protected override bool ParseSetupAudioResponse(string reply)
    {
        string returncode = RtspReplyParser.GetFieldValue(reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only 200 is accepted; an empty code short-circuits before conversion.
        if (returncode == String.Empty || Convert.ToInt32(returncode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Метод предназначен для формирования команды типу <see cref="RtspCommands.SETUP"/> для потока метаданных.
    /// </summary>
    /// <returns>Возвращает сформированную команду .</returns>
    protected override string BuildSetupMetadataRequest()
    {
        string connecttype = String.Empty;
        string contentBase = SessionState.ContentBase;

        if (Authentication == AuthenticationType.None)
        {
            // Metadata uses interleaved channels 4-5, after video 0-1 and audio 2-3. It needs the
            // session id from the earlier SETUP, and a non-empty ContentBase when MetadataControl
            // is empty.
            connecttype = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n\r\n",
                    SessionState.MetadataControl == String.Empty ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? SessionState.MetadataTrack : "/" + SessionState.MetadataTrack) : SessionState.MetadataControl, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            string authorization = String.Empty;

            if (Authentication == AuthenticationType.Basic)
            {
                authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                // The same SETUP digest; the method string must stay "SETUP" for this request.
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponseNoneQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   "SETUP",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponserAuthQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   Int32.Parse(SessionState.Digest.NonceCount),
                                                   SessionState.Digest.ClientNonce,
                                                   SessionState.Digest.Qop,
                                                   "SETUP",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }

            SessionState.AuthorizationHeader = authorization;
            // Like the video and audio branches, this one builds the URL from MetadataControl or
            // the slash-joined track; unlike them, it states interleaved=4-5, in both authorized and
            // unauthorized requests.
            connecttype = String.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\nSession: {2}\r\nAuthorization: {3}\r\nUser-Agent: {4}\r\n\r\n",
                    SessionState.MetadataControl == String.Empty ? contentBase + (contentBase.Substring(contentBase.Length - 1) == "/" ? SessionState.MetadataTrack : "/" + SessionState.MetadataTrack) : SessionState.MetadataControl, SessionState.CSeq++, SessionState.SessionId, SessionState.AuthorizationHeader, ClientInfo.UserAgent);
        }

        return connecttype;
    }

    /// <summary>
    /// Метод предназначен для проверки ответа камеры на запрос типа <see cref="RtspCommands.SETUP"/> для потока метаданных.
    /// </summary>
    /// <param name="reply">Ответ от камеры на запрос типа <see cref="RtspCommands.SETUP"/>.</param>
    /// <returns>Возвращает значение <b>true</b> в случае, когда проверка была успешно пройдена и <b>false</b> - в обратном случае.</returns>
    protected override bool ParseSetupMetadataResponse(string reply)
    {
        string returncode = RtspReplyParser.GetFieldValue(reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only 200 is accepted; an empty code short-circuits before conversion.
        if (returncode == String.Empty || Convert.ToInt32(returncode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Метод предназначен для проверки ответа камеры на запрос типа <see cref="RtspCommands.PLAY"/>.
    /// </summary>
    /// <param name="reply">Ответ от камеры на запрос типа <see cref="RtspCommands.PLAY"/>.</param>
    /// <returns>Возвращает значение <b>true</b> в случае, когда проверка была успешно пройдена и <b>false</b> - в обратном случае.</returns>
    protected override bool ParsePlayResponse(string reply)
    {
        string returncode = RtspReplyParser.GetFieldValue(reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only 200 is accepted; an empty code short-circuits before conversion.
        if (returncode == String.Empty || Convert.ToInt32(returncode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Метод предназначен для формирования команды типу <see cref="RtspCommands.PLAY"/>.
    /// </summary>
    /// <returns>Возвращает сформированную команду .</returns>
    protected override string BuildPlayRequest()
    {
        string connecttype = String.Empty;

        if (Authentication == AuthenticationType.None)
        {
            // npt=0.000- asks the camera to start delivering from time zero with no end, so the
            // stream runs until TEARDOWN.
            connecttype = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n",
                SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
        }
        else
        {
            string authorization = String.Empty;

            if (Authentication == AuthenticationType.Basic)
            {
                authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                // The digest for PLAY; the method name is part of the hash, so it cannot be shared
                // with SETUP.
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponseNoneQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   "PLAY",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponserAuthQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   Int32.Parse(SessionState.Digest.NonceCount),
                                                   SessionState.Digest.ClientNonce,
                                                   SessionState.Digest.Qop,
                                                   "PLAY",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }

            SessionState.AuthorizationHeader = authorization;
            // The authorized PLAY has no Range header, unlike the unauthorized one.
            connecttype = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.AuthorizationHeader, SessionState.SessionId);
        }

        return connecttype;
    }

    /// <summary>
    /// Метод предназначен для проверки ответа камеры на запрос типа <see cref="RtspCommands.TEARDOWN"/>.
    /// </summary>
    /// <param name="reply">Ответ от камеры на запрос типа <see cref="RtspCommands.TEARDOWN"/>.</param>
    /// <returns>Возвращает значение <b>true</b> в случае, когда проверка была успешно пройдена и <b>false</b> - в обратном случае.</returns>
    protected override bool ParseTeardownResponse(string reply)
    {
        string returncode = RtspReplyParser.GetFieldValue(reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        // Only 200 is accepted; an empty code short-circuits before conversion.
        if (returncode == String.Empty || Convert.ToInt32(returncode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Метод предназначен для формирования команды типу <see cref="RtspCommands.TEARDOWN"/>.
    /// </summary>
    /// <returns>Возвращает сформированную команду .</returns>
    protected override string BuildTeardownRequest()
    {
        string connecttype = String.Empty;

        if (Authentication == AuthenticationType.None)
        {
            // TEARDOWN targets the whole ContentBase and the Session id, so it ends every track
            // set up in this session.
            connecttype = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
        }
        else
        {
            string authorization = String.Empty;

            if (Authentication == AuthenticationType.Basic)
            {
                authorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestNoneQop)
            {
                // The digest for TEARDOWN; the method name is part of the hash.
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponseNoneQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   "TEARDOWN",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }
            else if (Authentication == AuthenticationType.DigestAuthQop)
            {
                authorization = "Digest " + BasicAuthEncoder.CreateAuthResponserAuthQop(
                                                   UserName,
                                                   Password,
                                                   SessionState.Digest.Realm,
                                                   SessionState.Digest.Nonce,
                                                   Int32.Parse(SessionState.Digest.NonceCount),
                                                   SessionState.Digest.ClientNonce,
                                                   SessionState.Digest.Qop,
                                                   "TEARDOWN",
                                                   SessionState.Digest.Username,
                                                   String.Empty);
            }

            SessionState.AuthorizationHeader = authorization;
            // The TEARDOWN digest is computed afresh with the current nonce state, like every
            // other request.
            connecttype = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                SessionState.ContentBase, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.AuthorizationHeader, SessionState.SessionId);
        }

        return connecttype;
    }

    #endregion
}
