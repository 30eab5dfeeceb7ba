/*
 * Runs an RTSP session tunnelled over HTTP, using two TCP connections that share one session
 * cookie. Connect opens the GET connection first and waits for a 200 reply on it, and only then
 * opens the POST connection and sends the POST header. Every later RTSP request from the Build
 * methods is returned encoded by Base64Helper.strTo64. SendCommand writes the Init1 command on the
 * GET socket and every other command on the POST socket, while ReadResponse always reads replies
 * from the GET socket. The Validate methods accept only a 200 status, and ValidateDescribeResponse
 * also records the authentication scheme that later Build methods use.
 */
#region Using Directives

using System;
using System.Net;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

#endregion

/// <summary>
/// Abstract tunnelled client that fills in the connect, send, read, request-building and
/// response-checking hooks of RtspClientBase5 for RTSP carried inside HTTP.
/// </summary>
public abstract class RtspTunnelClient5 : RtspClientBase5 {

    #region Protected Attributes

    /// <summary>
    /// Connection that carries the HTTP GET. It is the only socket ReadResponse reads from, so all
    /// server replies come back on it.
    /// </summary>
    protected TcpClient tcpGetSocket;
    /// <summary>
    /// Connection that carries the HTTP POST. SendCommand writes every command type other than
    /// Init1 to it.
    /// </summary>
    protected TcpClient PostSocket;
    /// <summary>
    /// Version prefix without its last digit. The request formats append "1", giving "HTTP/1.1",
    /// and Connect also uses this prefix as the key to find the status code in the GET reply.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    #endregion

    #region Protected Methods

    /// <summary>
    /// Forwards every argument unchanged to the base constructor. No socket is created until
    /// Connect runs.
    /// </summary>
    public RtspTunnelClient5(string strServerName, string strStreamName, RtspStreamType eStreamType, string strULogin,
                             int iServerPort, string strUPassword, bool bRecord, bool bRecordOnlyVideo) :
        base(strServerName, strStreamName, eStreamType, strULogin, iServerPort, strUPassword, bRecord,
             bRecordOnlyVideo) {
    }

    /// <summary>
    /// Closes the base connection first, then each tunnel socket inside its own try, so an
    /// exception on the GET socket still lets the POST socket close. The result is false if the
    /// base close failed or either socket close threw, and each field is set to null only after its
    /// Close returns.
    /// </summary>
    public override bool CloseConnection() {
        bool bRes = base.CloseConnection();
        try {
            if (tcpGetSocket != null) {
                // Send and receive timeouts are set to 1 ms just before this socket is closed.
                tcpGetSocket.SendTimeout = 1;
                tcpGetSocket.ReceiveTimeout = 1;
                tcpGetSocket.Close();
                tcpGetSocket = null;
            }
        }
        catch (Exception e) {
            Logger.LogError2(e, "");
            bRes = false;
        }
        try {
            if (PostSocket != null) {
                PostSocket.SendTimeout = 1;
                PostSocket.ReceiveTimeout = 1;
                PostSocket.Close();
                PostSocket = null;
            }
        }
        catch (Exception e) {
            Logger.LogError2(e, "");
            bRes = false;
        }
        return bRes;
    }

    /// <summary>
    /// Builds both HTTP request strings, then connects and handshakes in a fixed order: GET
    /// connect, GET send, GET reply read, status check, POST connect, POST send. The POST socket is
    /// not connected at all when the GET step fails. Any exception, including a non-numeric status
    /// from Convert.ToInt32, is logged and turns into false.
    /// </summary>
    protected override bool Connect() {
        try {
            // The cookie is a new Guid for each tunnel, which both requests must carry unchanged
            // for the server to pair the connections.
            string szCookie = Guid.NewGuid().ToString("N");
            // Both sockets come from SocketFactory with the same transport and keep-alive
            // settings. Each call to Connect replaces any socket left in the fields by an earlier
            // call.
            tcpGetSocket = SocketFactory.CreateClient(UseTcpTransport, EnableKeepAlive);
            // The "{1}1" part yields "GET <path> HTTP/1.1". The Authorization line is added when
            // either the user name or the password is non-empty. Argument {6} is always computed,
            // but string.Format ignores it when the format has no {6}, so the header simply drops
            // out when both are empty.
            string strGet =
                string.Format("GET {0} {1}1\r\n" +
                              "x-sessioncookie: {2}\r\n" +
                              "User-Agent: {3}\r\n" +
                              "Host: {4}:{5}\r\n" +
                              "Connection: Keep-Alive\r\n" +
                              "Accept: application/x-rtsp-tunnelled\r\n" +
                              "Pragma: no-cache\r\n" +
                              "Cache-Control: no-cache\r\n" +
                              (String.IsNullOrEmpty(UserName) && String.IsNullOrEmpty(Password) ? "" :
                               "Authorization: Basic {6}\r\n") +
                              "\r\n", Path, HttpVersion, szCookie, ClientInfo.UserAgent, Host,
                              miServerPort,
                              Base64Helper.strTo64(string.Format("{0}:{1}", UserName, Password)));

            // The POST socket is created here but stays unconnected until the GET leg has returned
            // 200.
            PostSocket = SocketFactory.CreateClient(UseTcpTransport, EnableKeepAlive);

            // Unlike the GET header, the POST header writes Host without the port and sends a
            // fixed Content-Length of "32767 ", trailing space included. Format argument {3}
            // supplies that literal.
            string strPost =
                string.Format("POST {0} {1}1\r\n" +
                              "Content-Type: application/x-rtsp-tunnelled\r\n" +
                              "x-sessioncookie: {2}\r\n" +
                              "Content-Length: {3}\r\n" +
                              "User-Agent: {4}\r\n" +
                              "Host: {5}\r\n" +
                              "Connection: Keep-Alive\r\n" +
                              "Pragma: no-cache\r\n" +
                              "Cache-Control: no-cache\r\n" +
                              (String.IsNullOrEmpty(UserName) && String.IsNullOrEmpty(Password) ? "" :
                               "Authorization: Basic {6}\r\n") +
                              "\r\n", Path, HttpVersion, szCookie, "32767 ", ClientInfo.UserAgent,
                              Host,
                              Base64Helper.strTo64(string.Format("{0}:{1}", UserName, Password)));

            tcpGetSocket.Connect(Host, miServerPort);
            // Init1 makes SendCommand pick the GET socket.
            if (!SendCommand(strGet, RtspCommandType.Init1)) {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            string strGetAnswer;
            // The first argument passed is ResponseTimeoutMs, and it fills the parameter that
            // ReadResponse passes on to ReadFromStream. A null result means the read failed or
            // threw.
            if ((strGetAnswer = ReadResponse(ResponseTimeoutMs, RtspCommandType.Init1)) == null) {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // Takes the status code from the reply, searching with the "HTTP/1." prefix as the key
            // and spaces as delimiters. An empty result means no status was found, and the
            // handshake stops with false.
            string strRes = BLHelper.GetFieldValue(strGetAnswer, HttpVersion, new char[] {' '}, new char[] {' '});
            if (strRes == String.Empty) {
                return false;
            }

            int iRes = Convert.ToInt32(strRes);
            if (iRes != 200) {
                return false;
            }

            // The POST connection opens only after the GET reply has passed the 200 check, so the
            // server has already seen the cookie on the GET leg.
            PostSocket.Connect(Host, miServerPort);

            // Init2 is not Init1, so SendCommand routes this header to the POST socket. No reply
            // is read here, because the POST connection is not read from.
            if (!SendCommand(strPost, RtspCommandType.Init2)) {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            return true;
        }
        catch (Exception e) {
            Logger.LogError2(e, "");
            return false;
        }
    }

    /// <summary>
    /// Sends the Init1 command on the GET socket and every other command on the POST socket. It
    /// returns false when the chosen socket is null or has no stream. Exceptions, such as GetStream
    /// on an unconnected client, are logged and return false.
    /// </summary>
    protected override bool SendCommand(string strSend, RtspCommandType eCommand) {
        try {
            if (eCommand == RtspCommandType.Init1) {
                if (tcpGetSocket != null && tcpGetSocket.GetStream() != null) {
                    return SendToStream(tcpGetSocket.GetStream(), strSend, eCommand);
                }
            }
            else {
                if (PostSocket != null && PostSocket.GetStream() != null) {
                    return SendToStream(PostSocket.GetStream(), strSend, eCommand);
                }
            }
            return false;
        }
        catch (Exception e) {
            Logger.LogError2(e, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Always reads from the GET socket whatever the command type, up to HeaderTerminator. It
    /// returns null when that socket is missing or the read throws.
    /// </summary>
    protected override string ReadResponse(int iAnswerBufSize, RtspCommandType eCommand) {
        try {
            if (tcpGetSocket != null && tcpGetSocket.GetStream() != null) {
                return ReadFromStream(tcpGetSocket.GetStream(), HeaderTerminator, iAnswerBufSize, eCommand);
            }
            return null;
        }
        catch (Exception e) {
            Logger.LogError2(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Builds an OPTIONS request for the whole server ("*") that carries the current Session id.
    /// Like every Build method here, it uses SessionState.CSeq and then increments it, so building
    /// a request that is never sent still uses up a sequence number.
    /// </summary>
    protected override string BuildOptionsRequest() {
        // The Authorization follows the scheme the camera asked for, as in DESCRIBE; none is sent
        // while Authentication is None.
        string strAuthorization = "";
        if (Authentication == AuthenticationType.Basic) {
            strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
        }
        else if (Authentication == AuthenticationType.DigestWithoutQop) {
            // Uses the realm, nonce and request URI that ValidateDescribeResponse stored. If the
            // scheme is DigestWithoutQop but SessionState.Digest was never set, this line throws.
            strAuthorization = "Digest " + BasicAuthEncoder.strDigestTo64(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce,
                "OPTIONS", SessionState.Digest.RequestUri, "");
        }
        string strTearDown = string.Format("OPTIONS * RTSP/1.0\r\n" +
                                           "CSeq: {0}\r\n" +
                                           "User-Agent: {1}\r\n" +
                                           "Session: {2}\r\n" +
                                           "{3}" +
                                           "\r\n", SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId,
                                           Authentication == AuthenticationType.None ? "" : "Authorization: " + strAuthorization + "\r\n");
        // The plain RTSP text is returned encoded by Base64Helper.strTo64. That encoded form is
        // what the caller sends over the POST leg.
        return Base64Helper.strTo64(strTearDown);
    }

    /// <summary>
    /// Passes only when the status after "RTSP/1.0" is exactly 200. An empty status returns false,
    /// and a non-numeric one makes Convert.ToInt32 throw out of this method, since nothing here
    /// catches it.
    /// </summary>
    protected override bool ValidateOptionsResponse(string strResult) {
        string strRes = BLHelper.GetFieldValue(strResult, "RTSP/1.0", new char[] {' '}, new char[] {' '});
        if (strRes == string.Empty) {
            return false;
        }

        int iRes = Convert.ToInt32(strRes);
        if (iRes != 200) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// With no authentication the request has no Authorization line. Otherwise it has one holding
    /// the value built for the current scheme, which is an empty value for DigestWithQop.
    /// </summary>
    protected override string BuildDescribeRequest() {
        string strRes = "";
        if (Authentication == AuthenticationType.None) {
            strRes = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                                                "CSeq: {2}\r\n" +
                                                "User-Agent: {3}\r\n" +
                                                "Accept: application/sdp\r\n" +
                                                "\r\n", Host, Path,
                                                SessionState.CSeq++, ClientInfo.UserAgent);
        }
        else {
            string strAuthorization = "";
            if (Authentication == AuthenticationType.Basic) {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop) {
                strAuthorization = "Digest " + BasicAuthEncoder.strDigestTo64(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce,
                    "DESCRIBE", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop) {
                strAuthorization = "";
            }

            // SessionState.CSeq increments only in the branch that runs, so each DESCRIBE build
            // uses exactly one sequence number.
            strRes = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
                                                "CSeq: {2}\r\n" +
                                                "User-Agent: {3}\r\n" +
                                                "Authorization: {4}\r\n" +
                                                "Accept: application/sdp\r\n" +
                                                "\r\n", Host, Path,
                                                SessionState.CSeq++, ClientInfo.UserAgent, strAuthorization);
        }

        return Base64Helper.strTo64(strRes);
    }

    /// <summary>
    /// Besides checking for 200, this is the only method that sets Authentication. A 401 reply sets
    /// the scheme and returns false, so the next DESCRIBE and every later request built here carry
    /// credentials in that scheme.
    /// </summary>
    protected override bool ValidateDescribeResponse(string strResult) {
        string strRes = BLHelper.GetFieldValue(strResult, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // The non-empty test must come first, because Convert.ToInt32 of an empty string would
        // throw. An empty status falls through to the check further down and returns false.
        if (strRes != "" && Convert.ToInt32(strRes) == 401)
        {
            // Basic is tested first, so a challenge that names both Basic and Digest selects
            // Basic. A reply that contains neither word leaves Authentication unchanged and still
            // returns false.
            if (strResult.Contains("Basic"))
            {
                Authentication = AuthenticationType.Basic;
            }
            else if (strResult.Contains("Digest") && !strResult.Contains("qop"))
            {
                Authentication = AuthenticationType.DigestWithoutQop;
                SessionState.Digest = new DigestChallenge5(strResult, "rtsp://" + Host + Path);
            }
            else if (strResult.Contains("Digest") && strResult.Contains("qop"))
            {
                // No challenge is stored for this scheme.
                Authentication = AuthenticationType.DigestWithQop;
            }
            return false;
        }
        if (strRes == string.Empty) {
            return false;
        }
        
        int iRes = Convert.ToInt32(strRes);
        if (iRes != 200) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requests the first track by joining SessionState.Url and SessionState.Track with nothing
    /// between them, with RTP carried over TCP unicast. No Session header is sent, because the
    /// session id comes from this request's reply.
    /// </summary>
    protected override string BuildSetupRequest() {
        string strRes = "";
        if (Authentication == AuthenticationType.None)
        {
            strRes = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                   "CSeq: {2}\r\n" +
                                   "User-Agent: {3}\r\n" +
                                   "Transport: RTP/AVP/TCP;unicast\r\n" +
                                   "\r\n", SessionState.Url, SessionState.Track, SessionState.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.strDigestTo64(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce,
                    "SETUP", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuthorization = "";
            }

            strRes = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                "CSeq: {2}\r\n" +
                                "User-Agent: {3}\r\n" +
                                "Authorization: {4}\r\n" +
                                "Transport: RTP/AVP/TCP;unicast\r\n" +
                                "\r\n", SessionState.Url, SessionState.Track, SessionState.CSeq++, ClientInfo.UserAgent, strAuthorization);
        }

        return Base64Helper.strTo64(strRes);
    }

    /// <summary>
    /// Accepts only status 200. It does not read the Session header from the reply.
    /// </summary>
    protected override bool ValidateSetupResponse(string strResult) {
        string strRes = BLHelper.GetFieldValue(strResult, "RTSP/1.0", new char[] {' '}, new char[] {' '});
        if (strRes == string.Empty) {
            return false;
        }

        int iRes = Convert.ToInt32(strRes);
        if (iRes != 200) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sets up the second track (SessionState.SecondTrack) and sends the Session id, so the server
    /// adds this track to the session opened by the first SETUP. The digest method name is "SETUP",
    /// the same as for the first track.
    /// </summary>
    protected override string BuildSessionSetupRequest() {
        string strRes = "";
        if (Authentication == AuthenticationType.None)
        {
            strRes = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                    "CSeq: {2}\r\n" +
                                    "Session: {3}\r\n" +
                                    "User-Agent: {4}\r\n" +
                                    "Transport: RTP/AVP/TCP;unicast\r\n" +
                                    "\r\n", SessionState.Url, SessionState.SecondTrack, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            string strAuthorization = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.strDigestTo64(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce,
                    "SETUP", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuthorization = "";
            }

            strRes = string.Format("SETUP {0}{1} RTSP/1.0\r\n" +
                                   "CSeq: {2}\r\n" +
                                   "Session: {3}\r\n" +
                                   "User-Agent: {4}\r\n" +
                                   "Authorization: {5}\r\n" +
                                   "Transport: RTP/AVP/TCP;unicast\r\n" +
                                   "\r\n", SessionState.Url, SessionState.SecondTrack, SessionState.CSeq++, SessionState.SessionId, ClientInfo.UserAgent, strAuthorization);
        }
        return Base64Helper.strTo64(strRes);
    }

    /// <summary>
    /// Same 200-only rule as the other Validate methods. An empty status returns false, and a
    /// non-numeric one throws.
    /// </summary>
    protected override bool ValidateSessionSetupResponse(string strResult) {
        string strRes = BLHelper.GetFieldValue(strResult, "RTSP/1.0", new char[] {' '}, new char[] {' '});
        if (strRes == string.Empty) {
            return false;
        }

        int iRes = Convert.ToInt32(strRes);
        if (iRes != 200) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requests playback of the whole session URL from time zero ("npt=0.000-") with the session
    /// id. The field order is the same in both branches, with Authorization placed before Session
    /// when credentials are used.
    /// </summary>
    protected override string BuildPlayRequest() {
        string strRes = "";
        if (Authentication == AuthenticationType.None)
        {
            strRes = string.Format("PLAY {0} RTSP/1.0\r\n" +
                                    "CSeq: {1}\r\n" +
                                    "User-Agent: {2}\r\n" +
                                    "Range: npt=0.000-\r\n" +
                                    "Session: {3}\r\n" +
                                    "\r\n", SessionState.Url, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
        }
        else
        {
            string strAuthorization = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.strDigestTo64(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce,
                    "PLAY", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuthorization = "";
            }

            strRes = string.Format("PLAY {0} RTSP/1.0\r\n" +
                                    "CSeq: {1}\r\n" +
                                    "User-Agent: {2}\r\n" +
                                    "Range: npt=0.000-\r\n" +
                                    "Authorization: {3}\r\n" +
                                    "Session: {4}\r\n" +
                                    "\r\n", SessionState.Url, SessionState.CSeq++, ClientInfo.UserAgent, strAuthorization, SessionState.SessionId);
        }
        return Base64Helper.strTo64(strRes);
    }

    /// <summary>
    /// Returns true only for a 200 reply.
    /// </summary>
    protected override bool ValidatePlayResponse(string strResult) {
        string strRes = BLHelper.GetFieldValue(strResult, "RTSP/1.0", new char[] {' '}, new char[] {' '});
        if (strRes == string.Empty) {
            return false;
        }

        int iRes = Convert.ToInt32(strRes);
        if (iRes != 200) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Ends the session identified by SessionState.SessionId on the session URL. It builds
    /// credentials in the same way as the other requests, and its digest method name is "TEARDOWN".
    /// </summary>
    protected override string BuildTeardownRequest() {
        string strRes = "";
        if (Authentication == AuthenticationType.None)
        {
            strRes = string.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                                   "CSeq: {1}\r\n" +
                                   "User-Agent: {2}\r\n" +
                                   "Session: {3}\r\n" +
                                   "\r\n", SessionState.Url, SessionState.CSeq++, ClientInfo.UserAgent, SessionState.SessionId);
        }
        else
        {
            string strAuthorization = "";
            if (Authentication == AuthenticationType.Basic)
            {
                strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(UserName, Password);
            }
            else if (Authentication == AuthenticationType.DigestWithoutQop)
            {
                strAuthorization = "Digest " + BasicAuthEncoder.strDigestTo64(UserName, Password, SessionState.Digest.Realm, SessionState.Digest.Nonce,
                    "TEARDOWN", SessionState.Digest.RequestUri, "");
            }
            else if (Authentication == AuthenticationType.DigestWithQop)
            {
                strAuthorization = "";
            }

            strRes = string.Format("TEARDOWN {0} RTSP/1.0\r\n" +
                                    "CSeq: {1}\r\n" +
                                    "User-Agent: {2}\r\n" +
                                    "Authorization: {3}\r\n" +
                                    "Session: {4}\r\n" +
                                    "\r\n", SessionState.Url, SessionState.CSeq++, ClientInfo.UserAgent, strAuthorization, SessionState.SessionId);
        }

        return Base64Helper.strTo64(strRes);
    }

    /// <summary>
    /// Returns true only for status 200. A missing status gives false, and a non-numeric one throws
    /// from Convert.ToInt32.
    /// </summary>
    protected override bool ValidateTeardownResponse(string strResult) {
        string strRes = BLHelper.GetFieldValue(strResult, "RTSP/1.0", new char[] {' '}, new char[] {' '});
        if (strRes == string.Empty) {
            return false;
        }

        int iRes = Convert.ToInt32(strRes);
        if (iRes != 200) {
            return false;
        }
        return true;
    }

    #endregion
}
