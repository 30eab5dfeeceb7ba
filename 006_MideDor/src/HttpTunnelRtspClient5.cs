/*
 * Runs an RTSP session tunnelled through HTTP, using two TCP connections to the same host and
 * port: ReceiveResponse reads every reply from the GET connection, and SendCommand writes every
 * command except Init1 to the POST connection. OpenConnection must run first. It sends the GET,
 * requires a 200 reply, and only then opens the POST with the same session cookie. The Build
 * methods produce OPTIONS, DESCRIBE, SETUP, PLAY and TEARDOWN text and pass each through
 * BitConverterHelper.ToBase64Ascii, and the matching Validate methods accept only status 200. The
 * shared Session state (CSeq, session id, content base, digest challenge) ties the requests
 * together, along with AuthenticationMode, which a 401 reply to DESCRIBE sets.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.J2000.Basic.RTP.Core;
using RtspCommandType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;
using AuthenticationType = MideDor.DevCon.Caldabex.Basic.RTP.Core.AuthenticationType;
using HeaderParser = TextParser;

public abstract class HttpTunnelRtspClient5 : RtspClientBase4
{
    /// <summary>
    /// OpenConnection sends the tunnel's GET on this connection, and ReceiveResponse reads every
    /// reply from it. It is null before OpenConnection and after Disconnect.
    /// </summary>
    protected TcpClient GetConnection;

    /// <summary>
    /// Carries the POST header and every command whose type is not Init1. It is created, connected
    /// and cleared alongside GetConnection.
    /// </summary>
    protected TcpClient PostConnection;

    /// <summary>
    /// Serves two roles: with "1" appended it ends each HTTP request line, and it is the marker
    /// OpenConnection searches for in the GET reply's status line.
    /// </summary>
    protected string HttpVersionPrefix;

    public HttpTunnelRtspClient5(string host, string path, RtspStreamType streamType, string userName, int port, string password, bool isTcp)
        : base(host, path, streamType, userName, port, password, isTcp)
    {
        HttpVersionPrefix = "HTTP/1.";
    }

    public override bool Disconnect()
    {
        // The base class disconnects first. Each connection is then closed in its own try, so a
        // failure on GET still lets POST close, and any failure makes the result false.
        bool result = base.Disconnect();
        try
        {
            if (GetConnection != null)
            {
                // Both timeouts drop to 1 ms before Close. Nulling the field afterwards makes
                // SendCommand and ReceiveResponse report failure instead of using a closed socket.
                GetConnection.SendTimeout = 1;
                GetConnection.ReceiveTimeout = 1;
                GetConnection.Close();
                GetConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, string.Empty);
            result = false;
        }
        try
        {
            if (PostConnection != null)
            {
                PostConnection.SendTimeout = 1;
                PostConnection.ReceiveTimeout = 1;
                PostConnection.Close();
                PostConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, string.Empty);
            result = false;
        }
        return result;
    }

    protected override bool OpenConnection()
    {
        try
        {
            string sessionCookie = Guid.NewGuid().ToString("N");
            // Both sockets are created before either connects. Only GET connects at first, and
            // POST connects after the GET has been answered with 200.
            GetConnection = SocketFactory.CreateClient(IsTcpTransport, IsInterleavedTransport);
            // GET and POST are tied together by the same x-sessioncookie value, a new Guid for each
            // tunnel. The request line ends as "HTTP/1." followed by "1".
            // The Authorization header is added only when a user name or password is set;
            // otherwise string.Format ignores argument {6}.
            string getRequest = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", RequestPath, HttpVersionPrefix, sessionCookie, ClientInfo.UserAgent, Host, Port, BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", UserName, Password)));
            PostConnection = SocketFactory.CreateClient(IsTcpTransport, IsInterleavedTransport);
            // Content-Length is the fixed text "32767 " and no body follows the headers here,
            // because later commands are written onto this same connection by SendCommand. Host
            // carries no port, unlike in the GET.
            string postRequest = string.Format("POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") + "\r\n", RequestPath, HttpVersionPrefix, sessionCookie, "32767 ", ClientInfo.UserAgent, Host, BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", UserName, Password)));
            GetConnection.Connect(Host, Port);
            // Init1 is the one type SendCommand routes to GetConnection; Init2 and every later
            // type go to PostConnection.
            if (!SendCommand(getRequest, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }
            // Reads the GET reply up to HeaderTerminator within ReadTimeout. Null means the
            // connection was missing or the read threw.
            string response = ReceiveResponse(ReadTimeout, RtspCommandType.Init1);
            if (response == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            // Looks up the status that follows the HttpVersionPrefix marker. An empty result or
            // any value but 200 fails. Non-numeric text makes Convert.ToInt32 throw, and the catch
            // below turns that into false.
            string statusCode = HeaderParser.GetFieldValue(response, HttpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
            // No reply is read after the POST is sent, since ReceiveResponse only ever reads
            // GetConnection.
            PostConnection.Connect(Host, Port);
            if (!SendCommand(postRequest, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, string.Empty);
            return false;
        }
    }

    /// <summary>
    /// Picks the socket by command type: Init1 goes to GetConnection and all others to
    /// PostConnection. It returns false when the chosen connection is null. An exception from
    /// GetStream or from writing is logged and also returns false.
    /// </summary>
    protected override bool SendCommand(string command, RtspCommandType commandType)
    {
        try
        {
            if (commandType == RtspCommandType.Init1)
            {
                if (GetConnection != null && GetConnection.GetStream() != null)
                {
                    return RtspClientBase4.WriteCommand(GetConnection.GetStream(), command, commandType);
                }
            }
            else if (PostConnection != null && PostConnection.GetStream() != null)
            {
                return RtspClientBase4.WriteCommand(PostConnection.GetStream(), command, commandType);
            }
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// commandType plays no part in choosing the socket here; every reply is read from
    /// GetConnection. The method returns null when that connection is null or the read throws.
    /// </summary>
    protected override string ReceiveResponse(int timeout, RtspCommandType commandType)
    {
        try
        {
            if (GetConnection != null && GetConnection.GetStream() != null)
            {
                return RtspClientBase4.ReadResponse(GetConnection.GetStream(), HeaderTerminator, timeout, commandType);
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override string BuildOptionsRequest()
    {
        // The header stays empty when AuthenticationMode is None or DigestWithQop, so no
        // Authorization line is written.
        string authorization = "";
        if (AuthenticationMode == AuthenticationType.Basic)
        {
            // Here "user:pass" goes through ToBase64Ascii directly, while the other requests use
            // AuthenticationHelper.ComputeBasicAuthToken.
            authorization = "Authorization: Basic " + BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", UserName, Password)) + "\r\n";
        }
        else if (AuthenticationMode == AuthenticationType.DigestWithoutQop)
        {
            authorization = "Authorization: Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "OPTIONS", Session.Challenge.Uri, "") + "\r\n";
        }
        // CSeq is post-incremented, so each built request uses up one number: with CSeq at 1, this
        // request carries 1 and leaves 2. The authorization text already ends in CRLF, so the
        // final CRLF always closes the header block.
        string request = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n", Session.CSeq++, Session.SessionId3, ClientInfo.UserAgent, authorization);
        // The request text is returned only after passing through ToBase64Ascii, as is every Build
        // result in this class.
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateOptionsResponse(string response)
    {
        // Accepts only status 200 after the "RTSP/1.0" marker. There is no try here, so
        // non-numeric status text makes Convert.ToInt32 throw to the caller.
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildDescribeRequest()
    {
        string request = string.Empty;
        // With no authentication the Authorization line is left out entirely. In every other mode
        // the line is written, even when its value is empty.
        if (AuthenticationMode == AuthenticationType.None)
        {
            request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n", Host, RequestPath, Session.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string authorization = "";
            if (AuthenticationMode == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed over the method name and the Uri held in
                // Session.Challenge, so each request type passes its own method name, here
                // "DESCRIBE".
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "DESCRIBE", Session.Challenge.Uri, "");
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }
            request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", Host, RequestPath, Session.CSeq++, ClientInfo.UserAgent, authorization);
        }
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 reply sets AuthenticationMode from the challenge text and still returns false, so
        // the next BuildDescribeRequest carries an Authorization line. Basic is tested first, so a
        // reply that mentions both Basic and Digest selects Basic. The word "qop" anywhere in the
        // reply separates the two digest modes.
        if (statusCode != "" && Convert.ToInt32(statusCode) == 401)
        {
            if (response.Contains("Basic"))
            {
                AuthenticationMode = AuthenticationType.Basic;
            }
            else if (response.Contains("Digest") && !response.Contains("qop"))
            {
                AuthenticationMode = AuthenticationType.DigestWithoutQop;
                Session.Challenge = new DigestChallenge10(response, "rtsp://" + Host + RequestPath);
            }
            else if (response.Contains("Digest") && response.Contains("qop"))
            {
                AuthenticationMode = AuthenticationType.DigestWithQop;
            }
            return false;
        }
        // Apart from the 401 case, any status other than 200 fails, and so does an empty one.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildSetupVideoRequest()
    {
        string request = "";
        if (AuthenticationMode == AuthenticationType.None)
        {
            // The track URL is ContentBase2 followed directly by VideoTrackId. This SETUP sends no
            // Session header and asks for TCP unicast transport.
            request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", Session.ContentBase2, Session.VideoTrackId, Session.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            string authorization = "";
            if (AuthenticationMode == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithoutQop)
            {
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "SETUP", Session.Challenge.Uri, "");
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }
            request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", Session.ContentBase2, Session.VideoTrackId, Session.CSeq++, ClientInfo.UserAgent, authorization);
        }
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateSetupResponse(string response)
    {
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildSetupAudioRequest()
    {
        int queryIndex = RequestPath.IndexOf("?");
        string pathWithoutQuery = string.Empty;
        if (queryIndex == -1)
        {
            pathWithoutQuery = RequestPath;
        }
        else
        {
            pathWithoutQuery = RequestPath.Substring(0, queryIndex);
        }
        string request = "";
        if (AuthenticationMode == AuthenticationType.None)
        {
            // Unlike the video SETUP, the audio SETUP includes a Session header, so SessionId3
            // must be set before this request is built. The track URL is ContentBase2 followed by
            // AudioTrackId2.
            request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", Session.ContentBase2, Session.AudioTrackId2, Session.CSeq++, Session.SessionId3, ClientInfo.UserAgent);
        }
        else
        {
            string authorization = "";
            if (AuthenticationMode == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithoutQop)
            {
                // The digest method name is "SETUP", the same as in the video SETUP; only the
                // request line and the Session header differ.
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "SETUP", Session.Challenge.Uri, "");
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }
            request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", Session.ContentBase2, Session.AudioTrackId2, Session.CSeq++, Session.SessionId3, ClientInfo.UserAgent, authorization);
        }
        return BitConverterHelper.ToBase64Ascii(request);
    }

    /// <summary>
    /// Uses the same 200-only check as the other validators, and likewise throws on non-numeric
    /// status text.
    /// </summary>
    protected override bool ValidateInterleavedResponse(string response)
    {
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildPlayRequest()
    {
        string request = "";
        if (AuthenticationMode == AuthenticationType.None)
        {
            // PLAY targets ContentBase2 itself rather than a track. It asks for an open-ended
            // range starting at npt 0.000 and names the session from SessionId3.
            request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n", Session.ContentBase2, Session.CSeq++, ClientInfo.UserAgent, Session.SessionId3);
        }
        else
        {
            string authorization = "";
            if (AuthenticationMode == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithoutQop)
            {
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "PLAY", Session.Challenge.Uri, "");
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }
            // Each header sits in a different order from the variant without authentication:
            // Authorization comes before Session.
            request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", Session.ContentBase2, Session.CSeq++, ClientInfo.UserAgent, authorization, Session.SessionId3);
        }
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidatePlayResponse(string response)
    {
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Play is accepted only on status 200; anything else, including an empty status, returns
        // false.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildTeardownRequest()
    {
        string request = "";
        if (AuthenticationMode == AuthenticationType.None)
        {
            // TEARDOWN names ContentBase2 and SessionId3 like PLAY and also uses up one CSeq
            // number.
            request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n", Session.ContentBase2, Session.CSeq++, ClientInfo.UserAgent, Session.SessionId3);
        }
        else
        {
            string authorization = "";
            if (AuthenticationMode == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithoutQop)
            {
                // The digest for this request is computed with the method name "TEARDOWN".
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, Session.Challenge.Realm, Session.Challenge.Nonce, "TEARDOWN", Session.Challenge.Uri, "");
            }
            else if (AuthenticationMode == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }
            request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", Session.ContentBase2, Session.CSeq++, ClientInfo.UserAgent, authorization, Session.SessionId3);
        }
        return BitConverterHelper.ToBase64Ascii(request);
    }

    protected override bool ValidateTeardownResponse(string response)
    {
        // Teardown succeeds only on status 200, using the same lookup after the "RTSP/1.0" marker.
        string statusCode = HeaderParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }
}
