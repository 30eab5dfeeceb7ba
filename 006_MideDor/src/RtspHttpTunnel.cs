/*
 * Opens an RTSP session tunnelled through two HTTP connections to a camera: a GET connection, on
 * which every response is read, and a POST connection, which carries the outgoing commands.
 * SendOptions sets up the pair under one shared x-sessioncookie. The Create*Request methods then
 * build base64-encoded RTSP requests, each taking the next CSeq from SessionState, and the
 * Validate*Response methods accept only a 200 status. SendRequest picks the connection by command
 * type, ReceiveResponse always reads from the GET connection, and StopSession closes both after
 * the base session stops.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// RTSP over HTTP tunnel connection.
/// </summary>
public abstract class RtspHttpTunnel : RtspSessionBase5
{
    /// <summary>
    /// TCP connection for controlling (GET request).
    /// </summary>
    protected TcpClient _tcpControl;
    /// <summary>
    /// TCP connection for sending (POST request).
    /// </summary>
    protected TcpClient PostClient;

    /// <summary>
    /// Global protocol version.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    /// <summary>
    /// Passes every argument unchanged to RtspSessionBase5; both TcpClient fields stay null until
    /// SendOptions creates them.
    /// </summary>
    public RtspHttpTunnel(string address, string login, RtspStreamType streamType, string password, int port, string path, bool keepAlive, bool authenticate)
        : base(address, login, streamType, password, port, path, keepAlive, authenticate)
    {
    }

    /// <summary>
    /// Closing TCP connection.
    /// </summary>
    /// <returns>true if closing is successed. Otherwise returns false.</returns>
    public override bool StopSession()
    {
        // The base session is stopped first and its result seeds res; each close below can only
        // turn res to false, never back to true.
        bool res = base.StopSession();

        // Close control connection if exists
        try
        {
            // Each connection is closed in its own try block, so a failure closing the GET
            // connection still lets the POST connection be closed.
            if (_tcpControl != null)
            {
                // Send and receive timeouts are cut to 1 ms just before Close.
                _tcpControl.SendTimeout = 1;
                _tcpControl.ReceiveTimeout = 1;
                _tcpControl.Close();
                // The field is cleared only when Close returned without throwing; after a failure
                // it keeps the old client.
                _tcpControl = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, Strings.CloseConnectionError);
            res = false;
        }

        // Close data connection if exists
        try
        {
            if (PostClient != null)
            {
                PostClient.SendTimeout = 1;
                PostClient.ReceiveTimeout = 1;
                PostClient.Close();
                PostClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, Strings.CloseConnectionError);
            res = false;
        }

        // True only when the base stop succeeded and neither close threw.
        return res;
    }

    /// <summary>Connects to IP the camera.</summary>
    protected override bool SendOptions()
    {
        // Order matters: both request strings are built first. Then the GET connection is
        // connected, written to and its reply checked for 200 before the POST connection is
        // connected, and no reply is ever read on the POST side. HttpVersion holds "HTTP/1." and
        // the format appends "1", giving "HTTP/1.1". The Authorization line is added only when Url
        // or ControlUrl is non-empty; when it is left out, String.Format ignores the unused last
        // argument.
        try
        {
            // The same cookie goes into both the GET and the POST, which is what pairs the two
            // connections into one tunnel on the camera. A new Guid gives each tunnel its own cookie.
            var sessionCookie = Guid.NewGuid().ToString("N");

            // Creating control TCP connection
            _tcpControl = SocketFactory.CreateClient(EnableKeepAlive, EnableAuthentication);

            // Creating command and request control GET
            string strControlGetCmd = String.Format(
                    "GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" +
                    (String.IsNullOrEmpty(Url) && String.IsNullOrEmpty(ControlUrl) ? "" : "Authorization: Basic {6}\r\n") +
                    "\r\n",
                    Path,
                    HttpVersion,
                    sessionCookie,
                    ClientInfo.UserAgent,
                    Host,
                    _serverPort,
                    EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl)));

            // Creating data TCP connection
            PostClient = SocketFactory.CreateClient(EnableKeepAlive, EnableAuthentication);

            // Creating command and request control POST
            string strDataPostCmd = String.Format(
                    "POST {0} {1}1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n" +
                    (String.IsNullOrEmpty(Url) && String.IsNullOrEmpty(ControlUrl) ? "" : "Authorization: Basic {6}\r\n") +
                    "\r\n",
                    Path,
                    HttpVersion,
                    sessionCookie,
                    "32767 ",
                    ClientInfo.UserAgent,
                    Host,
                    EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl)));

            // Issuring GET command for control connection
            _tcpControl.Connect(Host, _serverPort);
            // Init1 makes SendRequest write this request to the GET connection.
            if (!SendRequest(strControlGetCmd, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            // A null result means ReceiveResponse caught an error or found no control client.
            var strData = ReceiveResponse(ReadTimeout, RtspCommandType.Init1);
            if (strData == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // The status code is taken from the reply using the HttpVersion prefix and space
            // delimiters; an empty field or any code other than 200 ends setup with false.
            string sCode = CommonExtensions.GetFieldValue(strData, HttpVersion, new char[] { ' ' }, new char[] { ' ' });
            if (sCode == String.Empty || Convert.ToInt32(sCode) != 200)
                return false;

            // Issuring POST command for data connection
            PostClient.Connect(Host, _serverPort);
            // Init2 is not Init1, so SendRequest writes this request to PostClient.
            if (!SendRequest(strDataPostCmd, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }

            // Success means both tunnel halves are connected and their opening HTTP requests were
            // written; later commands travel on PostClient.
            return true;
        }
        catch (Exception ex)
        {
            // Any exception, including a connect failure or a non-numeric status code from
            // Convert.ToInt32, ends setup with false; fields already assigned stay set for
            // StopSession to close.
            Logger.LogError2(ex, "");
            return false;
        }
    }

    /// <summary>Sends TCP package to camera.</summary> 
    protected override bool SendRequest(string data, RtspCommandType commandType)
    {
        try
        {
            // Only Init1 goes to the GET connection; every other command type, including Init2 and
            // all RTSP commands, is written to PostClient. GetStream throws when the client is not
            // connected, which lands in the catch and returns false.
            if (commandType == RtspCommandType.Init1)
                return _tcpControl != null && _tcpControl.GetStream() != null ? WriteRequest(_tcpControl.GetStream(), data, commandType) : false;
            else
                return PostClient != null && PostClient.GetStream() != null ? WriteRequest(PostClient.GetStream(), data, commandType) : false;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false; 
        }
    }

    /// <summary>Reads response from camera.</summary>
    protected override string ReceiveResponse(int bufSize, RtspCommandType commandType)
    {
        try
        {
            // Every response is read from the GET connection whatever the command type, matching
            // SendOptions, where the GET side is the one whose reply is read; HeaderTerminator is
            // passed to ReadResponse as the end marker.
            return _tcpControl != null && _tcpControl.GetStream() != null ? ReadResponse(_tcpControl.GetStream(), HeaderTerminator, bufSize, commandType) : null;
        }
        catch (Exception ex)
        {
            // Errors are logged and turned into null, which callers treat as a failed read.
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>Prepares RTSP OPTIONS request.</summary>
    protected override string CreateOptionsRequest()
    {
        // Unlike DESCRIBE, SETUP and PLAY, this always adds an Authorization line, even when Url
        // and ControlUrl are empty. CSeq++ puts the current value in the request and then advances
        // it: with CSeq 2 the request carries 2 and SessionState moves to 3, whether or not the
        // request is ever sent.
        string request = String.Format(
            "OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n",
            SessionState.CSeq++,
            ClientInfo.UserAgent,
            SessionState.SessionId,
            EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl))
        );

        // The whole RTSP text is base64-encoded, as is every request built in this class, before
        // it goes down the POST connection.
        return EncodingHelper.Base64Encode(request);
    }

    /// <summary>Parses RTSP OPTIONS response.</summary>
    protected override bool ValidateOptionsResponse(string response)
    {
        // Getting status code
        string strStatusCode = CommonExtensions.GetFieldValue(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        // Convert.ToInt32 throws on a non-numeric code and this method does not catch it, so the
        // exception reaches the caller; any numeric code other than 200, such as 401, returns
        // false.
        if (strStatusCode == String.Empty || Convert.ToInt32(strStatusCode) != 200)
            return false;

        return true;
    }

    /// <summary>Prepares RTSP DESCRIBE request.</summary>
    protected override string CreateDescribeRequest()
    {
        string request = String.Format(
            "DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n" +
            (String.IsNullOrEmpty(Url) && String.IsNullOrEmpty(ControlUrl) ? "" : "Authorization: Basic {4}\r\n") +
            "\r\n",
            Host,
            Path,
            SessionState.CSeq++,
            ClientInfo.UserAgent,
            EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl)));

        return EncodingHelper.Base64Encode(request);
    }

    /// <summary>Parses RTSP DESCRIBE responce.</summary>
    protected override bool ValidateDescribeResponse(string response)
    {
        // Getting status code
        string strStatusCode = CommonExtensions.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Same 200-only rule as ValidateOptionsResponse, including the uncaught exception on a
        // non-numeric code.
        if (strStatusCode == String.Empty || Convert.ToInt32(strStatusCode) != 200)
            return false;

        return true;
    }

    /// <summary>Prepares RTSP SETUP request for the video track.</summary>
    protected override string CreateSetupVideoRequest()
    {
        // The video SETUP joins the full Path, query string included, with SessionState.VideoTrack
        // through CombinePath, and sends no Session header.
        string request = String.Format("SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\n" +
            (String.IsNullOrEmpty(Url) && String.IsNullOrEmpty(ControlUrl) ? "" : "Authorization: Basic {4}\r\n") +
            "\r\n",
            Host,
            CommonExtensions.CombinePath(Path, SessionState.VideoTrack),
            SessionState.CSeq++,
            ClientInfo.UserAgent,
            EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl)));

        return EncodingHelper.Base64Encode(request);
    }

    /// <summary>Parses RTSP SETUP responce for the video track.</summary>
    protected override bool ValidateSetupVideoResponse(String response)
    {
        // Getting status code
        string strStatusCode = CommonExtensions.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (strStatusCode == String.Empty || Convert.ToInt32(strStatusCode) != 200)
            return false;

        return true;
    }

    /// <summary>Prepares RTSP SETUP request for the audio track.</summary>
    protected override string CreateSetupAudioRequest()
    {
        // The audio track URL is built from Path with any query string cut off: Path /live?ch=1
        // becomes /live before AudioTrack is appended, while a Path with no "?" is used whole.
        int pos = Path.IndexOf("?");
        string resourceServer = String.Empty;

        if (pos == -1)
            resourceServer = Path;
        else
            resourceServer = Path.Substring(0, pos);

        // Unlike the video SETUP, this request carries a Session header, whose value is read from
        // SessionState.SessionId when the request is built.
        string request = String.Format("SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nBlocksize: 65535\r\nTransport: RTP/AVP/TCP;unicast\r\nSession: {4}\r\n" +
            (String.IsNullOrEmpty(Url) && String.IsNullOrEmpty(ControlUrl) ? "" : "Authorization: Basic {5}\r\n") +
            "\r\n",
            Host,
            CommonExtensions.CombinePath(resourceServer, SessionState.AudioTrack),
            SessionState.CSeq++,
            ClientInfo.UserAgent,
            SessionState.SessionId,
            EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl)));

        return EncodingHelper.Base64Encode(request);
    }

    /// <summary>Parses RTSP SETUP responce for the audio track.</summary>
    protected override bool ValidateSetupAudioResponse(String response)
    {
        // Getting status code
        string strStatusCode = CommonExtensions.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (strStatusCode == String.Empty || Convert.ToInt32(strStatusCode) != 200)
            return false;

        return true;
    }

    /// <summary>Prepares RTSP PLAY request.</summary>
    protected override string CreatePlayRequest()
    {
        // PLAY targets the full Path rather than a track URL, and carries the session id.
        string request = String.Format("PLAY rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\n" +
            (String.IsNullOrEmpty(Url) && String.IsNullOrEmpty(ControlUrl) ? "" : "Authorization: Basic {5}\r\n") +
            "\r\n",
            Host,
            Path,
            SessionState.CSeq++,
            ClientInfo.UserAgent,
            SessionState.SessionId,
            EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl)));

        return EncodingHelper.Base64Encode(request);
    }

    /// <summary>Parses RTSP PLAY responce.</summary>
    protected override bool ValidatePlayResponse(String response)
    {
        // Getting status code
        string strStatusCode = CommonExtensions.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (strStatusCode == String.Empty || Convert.ToInt32(strStatusCode) != 200)
            return false;

        return true;
    }

    /// <summary>Prepares RTSP TEARDOWN request.</summary>
    protected override string CreateTeardownRequest()
    {
        // TEARDOWN, like OPTIONS, always sends both the Authorization line and the Session header,
        // whatever Url and ControlUrl hold.
        string request = String.Format("TEARDOWN rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nSession: {4}\r\nAuthorization: Basic {5}\r\n\r\n",
            Host,
            Path,
            SessionState.CSeq++,
            ClientInfo.UserAgent,
            SessionState.SessionId,
            EncodingHelper.Base64Encode(String.Format("{0}:{1}", Url, ControlUrl)));

        return EncodingHelper.Base64Encode(request);
    }

    /// <summary>Parses RTSP TEARDOWN responce.</summary>
    protected override bool ValidateTeardownResponse(String response)
    {
        // Getting status code
        string strStatusCode = CommonExtensions.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Same status check as the other Validate methods: only 200 returns true.
        if (strStatusCode == String.Empty || Convert.ToInt32(strStatusCode) != 200)
            return false;

        return true;
    }
}
