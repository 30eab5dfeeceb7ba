/*
 * Opens an RTSP session to a camera through an HTTP tunnel made of two TCP connections. Connect
 * sends a GET on one connection and checks for an HTTP 200 status. It then opens a second
 * connection and sends a POST that carries the same x-sessioncookie. Commands of type Init1 go
 * over the GET connection and all other commands go over the POST connection, but every response
 * is read from the GET connection. Each RTSP builder formats a request from SessionInfo and the
 * current AuthType, advances SessionInfo.CSeq and returns the text base64-encoded.
 * ParseDescribeResponse is where AuthType and the digest challenge get set after a 401, so
 * requests built later carry the matching Authorization header.
 */
using System;
using System.Net.Sockets;
using MideDor.DevCon.CNB.Basic.RTP.Core;

/// <summary>
///  ласс HttpTunnelRtspClient предназначен дл€ подключени€ к потоку с камеры с видеонаблюдени€ по протоколу RTSP.
/// ќн предоставл€ет реализацию дл€ получени€ RTP-потока по TCP.
/// </summary>
public abstract class HttpTunnelRtspClient : RTPClientBase
{
    /// <summary>
    /// GET side of the tunnel: ReceiveResponse reads every response from this connection, and
    /// SendCommand uses it only for Init1.
    /// </summary>
    protected TcpClient _recieveTcpClient;
    /// <summary>
    /// POST side of the tunnel: SendCommand writes every command type other than Init1 to this
    /// connection.
    /// </summary>
    protected TcpClient DataSocket;
    /// <summary>
    /// The request lines append "1" to this, so "HTTP/1." becomes "HTTP/1.1". Connect also uses it
    /// as the prefix for finding the status in the GET response, so a subclass that changes it
    /// changes both.
    /// </summary>
    protected string ProtocolPrefix = "HTTP/1.";
    
    /// <summary>
    /// Passes every argument to RTPClientBase and adds no state of its own; both sockets stay null
    /// until Connect runs.
    /// </summary>
    public HttpTunnelRtspClient(string ip, string cameraGuid, RtspStreamType videoChannel, string path, int rtspPort, string interleaved, bool ondemand, bool hasSerial)
        : base(ip, cameraGuid, videoChannel, path, rtspPort, interleaved, ondemand, hasSerial)
    { }

    /// <summary>
    /// ќстановка видеотрансл€ции с камеры.
    /// </summary>
    /// <returns>True - успешное выполнение, False - не успешное выполнение</returns>
    public override bool Disconnect()
    {
        // The base teardown runs first, and its result is the starting value that a failed socket
        // close can only lower to false.
        bool res = base.Disconnect();

        // Each socket is closed in its own try block, so an exception while closing the GET
        // connection does not stop the POST connection from being closed.
        try
        {
            if (_recieveTcpClient != null)
            {
                // ƒело в том, что есть ситуаци€, при которых сокет залипает.
                _recieveTcpClient.SendTimeout = 1;
                // Timeouts of 1 ms are set before Close so that a socket which has stopped
                // responding cannot hold up the close.
                _recieveTcpClient.ReceiveTimeout = 1;

                _recieveTcpClient.Close();
                // Setting the field to null makes a second Disconnect skip this block, and
                // SendCommand and ReceiveResponse then return false or null instead of using a
                // closed client.
                _recieveTcpClient = null;
            }
        }
        catch (Exception err)
        {
            Logger.WriteExceptionInfo(err, "");
            // A close failure is logged and reported as false, but execution still moves on to the
            // POST connection.
            res = false;
        }

        try
        {
            if (DataSocket != null)
            {
                // Same 1 ms timeouts as on the GET connection, for the same reason.
                DataSocket.SendTimeout = 1;
                DataSocket.ReceiveTimeout = 1;

                DataSocket.Close();
                DataSocket = null;
            }
        }
        catch (Exception err)
        {
            Logger.WriteExceptionInfo(err, "");
            res = false;
        }

        // Returns true only if the base teardown succeeded and neither close threw.
        return res;
    }

    /// <summary>
    /// ¬ыполнить команду RTSP методами с использованием двух TCP-соединений с камерой.
    /// </summary>
    /// <returns>True - успешное выполнение, False - не успешное выполнение</returns>
    protected override bool Connect()
    {
        // Every failure, including exceptions from Connect, the sends and Convert.ToInt32, ends as
        // a logged false. Sockets opened before the failure stay assigned for Disconnect to close.
        try
        {
            // A new Guid is sent as x-sessioncookie on both requests, which is what pairs the GET
            // and POST connections into one tunnel.
            string guid = Guid.NewGuid().ToString("N");

            _recieveTcpClient = SocketFactory.CreateClient(UseTcpTransport, UseUdpFallback);
            // The Authorization header goes into the format string only when RawUrl or
            // AlternateUrl is non-empty. When it is left out, string.Format ignores the unused
            // seventh argument. The header value is the base64 of "RawUrl:AlternateUrl".
            string initGETHeader = string.Format(                                  
                "GET {0} {1}1\r\n" +
                "x-sessioncookie: {2}\r\n" +
                "User-Agent: {3}\r\n" +
                "Host: {4}:{5}\r\nConnection: Keep-Alive\r\n" +
                "Accept: application/x-rtsp-tunnelled\r\n" +                    
                "Pragma: no-cache\r\n" +
                "Cache-Control: no-cache\r\n" + 
                (string.IsNullOrEmpty(RawUrl) && string.IsNullOrEmpty(AlternateUrl) ? "" : "Authorization: Basic {6}\r\n") + "\r\n",
                RequestPath, ProtocolPrefix, guid, ClientInfo.UserAgent, CameraHost, _port,
                Base64.Base64Encode(string.Format("{0}:{1}", RawUrl, AlternateUrl)));

            // Both clients are created before either connects, but the POST connection is opened
            // only after the GET exchange has returned 200.
            DataSocket = SocketFactory.CreateClient(UseTcpTransport, UseUdpFallback);
            // Unlike the GET request, the POST Host header has no port.
            string initPOSTHeader = string.Format(
                "POST {0} {1}1\r\n" +
                "Content-Type: application/x-rtsp-tunnelled\r\n" +
                "x-sessioncookie: {2}\r\n" +
                "Content-Length: {3}\r\n" +
                "User-Agent: {4}\r\n" +
                "Host: {5}\r\n" +
                "Connection: Keep-Alive\r\n" +
                 "Pragma: no-cache\r\n" +
                 "Cache-Control: no-cache\r\n" +
                 (string.IsNullOrEmpty(RawUrl) && string.IsNullOrEmpty(AlternateUrl) ? "" : "Authorization: Basic {6}\r\n") + "\r\n",
                RequestPath, ProtocolPrefix, guid, "32767 ", ClientInfo.UserAgent, CameraHost, 
                Base64.Base64Encode(string.Format("{0}:{1}", RawUrl, AlternateUrl)));

            // The GET connection must be open before SendCommand with Init1, because that call
            // writes to this client's stream.
            _recieveTcpClient.Connect(CameraHost, _port);

            if (!SendCommand(initGETHeader, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            string result;
            // ReceiveResponse returns null on any read failure or when the GET client is missing,
            // and that is treated as a failed connect.
            if ((result = ReceiveResponse(ResponseTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            string status = Parser.GetFieldValue(result, ProtocolPrefix, new char[] { ' ' }, new char[] { ' ' });
            // An empty status, or any value other than 200, aborts before the POST connection is
            // opened. A non-numeric status makes Convert.ToInt32 throw, and the catch below turns
            // that into false.
            if (status == string.Empty || Convert.ToInt32(status) != 200)
            {
                return false;
            }

            DataSocket.Connect(CameraHost, _port);

            // Init2 sends this through DataSocket. No response is read for the POST, so success
            // here means only that the send succeeded.
            if (!SendCommand(initPOSTHeader, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }

            return true;
        }
        catch (Exception err)
        {
            Logger.WriteExceptionInfo(err, "");
            return false;
        }
    }

    /// <summary>
    /// ќтправка данных на камеру во врем€ установлени€ соединени€.
    /// </summary>
    /// <param name="buffer">ѕередаваемые данные.</param>        
    /// <param name="rtspCommandType">“ип установлени€ соединени€.</param>
    /// <returns>True - у спешна€ отправка данных, False - ошибка при отправке данных.</returns>
    protected override bool SendCommand(string buffer, RtspCommandType rtspCommandType)
    {
        // Exceptions from GetStream, which throws when the client is not connected, are logged and
        // reported as false.
        try
        {
            // Init1 selects the GET connection. Every other command type, including the RTSP
            // commands after setup, goes to the POST connection.
            if (rtspCommandType == RtspCommandType.Init1)
            {
                if (_recieveTcpClient != null && _recieveTcpClient.GetStream() != null)
                {
                    return RTPClientBase.SendCommand(_recieveTcpClient.GetStream(), buffer, rtspCommandType);
                }
            }
            else
            {
                if (DataSocket != null && DataSocket.GetStream() != null)
                {
                    return RTPClientBase.SendCommand(DataSocket.GetStream(), buffer, rtspCommandType);
                }
            }

            // Reached when the selected client is null, for example after Disconnect.
            return false;
        }
        catch (Exception err)
        {
            Logger.WriteExceptionInfo(err, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// ѕолучение данных с камеры во врем€ установлени€ соединени€.
    /// </summary>
    /// <param name="delayMillisenonds">“аймаут ожидани€ ответа.</param>
    /// <param name="rtspCommandType">“ип установлени€ соединени€.</param>
    /// <returns>ќтвеченна€ строка.</returns>
    protected override string ReceiveResponse(int delayMillisenonds, RtspCommandType rtspCommandType)
    {
        // The command type is passed on but does not pick the socket: responses always come from
        // the GET connection, whichever connection carried the request.
        try
        {
            if (_recieveTcpClient != null && _recieveTcpClient.GetStream() != null)
            {
                // HeaderTerminator marks where the response header ends, and delayMillisenonds
                // limits how long the read waits.
                return RTPClientBase.ReceiveCommand(_recieveTcpClient.GetStream(), HeaderTerminator, delayMillisenonds, rtspCommandType);
            }

            // Null means that no GET client exists; callers treat null as a failed read.
            return null;         
        }
        catch (Exception err)
        {
            Logger.WriteExceptionInfo(err, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// ‘ормирование команды методом OPTIONS, дл€ установлени€ соединени€.
    /// </summary>
    /// <returns>—формированна€ команда.</returns>
    protected override string BuildOptionsRequest()
    {
        // OPTIONS carries the current SessionId and, as DESCRIBE does, the Authorization of the
        // scheme the camera asked for, none while AuthType is None. Like every built command here,
        // the whole text is base64-encoded, because the tunnel carries commands as base64 inside
        // the POST body.
        string authorization = "";
        // OPTIONS has no branch for DigestWithQop, so under that scheme the authorization value
        // stays empty.
        if (AuthType == AuthenticationType.Basic)
        {
            authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(RawUrl, AlternateUrl);
        }
        else if (AuthType == AuthenticationType.DigestWithoutQop)
        {
            authorization = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.Digest.Realm, SessionInfo.Digest.Nonce, "OPTIONS", SessionInfo.Digest.Method, "");
        }
        // The request targets "*", not the stream URI. The Session line is written even before a
        // SessionId exists.
        string command = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n{3}\r\n",
            SessionInfo.CSeq++,
            ClientInfo.UserAgent,
            SessionInfo.SessionId,
            AuthType == AuthenticationType.None ? "" : "Authorization: " + authorization + "\r\n");
        return Base64.Base64Encode(command);
    }

    /// <summary>
    /// ѕарсинг результата, метода OPTIONS.
    /// </summary>
    /// <param name="result">—троковый результат. </param>
    /// <returns>True - успешное выполнение, False - не успешное выполнение.</returns>
    protected override bool IsOptionsResponseOk(string result)
    {       
        string statusCode = Parser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // An empty status, or anything but 200, means failure. Convert.ToInt32 throws on a
        // non-numeric value, and this method does not catch that.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// ‘ормирование команды методом DESCRIBE, дл€ установлени€ соединени€.
    /// </summary>
    /// <returns>—формированна€ команда.</returns>
    protected override string BuildDescribeRequest()
    {
        string command = "";
        // With no scheme chosen yet, DESCRIBE has no Authorization header at all. This is the
        // request whose 401 reply lets ParseDescribeResponse pick a scheme.
        if (AuthType == AuthenticationType.None)
        {
            command = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
                CameraHost,
                RequestPath,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent);
        }
        else
        {
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(RawUrl, AlternateUrl);               
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The method name passed here is "DESCRIBE", so the digest is computed for this
                // request specifically. Each other builder passes its own method name.
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.Digest.Realm, SessionInfo.Digest.Nonce, "DESCRIBE", SessionInfo.Digest.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }

            command = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",                
                CameraHost,
                RequestPath,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                authorization);
        }

        // Base64-encoded in the same way as OPTIONS, for sending through the tunnel.
        return Base64.Base64Encode(command);
    }

    /// <summary>
    /// ѕарсинг результата, метода DESCRIBE.
    /// </summary>
    /// <param name="result">—троковый результат. </param>
    /// <returns>True - успешное выполнение, False - не успешное выполнение.</returns>
    protected override bool ParseDescribeResponse(string result)
    {
        string statusCode = Parser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 is handled before the general status check so that the challenge text can be
        // examined for the scheme the camera wants.
        if (statusCode != "" && Convert.ToInt32(statusCode) == 401)
        {
            // Basic is checked first, so a challenge that mentions both "Basic" and "Digest"
            // selects Basic.
            if (result.Contains("Basic"))
            {
                AuthType = AuthenticationType.Basic;
            }
            else if (result.Contains("Digest") && !result.Contains("qop"))
            {
                AuthType = AuthenticationType.DigestWithoutQop;
                // Only digest without qop keeps the challenge; its realm and nonce are what the
                // later builders feed into EncodeDigest. The URI given is the same one DESCRIBE
                // requests.
                SessionInfo.Digest = new DigestChallenge6(result, "rtsp://" + CameraHost + RequestPath);
            }
            else if (result.Contains("Digest") && result.Contains("qop"))
            {
                AuthType = AuthenticationType.DigestWithQop;
            }
            // Returns false in every 401 case, even after a scheme has been recorded. The new
            // AuthType affects only requests built after this call.
            return false;
        }

        // Any status other than 200, or a missing status, is a failure.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// ‘ормирование команды методом SETUP, дл€ установлени€ соединени€.
    /// </summary>
    /// <returns>—формированна€ команда.</returns>
    protected override string BuildSetupRequest()
    {
        string command = "";
        string uri = SessionInfo.Uri;

        if (AuthType == AuthenticationType.None)
        {
            command = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.DirectUri == "" ? uri + ((uri.Substring(uri.Length - 1) == "/") ? SessionInfo.TrackID : "/" + SessionInfo.TrackID) : SessionInfo.DirectUri, 
                SessionInfo.CSeq++,
                ClientInfo.UserAgent);
        }
        else
        {
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(RawUrl, AlternateUrl);               
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.Digest.Realm, SessionInfo.Digest.Nonce, "SETUP", SessionInfo.Digest.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }

            // Same target choice as in the unauthenticated branch. The transport requests RTP
            // interleaved on TCP, which matches a tunnel that has no UDP path.
            command = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                    SessionInfo.DirectUri == "" ? uri + ((uri.Substring(uri.Length - 1) == "/") ? SessionInfo.TrackID : "/" + SessionInfo.TrackID) : SessionInfo.DirectUri, 
                    SessionInfo.CSeq++,
                    ClientInfo.UserAgent,
                    authorization);
        }

        // Encoded for sending through the tunnel in the same way as the other commands.
        return Base64.Base64Encode(command);
    }

    /// <summary>
    /// ѕарсинг результата, метода SETUP.
    /// </summary>
    /// <param name="result">—троковый результат.</param>
    /// <returns>True - успешное выполнение, False - не успешное выполнение.</returns>
    protected override bool IsSetupResponseOk(string result)
    {
        string statusCode = Parser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Only a status of exactly 200 accepts the SETUP.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// ‘ормирование команды методом SETUP, дл€ установлени€ соединени€(ONVIF).
    /// </summary>
    /// <returns>—формированна€ команда.</returns>
    protected override string BuildSessionSetupRequest()
    {
        string uri = SessionInfo.Uri;
        string command = "";

        if (AuthType == AuthenticationType.None)
        {
            // This SETUP differs from BuildSetupRequest in three ways: it uses the Onvif URI and
            // track fields, it applies the same single "/" joining rule to them, and it sends the
            // existing SessionId so the camera adds this track to the current session.
            command = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.OnvifDirectUri == "" ? uri + ((uri.Substring(uri.Length - 1) == "/") ? SessionInfo.OnvifTrackID : "/" + SessionInfo.OnvifTrackID) : SessionInfo.OnvifDirectUri, 
                SessionInfo.CSeq++,
                SessionInfo.SessionId,
                ClientInfo.UserAgent);
        }
        else
        {
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(RawUrl, AlternateUrl);                
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed with the method name "SETUP", as in the first SETUP, and
                // uses the same stored challenge.
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.Digest.Realm, SessionInfo.Digest.Nonce, "SETUP", SessionInfo.Digest.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }

            // This has the same layout as the unauthenticated branch, with the Authorization
            // header placed between User-Agent and Transport.
            command = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
                SessionInfo.OnvifDirectUri == "" ? uri + ((uri.Substring(uri.Length - 1) == "/") ? SessionInfo.OnvifTrackID : "/" + SessionInfo.OnvifTrackID) : SessionInfo.OnvifDirectUri, 
                SessionInfo.CSeq++,
                SessionInfo.SessionId,
                ClientInfo.UserAgent,
                authorization);
        }

        // Each call advances CSeq and returns base64 text, as the other builders do.
        return Base64.Base64Encode(command);
    }

    /// <summary>
    /// ѕарсинг результата, метода SETUP.
    /// </summary>
    /// <param name="result">—троковый результат.</param>
    /// <returns>True - успешное выполнение, False - не успешное выполнение.</returns>
    protected override bool IsSessionSetupResponseOk(string result)
    {
        string statusCode = Parser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // The accept rule is the same as for the first SETUP: a status of exactly 200.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// ‘ормирование команды методом PLAY, дл€ установлени€ соединени€.
    /// </summary>
    /// <returns>—формированна€ команда.</returns>
    protected override string BuildPlayRequest()
    {
        string command = "";
        if (AuthType == AuthenticationType.None)
        {
            // PLAY targets the base Uri, not a track URI. The range "npt=0.000-" asks for playback
            // from the start with no end, and the Session header ties the request to the session
            // set up by SETUP.
            command = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n",                
                SessionInfo.Uri,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                SessionInfo.SessionId);
        }
        else
        {
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(RawUrl, AlternateUrl);                
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed with the method name "PLAY"; the realm and nonce come
                // from the challenge stored during DESCRIBE.
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.Digest.Realm, SessionInfo.Digest.Nonce, "PLAY", SessionInfo.Digest.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }

            // Same fields as the unauthenticated PLAY, with the Authorization header placed before
            // Session.
            command = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
                SessionInfo.Uri,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                authorization,
                SessionInfo.SessionId);
        }
        // Base64-encoded like the other commands, for the POST side of the tunnel.
        return Base64.Base64Encode(command);
    }

    /// <summary>
    /// ѕарсинг результата, метода PLAY.
    /// </summary>
    /// <param name="result">—троковый результат.</param>
    /// <returns>True - успешное выполнение, False - не успешное выполнение.</returns>
    protected override bool IsPlayResponseOk(string result)
    {
        string statusCode = Parser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Playback is accepted only with a status of exactly 200.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    ///  ‘ормирование команды методом TEARDOWN, дл€ разрыва соединени€.
    /// </summary>
    /// <returns>—формированна€ команда.</returns>
    protected override string BuildTeardownRequest()
    {
        string command = "";
        if (AuthType == AuthenticationType.None)
        {
            // TEARDOWN targets the base Uri and the current SessionId. Like every builder, it
            // still advances CSeq.
            command = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
                SessionInfo.Uri,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                SessionInfo.SessionId);
        }
        else
        {
            string authorization = "";
            if (AuthType == AuthenticationType.Basic)
            {
                authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(RawUrl, AlternateUrl);                
            }
            else if (AuthType == AuthenticationType.DigestWithoutQop)
            {
                // The digest is computed with the method name "TEARDOWN", from the challenge
                // recorded during DESCRIBE.
                authorization = "Digest " + BasicAuthEncoder.EncodeDigest(RawUrl, AlternateUrl, SessionInfo.Digest.Realm, SessionInfo.Digest.Nonce, "TEARDOWN", SessionInfo.Digest.Method, "");
            }
            else if (AuthType == AuthenticationType.DigestWithQop)
            {
                authorization = "";
            }

            command = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",                
                SessionInfo.Uri,
                SessionInfo.CSeq++,
                ClientInfo.UserAgent,
                authorization,
                SessionInfo.SessionId);
        }
        // The same base64 encoding is applied to the teardown request.
        return Base64.Base64Encode(command);
    }

    /// <summary>
    /// ѕарсинг результата, метода TEARDOWN.
    /// </summary>
    /// <param name="result">—троковый результат.</param>
    /// <returns>True - успешное выполнение, False - не успешное выполнение.</returns>
    protected override bool IsTeardownResponseOk(string result)
    {
        string statusCode = Parser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Even the teardown reply has to carry a status of exactly 200 to count as success.
        if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200)
        {
            return false;
        }
        return true;
    }
}
