/*
 * Runs an RTSP client session over one TCP connection: it opens the socket, writes request text to
 * its stream and reads replies back as strings, and builds and checks OPTIONS, DESCRIBE, two
 * SETUP, PLAY and TEARDOWN messages. Every builder takes the current SessionState.CSeq and then
 * increments it. Every check parses the status code that follows "RTSP/1.0".
 * ValidateDescribeResponse is the only place here that changes Authentication. Once it selects
 * Digest without qop, it stores the challenge in SessionState.Digest, and every later builder in
 * that mode reads it. Connect must succeed before SendCommand or ReadResponse can do anything
 * except return false or null.
 */
using System;
using System.IO;
using System.Net.Sockets;

using MideDor.DevCon.Huviron.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract class RtspTcpSession : RtspClientBase5
{
    /// <summary>
    /// Null when there is no connection; Connect replaces it and CloseConnection clears it, and the
    /// send and read methods check it before using the stream.
    /// </summary>
    protected TcpClient TcpConnection;

    public RtspTcpSession(string url, string ipAddress, RtspStreamType streamType, string trackID, int port, string userSpecToken,
        bool bUseExternBasicAuth, bool bUseExternDigestAuth)
        : base(url, ipAddress, streamType, trackID, port, userSpecToken, bUseExternBasicAuth, bUseExternDigestAuth)
    {
    }

    /// <summary>
    /// 소켓통신각체제거 
    /// </summary>
    public override bool CloseConnection()
    {
        // The base class is closed first. If closing the socket then throws, the method returns
        // false even when the base close succeeded.
        bool res = base.CloseConnection();

        try
        {
            if (TcpConnection != null)
            {
                TcpConnection.SendTimeout = 1;
                TcpConnection.ReceiveTimeout = 1;
                TcpConnection.Close();
                TcpConnection = null;
            }

        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "");
            return false;
        }
        return res;
    }


    /// <summary>
    /// RTSP 프로토콜을 위해서 필요한 소켓을 획득한 후 초기화 진행
    /// </summary>
    protected override bool Connect()
    {
        try
        {
            // Closes any earlier socket first, so calling Connect again does not leave the old
            // connection open.
            if (TcpConnection != null)
            {
                TcpConnection.Close();
                TcpConnection = null;
            }

            TcpConnection = SocketFactory.CreateClient(UseTcpTransport, EnableKeepAlive);
            TcpConnection.Connect(Host, Port);

            return true;
        }
        catch (Exception ex)
        {
            // After a failed attempt the field is cleared, so SendCommand returns false and
            // ReadResponse returns null instead of using a half-opened client.
            if (TcpConnection != null)
            {
                TcpConnection.Close();
                TcpConnection = null;
            }

            Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            return false;
        }
    }

    protected override bool SendCommand(string strCommand, RtspCommandType commandType)
    {
        try
        {
            // GetStream throws when the client is not connected; that exception is caught below
            // and turned into false.
            if (TcpConnection != null && TcpConnection.GetStream() != null)
                return SendCommand(TcpConnection.GetStream(), strCommand, commandType);
            else
                return false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReadResponse(int bufSize, RtspCommandType commandType)
    {
        try
        {
            // HeaderTerminator is handed to RecvResponse to mark the end of the reply headers; any
            // failure comes back as null rather than an exception.
            if (TcpConnection != null && TcpConnection.GetStream() != null)
                return RecvResponse(TcpConnection.GetStream(), HeaderTerminator, bufSize, commandType);
            else
                return null;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override string BuildOptionsRequest()
    {
        string strAuthLine = "";
        // Basic credentials here are built by Base64-encoding "user:password" directly, while the
        // other builders call BasicAuthEncoder.EncodeBasic.
        if (Authentication == AuthenticationType.Basic)
        {
            strAuthLine = "Authorization: Basic " + Base64.encode(string.Format("{0}:{1}", UserName, Password)) + "\r\n";
        }
        else if (Authentication == AuthenticationType.DigestWithoutQop && SessionState.Digest != null)
        {
            strAuthLine = "Authorization: Digest " + BasicAuthEncoder.EncodeDigest(
                UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "OPTIONS", SessionState.Digest.RequestUri, "") + "\r\n";
        }

        // The header block always ends with the blank line that closes the request. When
        // strAuthLine is set, it supplies its own line ending before that blank line. The Session
        // header is sent even before a session exists. CSeq++ is a post-increment, so a state of 1
        // puts "CSeq: 1" in the request and leaves 2 for the next one.
        string strCommand = string.Format("OPTIONS * RTSP/1.0\r\n" +
                                          "CSeq: {0}\r\n" +
                                          "User-Agent: {1}\r\n" +
                                          "Session: {2}\r\n" +
                                          "{3}\r\n",
            SessionState.CSeq++, ClientInfo.UserAgent,
                                          SessionState.SessionName,
            strAuthLine);

        return strCommand;
    }

    protected override bool ValidateOptionsResponse(string response)
    {
        // If the field is empty, the check fails before Convert.ToInt32 runs. A null value
        // converts to 0, which also fails. Text that is not numeric makes Convert.ToInt32 throw
        // out of this method.
        string strCode = RtspResponseParser.GetFieldValue(response, "RTSP/1.0", new char[]{' '}, new char[] { ' ' });
        if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            return false;
        else
            return true;
    }

    protected override string BuildDescribeRequest()
    {
        string strCommand = "";
        // With no authentication the request carries no Authorization header. This is the form
        // that provokes the 401 challenge read by ValidateDescribeResponse.
        if (Authentication == AuthenticationType.None)
        {
            strCommand = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                "CSeq: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Accept: application/sdp\r\n\r\n",
                Host, Path, SessionState.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string strAuth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                // Unlike OPTIONS, this path does not check SessionState.Digest for null, so Digest
                // mode must already hold a stored challenge.
                strAuth = "Digest " + BasicAuthEncoder.EncodeDigest(
                    UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "DESCRIBE", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                // In this mode the header is still written, but its value is empty.
                strAuth = "";
            }

            // The chosen credentials are kept in SessionState.Authorization, and the format call
            // below reads them from there.
            SessionState.Authorization = strAuth;
            strCommand = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                "CSeq: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Authorization: {4}\r\n" +
                "Accept: application/sdp\r\n\r\n",
                Host, Path, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.Authorization);
        }

        return strCommand;
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        string strCode = RtspResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 reply changes the authentication mode for the following requests but still returns
        // false, so the caller sees DESCRIBE as failed and must send it again.
        if (strCode != "" && Convert.ToInt32(strCode) == 401)
        {
            // Branch order decides mixed challenges. If the reply mentions Digest and Basic but
            // not qop, Digest wins. If it mentions Digest with qop and also Basic, Basic is chosen
            // before the qop branch is reached.
            if (response.Contains("Digest") && !response.Contains("qop"))
            {   // Digest without qop
                Authentication = AuthenticationType.DigestWithoutQop;
                SessionState.Digest = new DigestChallenge5(response, "rtsp://" + Host + Path);
            }
            else if (response.Contains("Basic"))
            {   // Basic 형식이면
                Authentication = AuthenticationType.Basic;
            }
            else if (response.Contains("Digest") && response.Contains("qop"))
            {   // Digest with qop
                Authentication = AuthenticationType.DigestWithQop;
                // The mode is recorded and then the exception leaves this method uncaught, so the
                // caller's handling decides what happens next.
                throw new Exception("На камере используется Digest-аутентификация с полем qop.");
            }

            return false;
        }
        else if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
        {   // 딴 이유인 경우 false
            // This also covers a null field: "!= \"\"" lets it through above, it converts to 0,
            // and 0 is neither 401 nor 200.
            return false;
        }
        else
            return true;
    }


    /// <summary>
    /// Sets up the first track on interleaved channels 0 and 1 and sends no Session header.
    /// SessionState.BaseURI must not be empty, because Substring(Length - 1) throws on an empty
    /// string.
    /// </summary>
    protected override string BuildSetupRequest()
    {
        string strCommand = "";
        if (Authentication == AuthenticationType.None)
        {
            strCommand = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                "CSeq: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                SessionState.BaseURI, SessionState.BaseURI.Substring(SessionState.BaseURI.Length - 1) == "/" ? SessionState.TrackID : "/" + SessionState.TrackID,
                SessionState.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string strAuth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                // The Digest response is computed with method "SETUP" but with
                // SessionState.Digest.RequestUri, not with the track URL that appears on the
                // request line.
                strAuth = "Digest " + BasicAuthEncoder.EncodeDigest(
                    UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "SETUP", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuth = "";
            }

            SessionState.Authorization = strAuth;
            strCommand = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                "CSeq: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Authorization: {4}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
                SessionState.BaseURI, SessionState.BaseURI.Substring(SessionState.BaseURI.Length - 1) == "/" ? SessionState.TrackID : "/" + SessionState.TrackID,
                SessionState.CSeq++, ClientInfo.UserAgent, SessionState.Authorization);
        }

        return strCommand;
    }

    protected override bool ValidateSetupResponse(string response)
    {
        string strCode = RtspResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Sets up SecondTrackID on channels 2 and 3 and carries the Session header, so it relies on
    /// SessionState.SessionName being set by the first SETUP.
    /// </summary>
    protected override string BuildSessionSetupRequest()
    {
        string strCommand = "";
        if (Authentication == AuthenticationType.None)
        {
            // Both SETUP forms ask for interleaved TCP transport on channels 2 and 3.
            strCommand = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                "CSeq: {2}\r\n" +
                "Session: {3}\r\n" +
                "User-Agent: {4}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                SessionState.BaseURI, SessionState.BaseURI.Substring(SessionState.BaseURI.Length - 1) == "/" ? SessionState.SecondTrackID : "/" + SessionState.SecondTrackID,
                SessionState.CSeq++, SessionState.SessionName,
                ClientInfo.UserAgent);
        }
        else
        {
            string strAuth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                strAuth = "Digest " + BasicAuthEncoder.EncodeDigest(
                    UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "SETUP", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuth = "";
            }

            SessionState.Authorization = strAuth;
            strCommand = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                "CSeq: {2}\r\n" +
                "Session: {3}\r\n" +
                "User-Agent: {4}\r\n" +
                "Authorization: {5}\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n",
                SessionState.BaseURI, SessionState.BaseURI.Substring(SessionState.BaseURI.Length - 1) == "/" ? SessionState.SecondTrackID : "/" + SessionState.SecondTrackID,
                SessionState.CSeq++, SessionState.SessionName,
                ClientInfo.UserAgent, SessionState.Authorization);
        }

        return strCommand;
    }

    /// <summary>
    /// Shares the rule of the other checks: only a status of exactly 200 passes.
    /// </summary>
    protected override bool ValidateSessionSetupResponse(string response)
    {
        string strCode = RtspResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            return false;
        else
            return true;
    }

    /// <summary>
    /// PLAY targets the base URI as a whole rather than a single track.
    /// </summary>
    protected override string BuildPlayRequest()
    {
        string strCommand = "";
        if (Authentication == AuthenticationType.None)
        {
            // Only the unauthenticated form asks for "Range: npt=0.000-", which starts at zero
            // with no end; the authenticated form sends no Range header.
            strCommand = string.Format("PLAY {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "User-Agent: {2}\r\n" +
                "Session: {3}\r\n" +
                "Range: npt=0.000-\r\n\r\n",
                SessionState.BaseURI, SessionState.CSeq++,
                ClientInfo.UserAgent,
                SessionState.SessionName);
        }
        else
        {
            string strAuth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                // The Digest value is recomputed with method "PLAY", using the stored realm and
                // nonce.
                strAuth = "Digest " + BasicAuthEncoder.EncodeDigest(
                    UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "PLAY", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuth = "";
            }

            SessionState.Authorization = strAuth;
            strCommand = string.Format("PLAY {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "User-Agent: {2}\r\n" +
                "Authorization: {3}\r\n" +
                "Session: {4}\r\n\r\n",
                SessionState.BaseURI, SessionState.CSeq++,
                ClientInfo.UserAgent, SessionState.Authorization,
                SessionState.SessionName);
        }

        return strCommand;
    }

    protected override bool ValidatePlayResponse(string response)
    {
        string strCode = RtspResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Has the same shape as PLAY without a Range header. It uses the same SessionName, and CSeq is
    /// still incremented.
    /// </summary>
    protected override string BuildTeardownRequest()
    {
        string strCommand = "";
        if (Authentication == AuthenticationType.None)
        {
            strCommand = string.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "User-Agent: {2}\r\n" +
                "Session: {3}\r\n\r\n",
                SessionState.BaseURI, SessionState.CSeq++,
                ClientInfo.UserAgent,
                SessionState.SessionName);
        }
        else
        {
            string strAuth = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuth = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                strAuth = "Digest " + BasicAuthEncoder.EncodeDigest(
                    UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce, "TEARDOWN", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuth = "";
            }

            SessionState.Authorization = strAuth;
            strCommand = string.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                "CSeq: {1}\r\n" +
                "User-Agent: {2}\r\n" +
                "Authorization: {3}\r\n" +
                "Session: {4}\r\n\r\n",
                SessionState.BaseURI, SessionState.CSeq++,
                ClientInfo.UserAgent, SessionState.Authorization,
                SessionState.SessionName);
        }

        return strCommand;
    }

    /// <summary>
    /// A non-200 reply to TEARDOWN is reported as false; this class does not close the socket here.
    /// </summary>
    protected override bool ValidateTeardownResponse(string response)
    {
        string strCode = RtspResponseParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            return false;
        else
            return true;
    }
}
