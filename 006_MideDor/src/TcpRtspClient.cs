/*
 * Drives an RTSP session with a camera over one TcpClient. Connect opens the socket, SendCommand
 * and ReceiveResponse pass each request and reply through its network stream to the overloads that
 * take a stream, and Disconnect closes it. The Build...Request methods compose the OPTIONS,
 * DESCRIBE, SETUP, session SETUP, PLAY and TEARDOWN texts from SessionInfo, ClientInfo and the
 * sign-in fields, and each one takes the next CSeq value. The matching checks accept only status
 * 200, except that a 401 to DESCRIBE switches AuthType so that later requests carry an
 * Authorization header. None of these methods calls another here, so the order of steps rests with
 * the caller, and the builders read SessionId, SetupPath and digest data that earlier replies must
 * already have filled in.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using MideDor.DevCon.CNB.Basic.RTP.Core;

/// <summary>
/// Class, that implement RTSP-client functionality (ework through TCP socket).
/// </summary>
public abstract class TcpRtspClient : RtspClient
{
    /// Fields ...................................
    protected System.Net.Sockets.TcpClient tcpClient;

    /// Construct/Destroy methods ...................................

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="serverHost">Имя (адрес) хоста, к которому подключаемся.</param>
    /// <param name="login">Учетная запись для авторизации</param>
    /// <param name="password">Пароль для авторизации.</param>
    /// <param name="streamType">Тип видеопотока.</param>
    /// <param name="path">Имя RTSP-потока.</param>
    /// <param name="port">Порт для подключения (по умолчанию 554).</param>
    /// <param name="bReceiveAudio">Надо ли принимать аудио поток?</param>
    public TcpRtspClient(string serverHost, string path, RtspStreamType streamType, string login, int port, string password, bool bReceiveAudio, bool bSimpleSPSPPS)
        : base(serverHost, path, streamType, login, port, password, bReceiveAudio, bSimpleSPSPPS)
    {}

    /// Methods RTSP .............................

    public override bool Disconnect()
    {
        // The base teardown runs first, while the socket is still open, and its result is what
        // this method returns when the socket closes without error.
        bool bRes = base.Disconnect();

        try
        {
            // Release connection.
            if (tcpClient != null)
            {
                // With both timeouts cut to 1 ms, any blocking send or receive still made on this
                // socket times out almost at once.
                tcpClient.SendTimeout = 1;
                tcpClient.ReceiveTimeout = 1;
                tcpClient.Close();
                // Clearing the field makes SendCommand return false and ReceiveResponse return
                // null until Connect runs again.
                tcpClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");

            // A failure while closing yields false even when the base disconnect succeeded.
            return false;
        }

        return bRes;
    }

    /// <summary>
    /// Each call starts from a fresh socket: any earlier client is closed first, so Connect can be
    /// called again after a failed attempt. Returns true only when the TCP connection to CameraHost
    /// on Port is made, and a failed attempt leaves tcpClient null.
    /// </summary>
    protected override bool Connect()
    {
        try
        {
            // Release previous unsuccessfull connection.
            if (tcpClient != null)
            {
                // A client left over from an earlier attempt is closed before it is replaced, so
                // its socket is not left open.
                tcpClient.Close();
                tcpClient = null;
            }

            // Make new connection.
            tcpClient = SocketFactory.CreateClient(UseTcpTransport, UseUdpFallback);
            // TcpClient.Connect blocks until the camera accepts or the attempt fails with an
            // exception, which is handled by the catch below.
            tcpClient.Connect(CameraHost, Port);

            return true;
        }
        catch (Exception ex)
        {
            // Release previous unsuccessfull connection.
            if (tcpClient != null)
            {
                // Closing here keeps a half-made client out of the field, so the next Connect and
                // the send and receive guards both see null.
                tcpClient.Close();
                tcpClient = null;
            }

            Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));

            return false;
        }
    }

    /// <summary>
    /// Returns false without sending when there is no client. Any exception from the stream,
    /// including GetStream on a socket that is not connected, is logged and also becomes false, so
    /// callers only ever see true or false.
    /// </summary>
    protected override bool SendCommand(string rtspCommand, RtspCommandType commandType)
    {
        try
        {
            if ((tcpClient != null) && (tcpClient.GetStream() != null))
            {
                // The write itself is done by the overload that takes a stream; this override only
                // supplies the socket's stream.
                return SendCommand(tcpClient.GetStream(), rtspCommand, commandType);
            }
            else
                return false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");

            return false;
        }
    }

    /// <summary>
    /// Mirrors SendCommand: null means either no client or a read failure. Reading goes through the
    /// stream overload, with HeaderTerminator marking the end of the reply header and tryCount
    /// passed on unchanged.
    /// </summary>
    protected override string ReceiveResponse(int tryCount, RtspCommandType commandType)
    {
        try
        {
            if ((tcpClient != null) && (tcpClient.GetStream() != null))
            {
                return ReceiveResponse(tcpClient.GetStream(), HeaderTerminator, tryCount, commandType);
            }
            else
                return null;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");

            return null;
        }
    }

    /// METHODS OPTIONS ................................................................

    protected override string BuildOptionsRequest()
    {
        // Generate command text.
        string rtspCommand = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n",
                SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId,
                (AuthType == AuthenticationType.Basic) ? ("Authorization: Basic " + Base64Helper.Encode(string.Format("{0}:{1}", RawUrl, AlternateUrl)) + "\r\n") : string.Empty);

        // CSeq++ sends the current number and then advances it, so building a request uses up a
        // sequence number even if it is never sent. With Basic, the Authorization line carries its
        // own CRLF and the trailing CRLF ends the header. Otherwise {3} is empty and that CRLF
        // alone ends it. Digest schemes get no Authorization line in OPTIONS.
        return rtspCommand;
    }

    /// <summary>
    /// Accepts only status 200. The status token is read after the RTSP/1.0 marker. An empty token
    /// fails the check, while a token that is not a number makes Convert.ToInt32 throw out of this
    /// method.
    /// </summary>
    protected override bool IsOptionsResponseOk(string rtspAnswer)
    {
        // Get status code.
        string statusCode = Parser.GetFieldValue(rtspAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if ((statusCode == string.Empty) || (Convert.ToInt32(statusCode) != 200))
            return false;

        return true;
    }

    /// METHODS DESCRIBE ...............................................................

    protected override string BuildDescribeRequest()
    {
        string rtspCommand = string.Empty;

        // Without sign-in the request has no Authorization line at all. Every other AuthType,
        // DigestWithQop included, gets one.
        if (AuthType == AuthenticationType.None)
            // Generate command text.
            rtspCommand = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
                CameraHost, RequestPath, SessionInfo.CSeq++, ClientInfo.UserAgent);
        else
        {
            string autorizationString = string.Empty;

            // Generate autorization string.
            if (AuthType == AuthenticationType.Basic)
            {
                // Basic here goes through BasicAuthEncoder.EncodeBasic with RawUrl and
                // AlternateUrl, whereas OPTIONS Base64-encodes the same pair itself through
                // Base64Helper.
                autorizationString = "Basic " + BasicAuthEncoder.EncodeBasic(RawUrl, AlternateUrl);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed for the literal method name DESCRIBE, using the realm and
                // nonce from the 401 challenge. DigestParameters must therefore already hold a
                // challenge, which ParseDescribeResponse sets.
                autorizationString = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.DigestParameters.Realm,
                        SessionInfo.DigestParameters.Nonce, "DESCRIBE", SessionInfo.DigestParameters.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                // For DigestWithQop the value stays empty, so the request carries an Authorization
                // line with nothing after the colon.
                autorizationString = "";
            }

            // Only DESCRIBE stores its value in SessionInfo.AuthorizationString. The SETUP,
            // session SETUP, PLAY and TEARDOWN builders format the autorizationString they
            // compute themselves.
            SessionInfo.AuthorizationString = autorizationString;

            // Generate command text.
            rtspCommand = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                    CameraHost, RequestPath, SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.AuthorizationString);
        }

        return rtspCommand;
    }

    /// <summary>
    /// Returns true only for status 200.
    /// </summary>
    protected override bool ParseDescribeResponse(string rtspAnswer)
    {
        // Get status code.
        string statusCode = Parser.GetFieldValue(rtspAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 reply picks the sign-in scheme for the requests that follow, but the method still
        // returns false. The caller must send DESCRIBE again for the chosen scheme to be used. The
        // checks go by substring over the whole reply, and Digest without qop is tested first, so a
        // reply that names both Basic and such Digest selects Digest.
        if ((statusCode != string.Empty) && (Convert.ToInt32(statusCode) == 401))
        {
            if (rtspAnswer.Contains("Digest") && !rtspAnswer.Contains("qop"))
            {
                AuthType = AuthenticationType.DigestWithoutQop;

                // Parser digest parameters (realm, nonce, uri, cnonce, qop, etc.).
                SessionInfo.DigestParameters = new DigestChallenge6(rtspAnswer, "rtsp://" + CameraHost + RequestPath);
            }
            else if (rtspAnswer.Contains("Basic"))
            {
                AuthType = AuthenticationType.Basic;
            }
            else if (rtspAnswer.Contains("Digest") && rtspAnswer.Contains("qop"))
            {
                // AuthType is set before the throw, so it stays DigestWithQop afterwards and the
                // builders then send an empty Authorization value. Example: a reply offering only
                // Digest realm="x", nonce="y", qop="auth" and no Basic skips the first two
                // branches and ends here.
                AuthType = AuthenticationType.DigestWithQop;
                // Don't support.
                throw new Exception("На камере используется Digest-аутентификация с полем qop.");
            }

            // A 401 that names none of these schemes leaves AuthType as it was and still returns
            // false.
            return false;
        }

        // Reached for every status other than 401. A non-numeric token has already thrown in the
        // 401 test above, so only an empty token or another number gets here.
        if ((statusCode == string.Empty) || (Convert.ToInt32(statusCode) != 200))
            return false;

        return true;
    }

    /// METHOD SETUP ...................................................................

    protected override string BuildSetupRequest()
    {
        string rtspCommand = string.Empty;
        // When SetupAsParameter is empty, SetupPath must be non-empty, because the last-character
        // test calls Substring(Length - 1), which throws for an empty string.
        string rtspPath = SessionInfo.SetupPath;

        if (AuthType == AuthenticationType.None)
            // Generate command text.
            rtspCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                        (SessionInfo.SetupAsParameter == string.Empty) ? (rtspPath + ((rtspPath.Substring(rtspPath.Length - 1) == "/") ? SessionInfo.TrackPostfix : ("/" + SessionInfo.TrackPostfix))) : SessionInfo.SetupAsParameter, SessionInfo.CSeq++, ClientInfo.UserAgent);
        else
        {
            string autorizationString = string.Empty;

            // Generate autorization string.
            if (AuthType == AuthenticationType.Basic)
            {
                autorizationString = "Basic " + BasicAuthEncoder.EncodeBasic(RawUrl, AlternateUrl);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // Digest is computed for SETUP with the same stored realm and nonce as DESCRIBE.
                autorizationString = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.DigestParameters.Realm,
                        SessionInfo.DigestParameters.Nonce, "SETUP", SessionInfo.DigestParameters.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                autorizationString = "";
            }

            // Generate command text.
            rtspCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                        (SessionInfo.SetupAsParameter == string.Empty) ? (rtspPath + ((rtspPath.Substring(rtspPath.Length - 1) == "/") ? SessionInfo.TrackPostfix : ("/" + SessionInfo.TrackPostfix))) : SessionInfo.SetupAsParameter, SessionInfo.CSeq++, ClientInfo.UserAgent, autorizationString);
        }

        return rtspCommand;
    }

    /// <summary>
    /// Same 200-only rule as IsOptionsResponseOk, applied to the first SETUP reply.
    /// </summary>
    protected override bool IsSetupResponseOk(string rtspAnswer)
    {
        // Get status code.
        string statusCode = Parser.GetFieldValue(rtspAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if ((statusCode == string.Empty) || (Convert.ToInt32(statusCode) != 200))
            return false;

        return true;
    }

    /// <summary>
    /// Builds the second SETUP. It differs from BuildSetupRequest by sending a Session header with
    /// SessionId, and by taking its target from SessionAsParameter or from SessionTrackPostfix
    /// joined onto SetupPath with the same slash rule.
    /// </summary>
    protected override string BuildSessionSetupRequest()
    {
        int sessionParameterPosition = RequestPath.IndexOf("?");
        string rtspPath = string.Empty;
        if (sessionParameterPosition == -1)
            rtspPath = RequestPath;
        else
            rtspPath = RequestPath.Substring(0, sessionParameterPosition);

        // As in BuildSetupRequest, an empty SetupPath makes the slash test throw when
        // SessionAsParameter is empty.
        string setupTrackPath = SessionInfo.SetupPath;
        string rtspCommand = string.Empty;

        if (AuthType == AuthenticationType.None)
            // Generate command text.
            rtspCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                        (SessionInfo.SessionAsParameter == string.Empty) ? (setupTrackPath + ((setupTrackPath.Substring(setupTrackPath.Length - 1) == "/") ? SessionInfo.SessionTrackPostfix : ("/" + SessionInfo.SessionTrackPostfix))) : SessionInfo.SessionAsParameter, SessionInfo.CSeq++, SessionInfo.SessionId, ClientInfo.UserAgent);
        else
        {
            string autorizationString = string.Empty;

            // Generate autorization string.
            if (AuthType == AuthenticationType.Basic)
            {
                autorizationString = "Basic " + BasicAuthEncoder.EncodeBasic(RawUrl, AlternateUrl);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest method name is still SETUP here, the same as for the first track.
                autorizationString = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.DigestParameters.Realm,
                        SessionInfo.DigestParameters.Nonce, "SETUP", SessionInfo.DigestParameters.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                autorizationString = "";
            }

            // Generate command text.
            rtspCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                        (SessionInfo.SessionAsParameter == string.Empty) ? (setupTrackPath + ((setupTrackPath.Substring(setupTrackPath.Length - 1) == "/") ? SessionInfo.SessionTrackPostfix : ("/" + SessionInfo.SessionTrackPostfix))) : SessionInfo.SessionAsParameter,
                        SessionInfo.CSeq++, SessionInfo.SessionId, ClientInfo.UserAgent, autorizationString);
        }

        return rtspCommand;
    }

    /// <summary>
    /// Same 200-only rule, applied to the second SETUP reply.
    /// </summary>
    protected override bool IsSessionSetupResponseOk(string rtspAnswer)
    {
        // Get status code.
        string statusCode = Parser.GetFieldValue(rtspAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if ((statusCode == string.Empty) || (Convert.ToInt32(statusCode) != 200))
            return false;

        return true;
    }

    /// METHODS PLAY ...................................................................

    protected override string BuildPlayRequest()
    {
        string rtspCommand = string.Empty;

        // PLAY targets SetupPath itself, not a track URI. Only the unauthenticated form adds
        // Range: npt=0.000-, which in RTSP asks for playback from the start with no end point. The
        // authorized form below omits Range and places Session after Authorization.
        if (AuthType == AuthenticationType.None)
            // Generate command text.
            rtspCommand = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n",
                        SessionInfo.SetupPath, SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId);
        else
        {
            string autorizationString = string.Empty;

            // Generate autorization string.
            if (AuthType == AuthenticationType.Basic)
            {
                autorizationString = "Basic " + BasicAuthEncoder.EncodeBasic(RawUrl, AlternateUrl);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // Digest is computed for the method name PLAY, with the stored realm and nonce.
                autorizationString = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.DigestParameters.Realm,
                        SessionInfo.DigestParameters.Nonce, "PLAY", SessionInfo.DigestParameters.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                autorizationString = "";
            }

            // Generate command text.
            rtspCommand = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                         SessionInfo.SetupPath, SessionInfo.CSeq++, ClientInfo.UserAgent, autorizationString, SessionInfo.SessionId);
        }

        return rtspCommand;
    }

    /// <summary>
    /// Same 200-only rule, applied to the PLAY reply. Any other status, 401 included, only yields
    /// false here and leaves AuthType unchanged.
    /// </summary>
    protected override bool IsPlayResponseOk(string rtspAnswer)
    {
        // Get status code.
        string statusCode = Parser.GetFieldValue(rtspAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if ((statusCode == string.Empty) || (Convert.ToInt32(statusCode) != 200))
            return false;

        return true;
    }

    /// METHOD TEARDOWN ................................................................

    protected override string BuildTeardownRequest()
    {
        string rtspCommand = string.Empty;

        // TEARDOWN uses the same SetupPath target and Session header as PLAY, with no Range line
        // in either form.
        if (AuthType == AuthenticationType.None)
            // Generate command text.
            rtspCommand = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                         SessionInfo.SetupPath, SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId);
        else
        {
            string autorizationString = string.Empty;

            // Generate autorization string.
            if (AuthType == AuthenticationType.Basic)
            {
                autorizationString = "Basic " + BasicAuthEncoder.EncodeBasic(RawUrl, AlternateUrl);
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // Digest is computed for the method name TEARDOWN, with the stored realm and
                // nonce.
                autorizationString = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.DigestParameters.Realm,
                        SessionInfo.DigestParameters.Nonce, "TEARDOWN", SessionInfo.DigestParameters.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                autorizationString = "";
            }

            // Generate command text.
            rtspCommand = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                         SessionInfo.SetupPath, SessionInfo.CSeq++, ClientInfo.UserAgent, autorizationString, SessionInfo.SessionId);
        }

        return rtspCommand;
    }

    /// <summary>
    /// Same 200-only rule, applied to the TEARDOWN reply. A non-numeric status token throws here
    /// just as it does in the other checks.
    /// </summary>
    protected override bool IsTeardownResponseOk(string rtspAnswer)
    {
        // Get status code.
        string statusCode = Parser.GetFieldValue(rtspAnswer, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

        if ((statusCode == string.Empty) || (Convert.ToInt32(statusCode) != 200))
            return false;

        return true;
    }
}
