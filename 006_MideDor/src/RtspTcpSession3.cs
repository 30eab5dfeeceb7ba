/// <summary>
/// Drives an RTSP camera session over a single TCP connection. It opens the socket, writes each
/// text request and reads each reply through the base class's stream helpers, and closes the socket
/// on disconnect. For each handshake step (OPTIONS, DESCRIBE, video SETUP, audio SETUP, PLAY,
/// TEARDOWN) it builds the request text and checks the reply, which passes only with status 200.
/// All builders share the Session object: each uses up one CSeq number and reads the content base,
/// track ids and session id stored there, and the authenticated ones record their credential in
/// SpareNote. A 401 reply to DESCRIBE switches AuthenticationMode, so requests built after that
/// carry Basic or Digest credentials.
/// </summary>
public abstract class RtspTcpSession3 : RtspClientBase4
{
    /// <summary>
    /// The open TCP link to the camera, whose stream carries every command and response. It is null
    /// before OpenConnection succeeds, after Disconnect and after a failed open.
    /// </summary>
    protected System.Net.Sockets.TcpClient Connection;
    /// <summary>
    ///Конструктор класса RTP
    ///</summary>
    public RtspTcpSession3(string host, string requestPath, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType streamType, string userName, int port, string password, bool useTcp)
        : base(host, requestPath, streamType, userName, port, password, useTcp)
    {
    }

    #region Функции
    /// <summary>
    ///Закрытие соединения объекта класса RTP
    ///</summary>
    public override bool Disconnect()
    {
        // The base class disconnects first, and its result is what this method returns. If closing
        // the socket below throws, the error is logged and false is returned instead.
        bool result = base.Disconnect();
        try
        {
            if (Connection != null)
            {
                // Both timeouts drop to 1 ms just before Close. The field is then cleared so that
                // SendCommand and ReceiveResponse find null and return false or null rather than
                // touching a closed client.
                Connection.SendTimeout = 1;
                Connection.ReceiveTimeout = 1;
                Connection.Close();
                Connection = null;
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
        return result;
    }
    protected override bool OpenConnection()
    {
        try
        {
            // Any earlier client is closed first, so calling OpenConnection again replaces the
            // connection rather than leaving the old socket open.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            // The factory receives both transport flags from the base class. Connect then blocks
            // until the camera at Host and Port accepts the connection or an exception is raised.
            Connection = SocketFactory.CreateClient(IsTcpTransport, IsInterleavedTransport);
            Connection.Connect(Host, Port);
            return true;
        }
        catch (System.Exception ex)
        {
            // On failure a partly created client is closed and the field is reset to null, so a
            // failed open leaves no client behind. The error text is logged and false is returned.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
            Logger.Log(System.String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }
    protected override bool SendCommand(string command, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType)
    {
        try
        {
            // TcpClient.GetStream throws InvalidOperationException when the client is not
            // connected. That lands in the catch below, so every failure path gives false rather
            // than an exception.
            if (Connection != null && Connection.GetStream() != null)
            {
                return RtspClientBase4.WriteCommand(Connection.GetStream(), command, commandType);
            }
            return false;
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }
    protected override System.String ReceiveResponse(int timeout, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType commandType)
    {
        try
        {
            if (Connection != null && Connection.GetStream() != null)
            {
                // Reading is delegated to the base helper with HeaderTerminator and the caller's
                // timeout. A null result covers both a missing connection and a logged exception.
                return RtspClientBase4.ReadResponse(Connection.GetStream(), HeaderTerminator, timeout, commandType);
            }
            return null;
        }
        catch (System.Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    #region DESCRIBE
    protected override string BuildOptionsRequest()
    {
        // OPTIONS builds its own Authorization line, including its CRLF. When AuthenticationMode
        // is Without or DigestWithQop the line is left out entirely rather than sent empty.
        string AUTHORIZATION = "";
        if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Basic)
        {
            // Basic credentials here are the Base64 form of "user:password", produced by
            // BitConverterHelper rather than the BasicAuthEncoder used by the other builders.
            AUTHORIZATION = "Authorization: Basic " + BitConverterHelper.ToBase64Ascii((UserName + ":" + Password)) + "\r\n";
        }
        else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithoutQop)
        {
            AUTHORIZATION = "Authorization: Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "OPTIONS", Session.Challenge.Uri, "") + "\r\n";
        }
        // CSeq++ puts the current value into this request and then advances it, so CSeq 2 goes out
        // here and 3 is left for the next request. The last placeholder holds the Authorization
        // line or nothing, followed by the blank line that ends the header block.
        string OPTIONS_COMMAND = System.String.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n",
        Session.CSeq++,
        Session.SessionId3,
        ClientInfo.UserAgent,
        AUTHORIZATION);

        return OPTIONS_COMMAND;
    }
    protected override bool ValidateOptionsResponse(string response)
    {
        // GetFieldValue takes the space-bounded text after "RTSP/1.0", which is treated as the
        // status code: "RTSP/1.0 200 OK" gives "200". An empty value means no status was found. A
        // non-numeric value makes Convert.ToInt32 throw FormatException out of this method.
        string answerStatus = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (answerStatus == System.String.Empty || System.Convert.ToInt32(answerStatus) != 200)
        {
            return false;
        }
        return true;
    }
    protected override string BuildDescribeRequest()
    {
        System.String DESCRIBE_COMMAND = "";
        // With no authentication, no Authorization header is sent. Every other mode sends the
        // header, even when its value ends up empty.
        if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Without)
        {
            DESCRIBE_COMMAND = System.String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
                                                    Host,
                                                    RequestPath,
                                                    Session.CSeq++,
                                                    ClientInfo.UserAgent);
        }
        else
        {
            string AUTHORIZATION = "";
            if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Basic)
            {
                AUTHORIZATION = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithoutQop)
            {
                // Digest answers depend on the request method, so each builder passes its own verb
                // (here DESCRIBE). The realm, nonce and uri come from the stored challenge, and
                // the last argument is empty.
                AUTHORIZATION = "Digest " + BasicAuthEncoder.EncodeDigest(UserName,
                                                                           Password,
                                                                           Session.Challenge.Realm,
                                                                           Session.Challenge.Nonce,
                                                                           "DESCRIBE",
                                                                           Session.Challenge.Uri,
                                                                           "");
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithQop)
            {
                // DigestWithQop gets an empty credential, so the header goes out with nothing
                // after "Authorization: ".
                AUTHORIZATION = "";
            }
            // SpareNote is overwritten by every authenticated DESCRIBE, SETUP, PLAY and TEARDOWN
            // builder. It therefore holds the credential of the most recently built one of those
            // requests.
            Session.SpareNote = AUTHORIZATION;

            DESCRIBE_COMMAND = System.String.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
                                                        Host,
                                                        RequestPath,
                                                        Session.CSeq++,
                                                        ClientInfo.UserAgent,
                                                        Session.SpareNote);
        }
        return DESCRIBE_COMMAND;
    }
    protected override bool ValidateDescribeResponse(string response)
    {
        string answerStatus = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 is handled before the 200 check. The challenge text selects a new
        // AuthenticationMode and false is returned, so the new credentials take effect only when
        // the next request is built.
        if (answerStatus != "" && System.Convert.ToInt32(answerStatus) == 401)
        {
            // The checks run in order: Digest without "qop" first, then Basic, then Digest with
            // qop. A reply that mentions Digest, qop and Basic is therefore taken as Basic.
            if (response.Contains("Digest") && !response.Contains("qop"))
            {
                AuthenticationMode = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithoutQop;
                // The challenge is parsed from the whole 401 text and tied to the DESCRIBE URL.
                // Every later Digest header, for any method, reads its realm, nonce and uri from
                // this challenge.
                Session.Challenge = new DigestChallenge10(response, "rtsp://" + Host + RequestPath);
            }
            else if (response.Contains("Basic"))
            {
                AuthenticationMode = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Basic;
            }
            else if (response.Contains("Digest") && response.Contains("qop"))
            {
                AuthenticationMode = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithQop;
                // The mode is recorded before the exception is raised, so it stays set after the
                // throw. The builders produce an empty credential for this mode.
                throw new System.Exception("На камере используется Digest-аутентификация с полем qop.");
            }
            // Any 401 returns false. A 401 that names none of the schemes leaves the mode and the
            // challenge unchanged.
            return false;
        }
        if (answerStatus == System.String.Empty || System.Convert.ToInt32(answerStatus) != 200)
        {
            return false;
        }
        return true;
    }
    #endregion
    #region SETUP
    protected override string BuildSetupVideoRequest()
    {
        System.String SETUP_COMMAND = "";
        if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Without)
        {
            SETUP_COMMAND = System.String.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                                                    Session.ContentBase2,
                                                    Session.ContentBase2.Substring(Session.ContentBase2.Length - 1) == "/" ? Session.VideoTrackId : "/" + Session.VideoTrackId,
                                                    Session.CSeq++,
                                                    ClientInfo.UserAgent);
        }
        else
        {
            // Credentials are chosen as in DESCRIBE, with SETUP passed as the Digest method.
            string AUTHORIZATION = "";
            if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Basic)
            {
                AUTHORIZATION = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithoutQop)
            {
                AUTHORIZATION = "Digest " + BasicAuthEncoder.EncodeDigest(UserName,
                                                                           Password,
                                                                           Session.Challenge.Realm,
                                                                           Session.Challenge.Nonce,
                                                                           "SETUP",
                                                                           Session.Challenge.Uri,
                                                                           "");
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithQop)
            {
                AUTHORIZATION = "";
            }
            Session.SpareNote = AUTHORIZATION;

            SETUP_COMMAND = System.String.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                                                    Session.ContentBase2,
                                                    Session.ContentBase2.Substring(Session.ContentBase2.Length - 1) == "/" ? Session.VideoTrackId : "/" + Session.VideoTrackId,
                                                    Session.CSeq++,
                                                    ClientInfo.UserAgent,
                                                    Session.SpareNote);
        }
        return SETUP_COMMAND;
    }
    protected override bool ValidateSetupResponse(string response)
    {
        // The video SETUP reply passes only with status 200. The session id and other reply fields
        // are not read here.
        string answerStatus = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (answerStatus == System.String.Empty || System.Convert.ToInt32(answerStatus) != 200)
        {
            return false;
        }
        return true;
    }
    protected override string BuildSetupAudioRequest()
    {
        int posOfSymb = RequestPath.IndexOf("?");
        string stream = string.Empty;
        if (posOfSymb == -1)
        {
            stream = RequestPath;
        }
        else
        {
            stream = RequestPath.Substring(0, posOfSymb);
        }
        System.String SETUP_COMMAND = "";
        if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Without)
        {

            // Audio uses AudioTrackId2 with the same slash joining. It requests interleaved
            // channels 2-3, apart from the video's 0-1, and sends the stored SessionId3 in a
            // Session header.
            SETUP_COMMAND = System.String.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                                                    Session.ContentBase2,
                                                    Session.ContentBase2.Substring(Session.ContentBase2.Length - 1) == "/" ? Session.AudioTrackId2 : "/" + Session.AudioTrackId2,
                                                    Session.CSeq++,
                                                    Session.SessionId3,
                                                    ClientInfo.UserAgent);
        }
        else
        {
            string AUTHORIZATION = "";
            if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Basic)
            {
                AUTHORIZATION = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithoutQop)
            {
                AUTHORIZATION = "Digest " + BasicAuthEncoder.EncodeDigest(UserName,
                                                                           Password,
                                                                           Session.Challenge.Realm,
                                                                           Session.Challenge.Nonce,
                                                                           "SETUP",
                                                                           Session.Challenge.Uri,
                                                                           "");
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithQop)
            {
                AUTHORIZATION = "";
            }
            // SpareNote now holds the audio SETUP credential, replacing the one stored by the
            // video SETUP.
            Session.SpareNote = AUTHORIZATION;
            SETUP_COMMAND = System.String.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                                                    Session.ContentBase2,
                                                    Session.ContentBase2.Substring(Session.ContentBase2.Length - 1) == "/" ? Session.AudioTrackId2 : "/" + Session.AudioTrackId2,
                                                    Session.CSeq++,
                                                    Session.SessionId3,
                                                    ClientInfo.UserAgent,
                                                    Session.SpareNote);
        }
        return SETUP_COMMAND;
    }
    protected override bool ValidateInterleavedResponse(string response)
    {
        // The same 200-only rule as the other validators applies here. Any other code, or an empty
        // status, gives false.
        string answerStatus = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (answerStatus == System.String.Empty || System.Convert.ToInt32(answerStatus) != 200)
        {
            return false;
        }
        return true;
    }
    #endregion
    #region PLAY
    protected override string BuildPlayRequest()
    {
        System.String PLAY_COMMAND = "";
        if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Without)
        {

            // PLAY targets the whole presentation at ContentBase2 rather than a single track. Only
            // this unauthenticated form adds "Range: npt=0.000-", which asks for playback from
            // time zero onward.
            PLAY_COMMAND = System.String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n",
                                            Session.ContentBase2,
                                            Session.CSeq++,
                                            ClientInfo.UserAgent, Session.SessionId3);
        }
        else
        {
            string AUTHORIZATION = "";
            if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Basic)
            {
                AUTHORIZATION = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithoutQop)
            {
                AUTHORIZATION = "Digest " + BasicAuthEncoder.EncodeDigest(UserName,
                                                                           Password,
                                                                           Session.Challenge.Realm,
                                                                           Session.Challenge.Nonce,
                                                                           "PLAY",
                                                                           Session.Challenge.Uri,
                                                                           "");
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithQop)
            {
                AUTHORIZATION = "";
            }
            Session.SpareNote = AUTHORIZATION;

            // The authenticated PLAY sends Authorization and Session headers but no Range header.
            PLAY_COMMAND = System.String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                                    Session.ContentBase2,
                                                    Session.CSeq++,
                                                    ClientInfo.UserAgent,
                                                    Session.SpareNote, Session.SessionId3);
        }
        return PLAY_COMMAND;
    }
    protected override bool ValidatePlayResponse(string response)
    {
        string answerStatus = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // PLAY passes only on status 200. Any other code, including 401, gives false here, because
        // only the DESCRIBE validator changes the authentication mode.
        if (answerStatus == System.String.Empty || System.Convert.ToInt32(answerStatus) != 200)
        {
            return false;
        }
        return true;
    }
    #endregion
    #region TEARDOWN
    protected override string BuildTeardownRequest()
    {
        System.String TEARDOWN_COMMAND = "";
        if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Without)
        {
            // TEARDOWN names ContentBase2 and SessionId3, and like every builder it uses up one
            // CSeq number.
            TEARDOWN_COMMAND = System.String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                                                    Session.ContentBase2,
                                                    Session.CSeq++,
                                                    ClientInfo.UserAgent,
                                                    Session.SessionId3);
        }
        else
        {
            string AUTHORIZATION = "";
            if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.Basic)
            {
                AUTHORIZATION = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithoutQop)
            {
                // Digest credentials are computed as in the other builders, with TEARDOWN passed
                // as the method.
                AUTHORIZATION = "Digest " + BasicAuthEncoder.EncodeDigest(UserName,
                                                                           Password,
                                                                           Session.Challenge.Realm,
                                                                           Session.Challenge.Nonce,
                                                                           "TEARDOWN",
                                                                           Session.Challenge.Uri,
                                                                           "");
            }
            else if (AuthenticationMode == MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType.DigestWithQop)
            {
                AUTHORIZATION = "";
            }
            Session.SpareNote = AUTHORIZATION;

            TEARDOWN_COMMAND = System.String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                                                    Session.ContentBase2,
                                                    Session.CSeq++,
                                                    ClientInfo.UserAgent,
                                                    Session.SpareNote,
                                                    Session.SessionId3);
        }
        return TEARDOWN_COMMAND;
    }
    protected override bool ValidateTeardownResponse(string response)
    {
        // A failed TEARDOWN check only returns false. The socket is closed separately by
        // Disconnect.
        string answerStatus = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (answerStatus == System.String.Empty || System.Convert.ToInt32(answerStatus) != 200)
        {
            return false;
        }
        return true;
    }
    #endregion
    #endregion
}
