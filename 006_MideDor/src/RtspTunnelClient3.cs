/*
 * Runs an RTSP session through an HTTP tunnel made of two TCP connections that share one random
 * x-sessioncookie value. IsReady first opens the GET connection and retries it once with
 * credentials after a 401. It then opens the POST connection, whose body carries the later
 * requests. Each Build* method returns a Base64-encoded RTSP request carrying the next State.CSeq
 * and an Authorization header chosen by AuthType and State.Challenge. SendRequest sends the Init1
 * GET on GetClient and every other command type on PostClient, while ReceiveResponse always reads
 * from GetClient. The Parse* methods accept only status 200, and Stop closes both sockets after
 * the base shutdown.
 */
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// RTSP-клиент, работающий через HTTP-туннель.
/// </summary>
public abstract class RtspTunnelClient3 : RtspClient3
{
    #region Поля.

    /// <summary>
    /// TCP-клиент, через который посылаются GET-запросы камере.
    /// </summary>
    protected TcpClient GetClient = null;

    /// <summary>
    /// TCP-клиент, через который посылаются POST-запросы камере.
    /// </summary>
    protected TcpClient PostClient = null;

    /// <summary>
    /// Префикс версии HTTP.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";
    #endregion

    #region Конструктор.

    /// <summary>
    /// Passes every setting unchanged to the base constructor; GetClient and PostClient stay null
    /// until IsReady creates them.
    /// </summary>
    protected RtspTunnelClient3(string host, string streamPath, NetworkStreamType streamType, string userName, int port, string password, bool useTcpTransport, bool allowRetry)
        : base(host, streamPath, streamType, userName, port, password, useTcpTransport, allowRetry)
    {
    }

    #endregion

    #region Закрытые методы.

    /// <summary>
    /// Закрытие соединения с камерой по протоколу RTSP через HTTP-туннель.
    /// </summary>
    /// <returns>True - соединение закрыто успешно.
    /// <para>False - при закрытии соединения произошли ошибки.</para></returns>
    public override bool Stop()
    {
        // The base shutdown runs first, while both tunnel sockets are still open; a false from it
        // is kept even if both closes below succeed.
        bool result = base.Stop();

        // Each socket is closed in its own try block, so an exception on the GET socket still lets
        // the POST socket close; either exception turns the result into false.
        try
        {
            // The null check lets Stop run before IsReady or run twice: the field is set to null
            // after Close, so a repeat call skips this block.
            if (this.GetClient != null)
            {
                // Send and receive timeouts are cut to 1 ms before Close is called on this
                // connection.
                this.GetClient.SendTimeout = 1;
                this.GetClient.ReceiveTimeout = 1;

                this.GetClient.Close();
                this.GetClient = null;
            }
        }
        catch (Exception ex)
        {
            // The exception is logged with an empty message and the result is marked as failed,
            // but the method goes on to close PostClient.
            Logger.LogError2(ex, "");
            result = false;
        }

        try
        {
            // Handled the same way as GetClient: a null field is skipped, and the field is cleared
            // after Close so later calls see no socket.
            if (this.PostClient != null)
            {
                this.PostClient.SendTimeout = 1;
                this.PostClient.ReceiveTimeout = 1;

                this.PostClient.Close();
                this.PostClient = null;
            }
        }
        catch (Exception ex)
        {
            // A failure here also makes Stop return false, even when the base shutdown and the GET
            // socket close succeeded.
            Logger.LogError2(ex, "");
            result = false;
        }

        // The result is true only when base.Stop returned true and neither close threw.
        return result;
    }

    /// <summary>
    /// Установка сеанса соединения с камерой.
    /// </summary>
    /// <returns>True - сеанс установлен успешно.
    /// <para>False при установке соединения произошли ошибки.</para></returns>
    protected override bool IsReady()
    {
        // Builds the tunnel in a fixed order: GET connect, GET send and receive, an optional
        // authenticated GET retry, then POST connect and send. Any exception, such as a failed
        // Connect or a non-numeric status passed to Convert.ToInt32, is caught at the end and
        // returns false.
        try
        {
            // The cookie comes from a cryptographic random generator. The same value is put on
            // both the GET and the POST request so that the camera can pair the two connections
            // into one tunnel.
            byte[] _CookieBytes = new byte[4];
            using (RNGCryptoServiceProvider _Rng = new RNGCryptoServiceProvider())
            {
                _Rng.GetBytes(_CookieBytes);
            }
            // The mask clears the top bit, so the decimal cookie is always between 0 and
            // 2147483647. For example, random bytes read as 0xFFFFFFFF give 0x7FFFFFFF, which is
            // sent as "2147483647".
            string _SessionCookie = (BitConverter.ToUInt32(_CookieBytes, 0) & 0x7FFFFFFF).ToString();
            string _GetCommand = string.Empty;
            string _PostCommand = string.Empty;

            string _Response;
            string _iCode;
            string _Authentication = "";

            // Both clients are created up front, but only GetClient is connected here; PostClient
            // is connected only after the GET exchange has returned 200.
            this.GetClient = SocketFactory.CreateClient(this.UseTcpTransport, this.AllowRetry);
            this.PostClient = SocketFactory.CreateClient(this.UseTcpTransport, this.AllowRetry);

            this.GetClient.Connect(this.Host, this.Port);

            // The request line becomes "GET <path> HTTP/1.1" because a literal 1 is appended after
            // HttpVersion. The Accept header asks for the tunnelled content type, and the blank
            // line at the end closes the header block.
            _GetCommand = string.Format
                (
                "GET {0} {1}1" + "\r\n" +
                "x-sessioncookie: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Host: {4}" + "\r\n" +
                "Connection: Keep-Alive" + "\r\n" +
                "Accept: application/x-rtsp-tunnelled" + "\r\n" +
                "Pragma: no-cache" + "\r\n" +
                "Cache-Control: no-cache" + "\r\n" + "\r\n",

                this.StreamPath, this.HttpVersion, _SessionCookie,
                ClientInfo.UserAgent, this.Host
                );

            // Init1 makes SendRequest write to GetClient. A false return means GetClient or its
            // stream was unavailable, or the write failed.
            if (!this.SendRequest(_GetCommand, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }
            // ResponseTimeout is passed as the receive size argument. A null return means the read
            // threw or GetClient was missing.
            if ((_Response = this.ReceiveResponse(this.ResponseTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // The status code is the field found after the HttpVersion prefix, split by spaces. An
            // empty string means no code was found and is treated as failure below.
            _iCode = StringHelper.GetFieldValue(_Response, this.HttpVersion, new char[] { ' ' }, new char[] { ' ' });

            // Only a 401 leads to the authenticated retry. Any other code skips to the else-if
            // branch, where everything except 200 returns false.
            if (_iCode != "" && Convert.ToInt32(_iCode) == 401)
            {
                // The scheme is chosen by a plain substring search of the whole response. "Basic"
                // is tested first, so a response that names both schemes selects Basic. If neither
                // word appears, AuthType keeps its earlier value.
                if (_Response.Contains("Basic"))
                {
                    this.AuthType = AuthenticationType.Basic;
                }
                else if (_Response.Contains("Digest"))
                {
                    this.AuthType = AuthenticationType.DigestNoneQop;
                    this.State.Challenge = new DigestChallenge11(_Response, "rtsp://" + this.Host + ":" + this.Port + this.StreamPath);
                }

                // The header value depends on AuthType as set above or earlier. With None, or with
                // a 401 that names no known scheme, _Authentication stays empty and the retry
                // sends an empty Authorization header.
                if (this.AuthType == AuthenticationType.Basic)
                {
                    _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
                }
                else if (this.AuthType == AuthenticationType.DigestNoneQop)
                {
                    // The digest is computed for method "GET" with the challenge's realm, nonce
                    // and request URI, because the request it signs is the HTTP GET of the tunnel,
                    // not an RTSP method.
                    _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                        State.Challenge.Nonce, "GET", State.Challenge.RequestUri, "");
                }
                else if (this.AuthType == AuthenticationType.DigestAuthQop)
                {
                    // The qop variant parses NonceCount with int.Parse. A non-numeric value
                    // throws, and the catch at the end of IsReady turns that into false.
                    _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                        State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                        State.Challenge.ClientNonce, State.Challenge.Qop, "GET",
                        State.Challenge.RequestUri, "");
                }

                // Same GET as before with the same session cookie, plus the Authorization line
                // placed just before the closing blank line.
                _GetCommand = string.Format
                    (
                    "GET {0} {1}1" + "\r\n" +
                    "x-sessioncookie: {2}" + "\r\n" +
                    "User-Agent: {3}" + "\r\n" +
                    "Host: {4}" + "\r\n" +
                    "Connection: Keep-Alive" + "\r\n" +
                    "Accept: application/x-rtsp-tunnelled" + "\r\n" +
                    "Pragma: no-cache" + "\r\n" +
                    "Cache-Control: no-cache" + "\r\n" +
                    "Authorization: {5}" + "\r\n" + "\r\n",

                    this.StreamPath, this.HttpVersion, _SessionCookie,
                    ClientInfo.UserAgent, this.Host, _Authentication
                    );

                // The authenticated GET goes over a new connection: the first GET socket is closed
                // and a fresh client is created and connected before sending.
                this.GetClient.Close();
                this.GetClient = SocketFactory.CreateClient(this.UseTcpTransport, this.AllowRetry);
                this.GetClient.Connect(this.Host, this.Port);

                // The retry gets exactly one attempt. A second 401 is not handled again and falls
                // through to the non-200 check below.
                if (!this.SendRequest(_GetCommand, RtspCommandType.Init1))
                {
                    Logger.Log("Неудача при посылке GET-запроса камере.");
                    return false;
                }
                if ((_Response = this.ReceiveResponse(this.ResponseTimeout, RtspCommandType.Init1)) == null)
                {
                    Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                    return false;
                }

                // The retry's status is parsed the same way as the first one. Here only 200
                // continues, so an empty or other code ends setup with false.
                _iCode = StringHelper.GetFieldValue(_Response, this.HttpVersion, new char[] { ' ' }, new char[] { ' ' });
                if ((_iCode == string.Empty) || (Convert.ToInt32(_iCode) != 200))
                {
                    return false;
                }
            }
            else if ((_iCode == string.Empty) || (Convert.ToInt32(_iCode) != 200))
            {
                // Reached when the first GET returned something other than 401 or 200, or no
                // parsable code at all.
                return false;
            }

            // The POST credentials are computed again with method "POST", using the same challenge
            // data as the GET, because the digest response depends on the HTTP method.
            if (this.AuthType == AuthenticationType.Basic)
            {
                _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (this.AuthType == AuthenticationType.DigestNoneQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, "POST", State.Challenge.RequestUri, "");
            }
            else if (this.AuthType == AuthenticationType.DigestAuthQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                       State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                       State.Challenge.ClientNonce, State.Challenge.Qop, "POST",
                       State.Challenge.RequestUri, "");
            }

            // With no authentication the POST omits the Authorization header entirely, instead of
            // sending it with an empty value.
            if (this.AuthType == AuthenticationType.None)
            {
                // Content-Length is the fixed value 32767, not the length of any body, because the
                // body is written later as separate Base64-encoded RTSP requests through
                // PostClient.
                _PostCommand = string.Format
                    (
                    "POST {0} {1}1" + "\r\n" +
                    "Content-Type: application/x-rtsp-tunnelled" + "\r\n" +
                    "x-sessioncookie: {2}" + "\r\n" +
                    "Content-Length: {3}" + "\r\n" +
                    "User-Agent: {4}" + "\r\n" +
                    "Host: {5}" + "\r\n" +
                    "Connection: Keep-Alive" + "\r\n" +
                    "Pragma: no-cache" + "\r\n" +
                    "Cache-Control: no-cache" + "\r\n" + "\r\n",

                    this.StreamPath, this.HttpVersion,
                    _SessionCookie, "32767", ClientInfo.UserAgent, this.Host
                    );

            }
            else
            {
                // Identical to the unauthenticated POST apart from the Authorization line, and it
                // carries the same cookie as the GET.
                _PostCommand = string.Format
                    (
                    "POST {0} {1}1" + "\r\n" +
                    "Content-Type: application/x-rtsp-tunnelled" + "\r\n" +
                    "x-sessioncookie: {2}" + "\r\n" +
                    "Content-Length: {3}" + "\r\n" +
                    "User-Agent: {4}" + "\r\n" +
                    "Host: {5}" + "\r\n" +
                    "Connection: Keep-Alive" + "\r\n" +
                    "Pragma: no-cache" + "\r\n" +
                    "Cache-Control: no-cache" + "\r\n" +
                    "Authorization: {6}" + "\r\n" + "\r\n",

                    this.StreamPath, this.HttpVersion,
                    _SessionCookie, "32767", ClientInfo.UserAgent, this.Host, _Authentication
                    );
            }

            // The POST connection is opened only at this point, after the GET side has answered
            // 200.
            this.PostClient.Connect(this.Host, this.Port);

            // Init2 routes the write to PostClient. No response is read for the POST; replies to
            // tunnelled requests arrive on GetClient.
            if (!this.SendRequest(_PostCommand, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
        }
        catch (Exception ex)
        {
            // Connect, parse and encoding failures all end here, are logged, and make IsReady
            // return false. Sockets already opened are left for Stop to close.
            Logger.LogError2(ex, "");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Посылка данных камере при установлении соединения.
    /// </summary>
    /// <param name="data">Передаваемые данные.</param>
    /// <param name="commandType">Тип команды.</param>
    /// <returns>True - данные посланы успешно.
    /// <para>False - после передачи данных произошли ошибки.</para></returns>
    protected override bool SendRequest(string data, RtspCommandType commandType)
    {
        try
        {
            // Only Init1 goes to the GET connection. Init2 and every later RTSP command go to
            // PostClient, which is the upstream half of the tunnel.
            if (commandType == RtspCommandType.Init1)
            {
                // GetStream is called only when the client exists. On an unconnected TcpClient it
                // throws InvalidOperationException, and the catch below turns that into false.
                if (this.GetClient != null && this.GetClient.GetStream() != null)
                {
                    return RtspClient3.WriteRequest(this.GetClient.GetStream(), data, commandType);
                }
            }
            else
            {
                // Any command type other than Init1 lands here, so Build* output written through
                // this method always goes into the POST body.
                if (this.PostClient != null && this.PostClient.GetStream() != null)
                {
                    return RtspClient3.WriteRequest(this.PostClient.GetStream(), data, commandType);
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged but not rethrown; the method falls through and returns false.
            Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
        }

        return false;
    }

    /// <summary>
    /// Чтение данных с камеры при установлении соединения.
    /// </summary>
    /// <param name="bufferSize">Размер буфера приёма.</param>
    /// <param name="commandType">Тип команды.</param>
    /// <returns>Строка принятых данных.</returns>
    protected override string ReceiveResponse(int bufferSize, RtspCommandType commandType)
    {
        try
        {
            // commandType does not choose the socket here: every response, including replies to
            // requests sent on PostClient, is read from GetClient.
            if (this.GetClient != null && this.GetClient.GetStream() != null)
            {
                // The read is bounded by HeaderTerminator and the given size, and commandType is
                // passed through unchanged.
                return RtspClient3.ReadResponse(this.GetClient.GetStream(), this.HeaderTerminator, bufferSize, commandType);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
        }

        // Null is the failure signal used by IsReady: GetClient was missing or the read threw.
        return null;
    }

    /// <summary>
    /// Создание запроса OPTIONS.
    /// </summary>
    /// <returns>Строка с запросом.</returns>
    protected override string BuildOptionsRequest()
    {
        // OPTIONS sends an Authorization header that matches AuthType, and none when AuthType is
        // None. Reading State.CSeq++ inside the call advances the sequence number even if
        // the request is never sent.
        string _Authentication = "";
        // Each Build* method repeats this chain. Basic needs only the credentials, while both
        // Digest variants read State.Challenge and name the RTSP method ("OPTIONS" here) in the
        // digest.
        if (this.AuthType == AuthenticationType.Basic)
        {
            _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
        }
        else if (this.AuthType == AuthenticationType.DigestNoneQop)
        {
            _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                State.Challenge.Nonce, "OPTIONS", State.Challenge.RequestUri, "");
        }
        else if (this.AuthType == AuthenticationType.DigestAuthQop)
        {
            _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                State.Challenge.ClientNonce, State.Challenge.Qop, "OPTIONS",
                State.Challenge.RequestUri, "");
        }

        // Slot {3} holds either an empty string or a full "Authorization: ...\r\n" line, and the
        // final CRLF closes the header. With Basic auth the request ends "Session:
        // 12345\r\nAuthorization: Basic ...\r\n\r\n"; without auth it ends "Session:
        // 12345\r\n\r\n".
        string _OptionsCommand = string.Format
            (
            "OPTIONS * RTSP/1.0" + "\r\n" +
            "CSeq: {0}" + "\r\n" +
            "User-Agent: {1}" + "\r\n" +
            "Session: {2}" + "\r\n" +
            "{3}" + "\r\n",

            this.State.CSeq++,
            ClientInfo.UserAgent,
            this.State.SessionId,
            (_Authentication == "" ? "" : "Authorization: " + _Authentication + "\r\n")
            );

        // The request is returned Base64-encoded because it travels inside the POST body of the
        // tunnel, not as raw RTSP text.
        return Base64Encoder.Encode(_OptionsCommand);
    }

    /// <summary>
    /// Проверка ответа на OPTIONS.
    /// </summary>
    /// <param name="response">Ответ на запрос OPTIONS.</param>
    /// <returns>True - проверка прошла успешно.
    /// <para>False - проверка провалена.</para></returns>
    protected override bool ParseOptionsResponse(string response)
    {
        // RTSP replies are matched on the "RTSP/1.0" prefix rather than HttpVersion. An empty code
        // fails at once, and a non-numeric one makes Convert.ToInt32 throw, which this method does
        // not catch.
        string _sCode = StringHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only 200 passes; any other status, including redirects and 401, returns false.
        if (_sCode == string.Empty || Convert.ToInt32(_sCode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Создание запроса DESCRIBE.
    /// </summary>
    /// <returns>Строка с запросом.</returns>
    protected override string BuildDescribeRequest()
    {
        string _DescribeStreamCommand = string.Empty;

        // Without authentication the Authorization header is left out entirely instead of being
        // sent empty.
        if (this.AuthType == AuthenticationType.None)
        {
            _DescribeStreamCommand = string.Format
                (
                "DESCRIBE rtsp://{0}{1} RTSP/1.0" + "\r\n" +
                "CSeq: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Accept: application/sdp" + "\r\n\r\n",

                this.Host, this.StreamPath,
                this.State.CSeq++, ClientInfo.UserAgent
                );
        }
        else
        {
            string _Authentication = "";
            // Same scheme selection as in the other builders, with "DESCRIBE" as the digest
            // method. It relies on AuthType and State.Challenge as last set by IsReady or
            // ParseDescribeResponse.
            if (this.AuthType == AuthenticationType.Basic)
            {
                _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (this.AuthType == AuthenticationType.DigestNoneQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, "DESCRIBE", State.Challenge.RequestUri, "");
            }
            else if (this.AuthType == AuthenticationType.DigestAuthQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                    State.Challenge.ClientNonce, State.Challenge.Qop,
                    "DESCRIBE", State.Challenge.RequestUri, "");
            }

            // CSeq is post-incremented. If State.CSeq is 3, this request carries "CSeq: 3" and the
            // counter becomes 4, whether or not the request is later sent.
            _DescribeStreamCommand = string.Format
                (
                "DESCRIBE rtsp://{0}{1} RTSP/1.0" + "\r\n" +
                "CSeq: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Authorization: {4}" + "\r\n" +
                "Accept: application/sdp" + "\r\n" + "\r\n",

                this.Host, this.StreamPath,
                this.State.CSeq++, ClientInfo.UserAgent, _Authentication
                );
        }

        // Base64 output like the other builders, ready to be written through SendRequest to
        // PostClient.
        return Base64Encoder.Encode(_DescribeStreamCommand);
    }

    /// <summary>
    /// Проверка ответа на DESCRIBE.
    /// </summary>
    /// <param name="response">Ответ на запрос DESCRIBE.</param>
    /// <returns>True - проверка прошла успешно.
    /// <para>False - проверка провалена.</para></returns>
    protected override bool ParseDescribeResponse(string response)
    {
        // A 401 is checked before the general non-200 test so that its challenge can be recorded
        // first.
        string _statusCode = StringHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (_statusCode != "" && Convert.ToInt32(_statusCode) == 401)
        {
            // "Basic" is matched first, as in IsReady. A response naming neither scheme leaves
            // AuthType and State.Challenge unchanged.
            if (response.Contains("Basic"))
            {
                this.AuthType = AuthenticationType.Basic;
            }
            else if (response.Contains("Digest"))
            {
                this.AuthType = AuthenticationType.DigestNoneQop;
                this.State.Challenge = new DigestChallenge11(response, "rtsp://" + this.Host + this.StreamPath);
            }

            // The method returns false even after recording the scheme; the new AuthType and
            // Challenge take effect the next time a Build* method runs.
            return false;
        }
        else if (_statusCode == string.Empty || Convert.ToInt32(_statusCode) != 200)
        {
            // Any status other than 200 or 401, or a missing code, fails. A non-numeric code
            // throws from Convert.ToInt32 instead.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Создание запроса SETUP для видеопотока.
    /// </summary>
    /// <returns>Строка с запросом.</returns>
    protected override string BuildSetupVideoRequest()
    {
        // The target is VideoControlUrl when it is set. Otherwise it is ContentBase joined to
        // VideoControl with exactly one slash.
        string _SetupCommand = string.Empty;
        // ContentBase must be non-empty whenever VideoControlUrl is empty, because
        // Substring(Length - 1) on an empty string throws ArgumentOutOfRangeException.
        string _TempSession = this.State.ContentBase;

        // The video SETUP has no Session header, while the audio and metadata SETUP requests below
        // carry State.SessionId.
        if (this.AuthType == AuthenticationType.None)
        {
            _SetupCommand = string.Format
                (
                "SETUP {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "User-Agent: {2}" + "\r\n" +
                "Transport: RTP/AVP/TCP;unicast" + "\r\n" + "\r\n",
                (this.State.VideoControlUrl == string.Empty ?
                _TempSession + (_TempSession.Substring(_TempSession.Length - 1) == "/" ? this.State.VideoControl : "/" + this.State.VideoControl) :
                this.State.VideoControlUrl),
                this.State.CSeq++, ClientInfo.UserAgent
                );
        }
        else
        {
            // The credentials use method "SETUP", the same as the audio and metadata setup
            // requests.
            string _Authentication = "";
            if (this.AuthType == AuthenticationType.Basic)
            {
                _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (this.AuthType == AuthenticationType.DigestNoneQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, "SETUP", State.Challenge.RequestUri, "");
            }
            else if (this.AuthType == AuthenticationType.DigestAuthQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                    State.Challenge.ClientNonce, State.Challenge.Qop, "SETUP",
                    State.Challenge.RequestUri, "");
            }

            // Same URL choice and transport as the unauthenticated form, with the Authorization
            // line placed before Transport.
            _SetupCommand = string.Format
                (
                "SETUP {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "User-Agent: {2}" + "\r\n" +
                "Authorization: {3}" + "\r\n" +
                "Transport: RTP/AVP/TCP;unicast" + "\r\n" + "\r\n",
                (this.State.VideoControlUrl == string.Empty ?
                _TempSession + (_TempSession.Substring(_TempSession.Length - 1) == "/" ? this.State.VideoControl : "/" + this.State.VideoControl) :
                this.State.VideoControlUrl),
                this.State.CSeq++, ClientInfo.UserAgent, _Authentication
                );
        }

        // The result is Base64-encoded for the POST body, like every other RTSP request in this
        // class.
        return Base64Encoder.Encode(_SetupCommand);
    }

    /// <summary>
    /// Проверка ответа на SETUP видеопотока.
    /// </summary>
    /// <param name="response">Ответ на запрос SETUP.</param>
    /// <returns>True - проверка прошла успешно.
    /// <para>False - проверка провалена.</para></returns>
    protected override bool ParseSetupVideoResponse(string response)
    {
        // Only 200 accepts the video setup; an empty code fails, and a non-numeric one throws from
        // Convert.ToInt32.
        string _sCode = StringHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (_sCode == string.Empty || Convert.ToInt32(_sCode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Создание запроса SETUP для звукового потока.
    /// </summary>
    /// <returns>Строка с запросом.</returns>
    protected override string BuildSetupAudioRequest()
    {
        // The audio URL follows the same rule as video, using AudioControlUrl or ContentBase plus
        // AudioControl, so ContentBase must again be non-empty when AudioControlUrl is empty.
        string _SetupStreamCommand = string.Empty;
        string _TempSession = this.State.ContentBase;

        if (this.AuthType == AuthenticationType.None)
        {
            // Unlike the video SETUP, this request includes "Session:" with State.SessionId, so it
            // joins the session already open for video.
            _SetupStreamCommand = string.Format
                (
                "SETUP {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "Session: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Transport: RTP/AVP/TCP;unicast" + "\r\n" + "\r\n",
                (this.State.AudioControlUrl == string.Empty ?
                _TempSession + (_TempSession.Substring(_TempSession.Length - 1) == "/" ? this.State.AudioControl : "/" + this.State.AudioControl) :
                this.State.AudioControlUrl),
                this.State.CSeq++, this.State.SessionId, ClientInfo.UserAgent
                );
        }
        else
        {
            // The scheme choice is the same as in the other builders, with "SETUP" as the digest
            // method.
            string _Authentication = "";
            if (this.AuthType == AuthenticationType.Basic)
            {
                _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (this.AuthType == AuthenticationType.DigestNoneQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, "SETUP", State.Challenge.RequestUri, "");
            }
            else if (this.AuthType == AuthenticationType.DigestAuthQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                    State.Challenge.ClientNonce, State.Challenge.Qop, "SETUP",
                    State.Challenge.RequestUri, "");
            }

            // Authorized form of the audio SETUP. It carries the same session ID and one CSeq
            // number taken from State.CSeq.
            _SetupStreamCommand = string.Format
                (
                "SETUP {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "Session: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Authorization: {4}" + "\r\n" +
                "Transport: RTP/AVP/TCP;unicast" + "\r\n" + "\r\n",
                (this.State.AudioControlUrl == string.Empty ?
                _TempSession + (_TempSession.Substring(_TempSession.Length - 1) == "/" ? this.State.AudioControl : "/" + this.State.AudioControl) :
                this.State.AudioControlUrl),
                this.State.CSeq++, this.State.SessionId, ClientInfo.UserAgent, _Authentication
                );
        }

        return Base64Encoder.Encode(_SetupStreamCommand);
    }

    /// <summary>
    /// Проверка ответа на SETUP звукового потока.
    /// </summary>
    /// <param name="response">Ответ на запрос SETUP.</param>
    /// <returns>True - проверка прошла успешно.
    /// <para>False - проверка провалена.</para></returns>
    protected override bool ParseSetupAudioResponse(string response)
    {
        string _sCode = StringHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (_sCode == string.Empty || Convert.ToInt32(_sCode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Создание запроса SETUP для потока метаданных.
    /// </summary>
    /// <returns>Строка с запросом.</returns>
    protected override string BuildSetupMetadataRequest()
    {
        // The metadata SETUP follows the audio pattern: MetadataControlUrl if set, otherwise
        // ContentBase plus MetadataControl with one slash, plus the Session header.
        string _PlayCommand = string.Empty;
        string _TempSession = this.State.ContentBase;

        if (this.AuthType == AuthenticationType.None)
        {
            // The Session header joins this track to the existing session. An empty ContentBase
            // combined with an empty MetadataControlUrl throws at Substring.
            _PlayCommand = string.Format
                (
                "SETUP {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "Session: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Transport: RTP/AVP/TCP;unicast" + "\r\n" + "\r\n",
                (this.State.MetadataControlUrl == string.Empty ?
                _TempSession + (_TempSession.Substring(_TempSession.Length - 1) == "/" ? this.State.MetadataControl : "/" + this.State.MetadataControl) :
                this.State.MetadataControlUrl),
                this.State.CSeq++, this.State.SessionId, ClientInfo.UserAgent
                );
        }
        else
        {
            string _Authentication = "";
            if (this.AuthType == AuthenticationType.Basic)
            {
                _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (this.AuthType == AuthenticationType.DigestNoneQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, "SETUP", State.Challenge.RequestUri, "");
            }
            else if (this.AuthType == AuthenticationType.DigestAuthQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                    State.Challenge.ClientNonce, State.Challenge.Qop, "SETUP",
                    State.Challenge.RequestUri, "");
            }

            // Authorized variant, with the digest computed for "SETUP" and the same URL choice as
            // above.
            _PlayCommand = string.Format
                (
                "SETUP {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "Session: {2}" + "\r\n" +
                "User-Agent: {3}" + "\r\n" +
                "Authorization: {4}" + "\r\n" +
                "Transport: RTP/AVP/TCP;unicast" + "\r\n" + "\r\n",
                (this.State.MetadataControlUrl == string.Empty ?
                _TempSession + (_TempSession.Substring(_TempSession.Length - 1) == "/" ? this.State.MetadataControl : "/" + this.State.MetadataControl) :
                this.State.MetadataControlUrl),
                this.State.CSeq++, this.State.SessionId, ClientInfo.UserAgent, _Authentication
                );
        }
        // Base64-encoded like the other requests.
        return Base64Encoder.Encode(_PlayCommand);
    }

    /// <summary>
    /// Проверка ответа на SETUP потока метаданных.
    /// </summary>
    /// <param name="response">Ответ на запрос SETUP.</param>
    /// <returns>True - проверка прошла успешно.
    /// <para>False - проверка провалена.</para></returns>
    protected override bool ParseSetupMetadataResponse(string response)
    {
        // The metadata setup succeeds only on status 200.
        string _sCode = StringHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (_sCode == string.Empty || Convert.ToInt32(_sCode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Создание команды PLAY.
    /// </summary>
    /// <returns>Строка с запросом.</returns>
    protected override string BuildPlayRequest()
    {
        // PLAY targets the aggregate ContentBase URL rather than a track URL, so it starts every
        // track set up in the session.
        string _PlayCommand = string.Empty;
        if (this.AuthType == AuthenticationType.None)
        {
            // "Range: npt=0.000-" asks for playback from time zero with no end point. The Session
            // header names the session created by the SETUP requests.
            _PlayCommand = string.Format
                (
                "PLAY {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "User-Agent: {2}" + "\r\n" +
                "Range: npt=0.000-" + "\r\n" +
                "Session: {3}" + "\r\n" + "\r\n",

                this.State.ContentBase,
                this.State.CSeq++, ClientInfo.UserAgent, this.State.SessionId
                );
        }
        else
        {
            string _Authentication = "";
            if (this.AuthType == AuthenticationType.Basic)
            {
                _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (this.AuthType == AuthenticationType.DigestNoneQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, "PLAY", State.Challenge.RequestUri, "");
            }
            else if (this.AuthType == AuthenticationType.DigestAuthQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                    State.Challenge.ClientNonce, State.Challenge.Qop, "PLAY",
                    State.Challenge.RequestUri, "");
            }

            // Same as the unauthenticated PLAY except for the Authorization line between Range and
            // Session, with "PLAY" as the digest method.
            _PlayCommand = string.Format
                (
                "PLAY {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "User-Agent: {2}" + "\r\n" +
                "Range: npt=0.000-" + "\r\n" +
                "Authorization: {3}" + "\r\n" +
                "Session: {4}" + "\r\n" + "\r\n",

                this.State.ContentBase,
                this.State.CSeq++, ClientInfo.UserAgent, _Authentication, this.State.SessionId
                );
        }

        // Base64-encoded for the POST side of the tunnel.
        return Base64Encoder.Encode(_PlayCommand);
    }

    /// <summary>
    /// Проверка ответа на запрос PLAY.
    /// </summary>
    /// <param name="response">Ответ на запрос PLAY.</param>
    /// <returns>True - проверка прошла успешно.
    /// <para>False - проверка провалена.</para></returns>
    protected override bool ParsePlayResponse(string response)
    {
        // Playback is accepted only on 200; an empty code fails, and a non-numeric one throws.
        string _sCode = StringHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (_sCode == string.Empty || Convert.ToInt32(_sCode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Создание команды TEARDOWN.
    /// </summary>
    /// <returns>Строка с запросом.</returns>
    protected override string BuildTeardownRequest()
    {
        // TEARDOWN also addresses the aggregate ContentBase URL and the current SessionId, so it
        // closes the whole session rather than a single track.
        string _TearDownCommand = string.Empty;
        if (this.AuthType == AuthenticationType.None)
        {
            // No Range header is sent; CSeq still advances by one.
            _TearDownCommand = string.Format
                (
                "TEARDOWN {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "User-Agent: {2}" + "\r\n" +
                "Session: {3}" + "\r\n" + "\r\n",

                this.State.ContentBase,
                this.State.CSeq++, ClientInfo.UserAgent, this.State.SessionId
                );
        }
        else
        {
            string _Authentication = "";
            if (this.AuthType == AuthenticationType.Basic)
            {
                _Authentication = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (this.AuthType == AuthenticationType.DigestNoneQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, "TEARDOWN", State.Challenge.RequestUri, "");
            }
            else if (this.AuthType == AuthenticationType.DigestAuthQop)
            {
                _Authentication = "Digest " + BasicAuthEncoder.EncodeDigestQop(UserName, Password, State.Challenge.Realm,
                    State.Challenge.Nonce, int.Parse(State.Challenge.NonceCount),
                    State.Challenge.ClientNonce, State.Challenge.Qop, "TEARDOWN",
                    State.Challenge.RequestUri, "");
            }

            // Authorized form, with the digest computed for "TEARDOWN" from the current challenge.
            _TearDownCommand = string.Format
                (
                "TEARDOWN {0} RTSP/1.0" + "\r\n" +
                "CSeq: {1}" + "\r\n" +
                "User-Agent: {2}" + "\r\n" +
                "Authorization: {3}" + "\r\n" +
                "Session: {4}" + "\r\n" + "\r\n",

                this.State.ContentBase,
                this.State.CSeq++, ClientInfo.UserAgent, _Authentication, this.State.SessionId
                );
        }

        // Returned Base64-encoded, like every other RTSP request sent through the tunnel.
        return Base64Encoder.Encode(_TearDownCommand);
    }

    /// <summary>
    /// Проверка ответа на TEARDOWN.
    /// </summary>
    /// <param name="response">Ответ от камеры на запрос TEARDOWN.</param>
    /// <returns>True - проверка прошла успешно.
    /// <para>False - проверка провалена.</para></returns>
    protected override bool ParseTeardownResponse(string response)
    {
        // Teardown counts as confirmed only on 200; an empty code returns false, and a non-numeric
        // code throws from Convert.ToInt32.
        string _sCode = StringHelper.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (_sCode == string.Empty || Convert.ToInt32(_sCode) != 200)
        {
            return false;
        }

        return true;
    }

    #endregion
}
