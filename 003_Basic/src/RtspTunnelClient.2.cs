/*
 * Runs the RTSP control sequence through an HTTP tunnel to a camera. A GET connection is opened
 * first, and every response and the media stream are read from it. Commands go on a second POST
 * connection that shares the GET's x-sessioncookie. When StreamInfo.UseGetPostMethod is true, each
 * command instead travels on its own short-lived connection with its own POST header.
 * ConnectSocket starts the sequence through SendTunnelGetRequest, which answers a 401 by choosing
 * an authentication type and calling itself again. The RTSP request builders take the next
 * StreamInfo.CSeq and add an Authorization header once AuthType is known, and the validators
 * accept only status 200.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Gardalor.IpDevices.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;


public class RtspTunnelClient : RtspClientBase
{
    /// <summary>
    /// Opened by the HTTP GET. CameraReadStream, MetadataStream, ReceiveResponse and Init1 commands
    /// all use this connection.
    /// </summary>
    protected TcpClient GetConnection;
    /// <summary>
    /// Created on every GET attempt, but connected only after the GET returns 200 and only when
    /// UseGetPostMethod is false. In that mode, SendCommand writes every command except Init1 here.
    /// </summary>
    protected TcpClient PostConnection;

    /// <summary>
    ///     Чтение потока с камеры.
    /// </summary>
    public override Stream CameraReadStream
    {
        get { return GetConnection.GetStream(); }
    }

    /// <summary>
    ///     Запись потока в камеру.
    /// </summary>
    public override Stream VideoStream
    {
        get
        {
            // In GET/POST mode the POST connection is never connected, because the connect at the
            // end of SendTunnelGetRequest is skipped, so the GET connection's stream is returned
            // instead.
            if (StreamInfo.UseGetPostMethod)
                return GetConnection.GetStream();
            else
                return PostConnection.GetStream();
        }
    }

    public override Stream MetadataStream
    {
        get { return CameraReadStream; }
    }

    /// <summary>
    /// The GET request line appends "1" to this, giving "HTTP/1.1". The same prefix is passed to
    /// ResponseParser.ParseString when reading HTTP replies, and the value it returns is compared
    /// with 401 and 200.
    /// </summary>
    protected string ProtocolVersion = "HTTP/1.";

    public RtspTunnelClient(RtspStreamSettings settings) : base(settings)
    {
        StreamInfo.NeedsPingBeforeReconnect = true;
    }

    /// <summary>
    ///     Закрывает потоки ввода и вывода данных.
    /// </summary>
    /// <returns>Возвращает true, если закрытие прошло успешно.</returns>
    public override bool StopStreaming()
    {
        // The base class stops first. Each connection is then closed in its own try block, so a
        // failure on the GET connection still lets the POST connection close; any exception turns
        // the result to false.
        bool result = base.StopStreaming();
        try
        {
            if (GetConnection != null)
            {
                // Send and receive timeouts of 1 millisecond are set just before Close.
                GetConnection.SendTimeout = 1;
                GetConnection.ReceiveTimeout = 1;
                GetConnection.Close();
                // Nulling the field makes the null checks in SendCommand, ReceiveResponse and
                // SendTunnelGetRequest see the connection as gone.
                GetConnection = null;
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogWarning(ex, "");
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
            ErrorLogger.LogWarning(ex, "");
            result = false;
        }

        return result;
    }

    protected bool SendTunnelGetRequest(string authorization)
    {
        try
        {
            string getCommand, commandWithAuth, resultString;
            // A fresh session cookie is drawn on every attempt, including each retry after a 401.
            // The POST request built later therefore carries the same cookie as the GET that
            // finally succeeded.
            StreamInfo.SessionId =
                RandomSeedProvider.GetNext()
                    .ToString(CultureInfo.InvariantCulture);


            // Any earlier pair of connections is closed and both are recreated, so a retry always
            // starts on new sockets.
            if (GetConnection != null)
                GetConnection.Close();
            if (PostConnection != null)
                PostConnection.Close();

            GetConnection = SocketFactory.CreateTcpClient(NarrowBandwidth, Ipv6Enabled);
            PostConnection = SocketFactory.CreateTcpClient(NarrowBandwidth, Ipv6Enabled);
            GetConnection.Connect(Host, Port);

            // The header is "GET path HTTP/1.1" with the session cookie and the tunnelled content
            // type. Argument {5} is either empty or a complete "Authorization: ...\r\n" line, and
            // the trailing "\r\n" after it ends the header block.
            getCommand = String.Format(
                "GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n{5}\r\n",
                Path, ProtocolVersion, StreamInfo.SessionId, StreamInfo.StreamUrl, Host, String.IsNullOrEmpty(authorization) ? String.Empty : "Authorization: " + authorization + "\r\n");


            if (!SendCommand(getCommand, RtspCommandType.Init1))
            {
                ErrorLogger.LogCritical("Неудача при посылке GET-запроса камере.");
                return false;
            }

            resultString = ReceiveResponse(RequestTimeout, RtspCommandType.Init1);

            if (resultString == null)
            {
                ErrorLogger.LogCritical("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            string buf = ResponseParser.ParseString(resultString, ProtocolVersion, new[] { ' ' }, new[] { ' ' });
            // A status text that is not numeric makes Convert.ToInt32 throw. The outer catch logs
            // this and returns false.
            if (buf != "" && Convert.ToInt32(buf) == 401)
            {
                // Authentication can only move forward. Basic is chosen only from Unknown, and
                // Digest is chosen from Unknown or Basic. A 401 while already on Digest, or one
                // that mentions neither scheme, throws UnauthorizedException. The catch below
                // turns that into a logged false, which limits the retries. For example, a first
                // 401 naming Basic sets Basic, a second naming Digest sets Digest, and a third
                // ends the attempt.
                if (resultString.Contains("Basic") && AuthType == AuthenticationType.Unknown)
                {
                    AuthType = AuthenticationType.Basic;
                }
                else if (resultString.Contains("Digest") &&
                         (AuthType == AuthenticationType.Unknown ||
                          AuthType == AuthenticationType.Basic))
                {
                    AuthType = resultString.Contains("qop")
                        ? AuthenticationType.DigestAuthQop
                        : AuthenticationType.DigestNoneQop;
                    // The challenge text is parsed with Path as both URI arguments. The digest
                    // lines below read Realm, Nonce, Method and Uri from it.
                    StreamInfo.InitDigestData = new DigestAuthState(resultString, Path,
                        Path);
                }
                else
                {
                    throw new UnauthorizedException();
                }

                // The retry header is computed for method "GET". In the qop case the prefix ++
                // raises NonceCount before it is used, so a stored count of 0 sends 1.
                if (AuthType == AuthenticationType.Basic)
                    authorization = "Basic " +
                                    AuthHeaderBuilder.GetBasicAuth(Login, Password);
                else if (AuthType == AuthenticationType.DigestNoneQop)
                    authorization = String.Format("Digest {0}",
                        AuthHeaderBuilder.GetDigestAuth(
                            Login,
                            Password,
                            StreamInfo.InitDigestData.Realm,
                            StreamInfo.InitDigestData.Nonce,
                            "GET",
                            StreamInfo.InitDigestData.Method,

                            StreamInfo.InitDigestData.Uri));
                else if (AuthType == AuthenticationType.DigestAuthQop)
                    authorization =
                        String.Format(
                            "Digest {0}",
                            AuthHeaderBuilder.GetDigestAuthWithQop(
                                Login,
                                Password,
                                StreamInfo.InitDigestData.Realm,
                                StreamInfo.InitDigestData.Nonce,
                                ++StreamInfo.InitDigestData.NonceCount,
                                StreamInfo.InitDigestData.ClientNonce,
                                StreamInfo.InitDigestData.Qop,
                                "GET",
                                StreamInfo.InitDigestData.Method,
                                StreamInfo.InitDigestData.Uri));
                // The recursive call reopens both connections and draws a new session cookie, and
                // its result is returned as this call's result.
                return SendTunnelGetRequest(authorization);
            }

            // Any status other than 200 or 401, or an empty status, fails without retrying.
            if (buf == String.Empty || Convert.ToInt32(buf) != 200)
            {
                return false;
            }

            if (StreamInfo.UseGetPostMethod == false)
            {
                // A bufferSize of 0 makes the POST declare Content-Length 32767. It uses whatever
                // AuthType the GET ended with, and in the qop case this consumes another
                // NonceCount.
                commandWithAuth = BuildTunnelPostRequest(AuthType, StreamInfo, 0);
                PostConnection.Connect(Host, Port);
                // Because the type is Init2 and UseGetPostMethod is false here, SendCommand writes
                // this to PostConnection.
                if (!SendCommand(commandWithAuth, RtspCommandType.Init2))
                {
                    ErrorLogger.LogCritical("Неудача при посылке POST-запроса камере.");
                    return false;
                }
            }
        }
        catch (Exception e)
        {
            ErrorLogger.LogWarning(e, "");
            return false;
        }

        return true;
    }

    protected override bool ConnectSocket()
    {
        // The first GET always goes out with no Authorization header, even if AuthType was set by
        // an earlier session. A 401 reply then supplies the header.
        return SendTunnelGetRequest(String.Empty);
    }

    /// <summary>
    /// Static, so the caller passes the settings explicitly. The instance code passes StreamInfo.
    /// In the DigestAuthQop case it changes settings by raising InitDigestData.NonceCount.
    /// </summary>
    public static string BuildTunnelPostRequest(AuthenticationType authenticationType, MediaDescriptionFilter settings,
        int bufferSize = 0)
    {
        var username = settings.UserName;
        var userPassword = settings.UserPassword;
        // Zero means no length was given. It becomes 32767, so the server treats the POST body as
        // open for a long command stream.
        if (bufferSize == 0)
            bufferSize = 32767;

        string authorization = String.Empty;
        if (authenticationType == AuthenticationType.Basic)
        {
            authorization = "Basic " + AuthHeaderBuilder.GetBasicAuth(username, userPassword);
        }
        else if (authenticationType == AuthenticationType.DigestNoneQop)
        {
            authorization = "Digest " + AuthHeaderBuilder.GetDigestAuth(
                username,
                userPassword,
                settings.InitDigestData.Realm,
                settings.InitDigestData.Nonce,
                "POST",
                settings.InitDigestData.Method,
                settings.InitDigestData.Uri);
        }
        else if (authenticationType == AuthenticationType.DigestAuthQop)
        {
            authorization = "Digest " + AuthHeaderBuilder.GetDigestAuthWithQop(
                username,
                userPassword,
                settings.InitDigestData.Realm,
                settings.InitDigestData.Nonce,
                ++settings.InitDigestData.NonceCount,
                settings.InitDigestData.ClientNonce,
                settings.InitDigestData.Qop,
                "POST",
                settings.InitDigestData.Method,
                settings.InitDigestData.Uri);
        }

        string commandWithAuth =
            String.Format(
                "POST {0} HTTP/1.1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: {1}\r\nContent-Length: {2}\r\nUser-Agent: {3}\r\nHost: {4}\r\nConnection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n",
                settings.Path, settings.SessionId, bufferSize.ToString(), settings.StreamUrl,
                settings.Host);

        // The header is added for every type other than Unknown. For Unknown, authorization stays
        // empty and no line is written.
        if (authenticationType != AuthenticationType.Unknown)
            commandWithAuth += String.Format("Authorization: {0}\r\n", authorization);

        // The blank line ends the HTTP header, so whatever is written next on the connection is
        // read as body.
        commandWithAuth += "\r\n";

        return commandWithAuth;
    }

    /// <summary>
    /// Used when UseGetPostMethod is true. It sends one command on a new connection: first a POST
    /// header whose Content-Length is the command's UTF-8 byte count, then the command itself. For
    /// an 80-byte command, the header says Content-Length: 80. The using block disposes the client
    /// on every return path.
    /// </summary>
    private bool ConnectNotCama(string commandWithAuth, RtspCommandType rtspCommandType)
    {
        using (TcpClient client = SocketFactory.CreateTcpClient(NarrowBandwidth, Ipv6Enabled))
        {
            client.Connect(Host, Port);

            string postCommand = BuildTunnelPostRequest(AuthType, StreamInfo,
                UTF8Encoding.UTF8.GetBytes(commandWithAuth).Length);
            // The header is sent with RtspCommandType.None, and only the body is sent with the
            // caller's command type.
            if (!SendRequest(client.GetStream(), postCommand, RtspCommandType.None))
            {
                ErrorLogger.LogCritical("Неудача при посылке POST-запроса камере.");
                return false;
            }

            if (!SendRequest(client.GetStream(), commandWithAuth, rtspCommandType))
            {
                ErrorLogger.LogCritical("Неудача при посылке POST-запроса камере.");
                return false;
            }

            string buf;
            // The reply to this POST is read from the same short-lived connection with a buffer
            // size of 200. Only an HTTP 200 counts as success.
            if ((buf = ReadResponse(client.GetStream(), HeaderTerminator, 200, rtspCommandType)) == null)
            {
                ErrorLogger.LogCritical("Ошибка при чтении ответа на POST-запрос.");
                return false;
            }

            buf = ResponseParser.ParseString(buf, ProtocolVersion, new[] { ' ' }, new[] { ' ' });
            if (buf == String.Empty || Convert.ToInt32(buf) != 200)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    ///     Отправляет на камеру запрос.
    /// </summary>
    /// <param name="command">Запрос в формате RTSP.</param>
    /// <param name="commandType">Вид отправляемой команды.</param>
    /// <returns>Возвращает true, если запрос отправлен успешно.</returns>
    protected override bool SendCommand(string command, RtspCommandType commandType)
    {
        try
        {
            // Init1 is the tunnel GET and always goes on GetConnection. Other commands go on
            // PostConnection in two-connection mode, and otherwise through ConnectNotCama. A
            // missing connection yields false, and exceptions are logged and yield false.
            if (commandType == RtspCommandType.Init1)
            {
                if (GetConnection != null && GetConnection.GetStream() != null)
                    return SendRequest(GetConnection.GetStream(), command, commandType);
            }
            else if (StreamInfo.UseGetPostMethod == false)
            {
                if (PostConnection != null && PostConnection.GetStream() != null)
                    return SendRequest(PostConnection.GetStream(), command, commandType);
            }
            else
            {
                return ConnectNotCama(command, commandType);
            }

            return false;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogWarning(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int bufferSize, RtspCommandType rtspCommandType)
    {
        try
        {
            // Every response is read from the GET connection, whichever path the command took.
            if (GetConnection != null && GetConnection.GetStream() != null)
            {
                return ReadResponse(GetConnection.GetStream(), HeaderTerminator, bufferSize, rtspCommandType);
            }

            return null;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogWarning(ex,
                "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override string GetOptionsRequest()
    {
        // The post-increment puts the current CSeq into the header and moves StreamInfo.CSeq
        // forward. Each built request uses up a number even if it is never sent.
        string result = String.Format(
            "OPTIONS rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\n", Host,
            Path, StreamInfo.CSeq++, StreamInfo.StreamUrl);
        if (AuthType != AuthenticationType.Unknown)
        {
            // The header is built by BuildAuthorizationHeader for this RTSP method name, using the
            // AuthType chosen earlier.
            string authorization = BuildAuthorizationHeader("OPTIONS");
            result += String.Format("Authorization: {0}\r\n", authorization);
        }

        result += "\r\n";

        // The finished request is passed through Base64Decoder.GetAnsiEncoding before it is
        // returned to the caller that sends it.
        return Base64Decoder.GetAnsiEncoding(result);
    }

    protected override string GetDescribeRequest()
    {
        string result = String.Format(
            "DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n",
            Host, Path, StreamInfo.CSeq++, StreamInfo.StreamUrl);
        if (AuthType != AuthenticationType.Unknown)
        {
            string authorization = BuildAuthorizationHeader("DESCRIBE");
            result += String.Format("Authorization: {0}\r\n", authorization);
        }

        result += "\r\n";

        return Base64Decoder.GetAnsiEncoding(result);
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        string buf = ResponseParser.ParseString(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (buf != "" && Convert.ToInt32(buf) == 401)
        {
            if (response.Contains("Basic"))
                AuthType = AuthenticationType.Basic;

            else if (response.Contains("Digest"))
            {
                AuthType = response.Contains("qop")
                    ? AuthenticationType.DigestAuthQop
                    : AuthenticationType.DigestNoneQop;
                StreamInfo.InitDigestData = new DigestAuthState(response,
                    "rtsp://" + Host + Path,
                    "rtsp://" + Host + Path);
            }

            return false;
        }

        // Convert.ToInt32 on a null status returns 0, which fails the 200 test. A non-numeric
        // status throws, and this method does not catch it.
        if (buf == String.Empty || Convert.ToInt32(buf) != 200)
        {
            return false;
        }

        return true;
    }

    protected override string GetSetupVideoRequest()
    {
        // По стандарту URL архива и URL видео-трека в дескрипции должны начинаться со слеша.
        string result = StreamInfo.DummyUrl;
        var lengthResult = result.Length;
        result = (StreamInfo.VideoControlString == ""
            ? result + (result.Substring(lengthResult - 1) == "/"
                ? StreamInfo.FirstMediaString
                : "/" + StreamInfo.FirstMediaString)
            : StreamInfo.VideoControlString);

        // The video track takes interleaved channels 0-1 on the TCP stream and has no Session
        // header, since it is the first SETUP.
        string query = String.Format(
            "SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n",
            result, StreamInfo.CSeq++, StreamInfo.StreamUrl);
        if (AuthType != AuthenticationType.Unknown)
        {
            string authorization = BuildAuthorizationHeader("SETUP");
            query += String.Format("Authorization: {0}\r\n", authorization);
        }

        query += "\r\n";

        return Base64Decoder.GetAnsiEncoding(query);
    }

    protected override bool ValidateSetupVideoResponse(string response)
    {
        string buf = ResponseParser.ParseString(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        // Only a numeric status of exactly 200 is accepted, and anything else returns false.
        if (buf == String.Empty || Convert.ToInt32(buf) != 200)
        {
            return false;
        }

        return true;
    }

    protected override string GetSetupMetadataRequest()
    {
        //по стандарту URL архива и URL видео-трека в дескрипции должны начинаться со слеша
        string result = StreamInfo.DummyUrl;
        var lengthResult = result.Length;
        // The same slash-joining rule as the video SETUP, using MetadataControlString and
        // MetadataMediaString.
        result = StreamInfo.MetadataControlString == ""
            ? result + (result.Substring(lengthResult - 1) == "/"
                ? StreamInfo.MetadataMediaString
                : "/" + StreamInfo.MetadataMediaString)
            : StreamInfo.MetadataControlString;

        // Metadata uses interleaved channels 2-3 and carries the Session value stored in
        // StreamInfo.SessionDescription.
        string query = String.Format(
            "SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n",
            result, StreamInfo.CSeq++, StreamInfo.SessionDescription, StreamInfo.StreamUrl);
        if (AuthType != AuthenticationType.Unknown)
        {
            string authorization = BuildAuthorizationHeader("SETUP");
            query += String.Format("Authorization: {0}\r\n", authorization);
        }
       
        query += "\r\n";

        return Base64Decoder.GetAnsiEncoding(query);
    }

    protected override bool ValidateSetupMetadataResponse(string response)
    {
        // Same status check as the video SETUP: only 200 passes.
        string buf = ResponseParser.ParseString(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (buf == String.Empty || Convert.ToInt32(buf) != 200)
        {
            return false;
        }

        return true;
    }

    protected override string GetSetupAudioRequest()
    {
        //по стандарту URL архива и URL видео-трека в дескрипции должны начинаться со слеша
        string result = StreamInfo.DummyUrl;
        var lengthResult = result.Length;
        // The same slash-joining rule, applied to AudioControlString and LastMediaString.
        result = StreamInfo.AudioControlString == ""
            ? result + (result.Substring(lengthResult - 1) == "/"
                ? StreamInfo.LastMediaString
                : "/" + StreamInfo.LastMediaString)
            : StreamInfo.AudioControlString;

        // Audio takes interleaved channels 4-5 and sends the Session value like the metadata
        // SETUP.
        string query = String.Format(
            "SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n", result, StreamInfo.CSeq++,
            StreamInfo.SessionDescription, StreamInfo.StreamUrl);
        if (AuthType != AuthenticationType.Unknown)
        {
            string authorization = BuildAuthorizationHeader("SETUP");
            query += String.Format("Authorization: {0}\r\n", authorization);
        }

        query += "\r\n";
        return Base64Decoder.GetAnsiEncoding(query);
    }

    protected override bool ValidateSetupAudioResponse(string response)
    {
        // Only a status of 200 accepts the audio SETUP.
        string buf = ResponseParser.ParseString(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (buf == String.Empty || Convert.ToInt32(buf) != 200)
        {
            return false;
        }

        return true;
    }

    protected override string GetPlayRequest()
    {
        // PLAY targets DummyUrl itself rather than a track URL. Range npt=0.000- asks for playback
        // from the start with no end.
        string query = String.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nRange: npt=0.000-\r\nSession: {3}\r\n",
            StreamInfo.DummyUrl, StreamInfo.CSeq++, StreamInfo.StreamUrl, StreamInfo.SessionDescription);

        if (AuthType != AuthenticationType.Unknown)
        {
            string authorization = BuildAuthorizationHeader("PLAY");
            query += String.Format("Authorization: {0}\r\n", authorization);
        }
        
        query += "\r\n";

        return Base64Decoder.GetAnsiEncoding(query);
    }

    protected override bool ValidatePlayResponse(string response)
    {
        // A PLAY reply other than 200 returns false.
        string buf = ResponseParser.ParseString(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (buf == String.Empty || Convert.ToInt32(buf) != 200)
        {
            return false;
        }

        return true;
    }

    protected override string GetTeardownRequest()
    {
        // TEARDOWN uses the same DummyUrl and Session as PLAY and still takes the next CSeq.
        string result = String.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n",
            StreamInfo.DummyUrl, StreamInfo.CSeq++, StreamInfo.StreamUrl, StreamInfo.SessionDescription);
        if (AuthType != AuthenticationType.Unknown)
        {
            string authorization = BuildAuthorizationHeader("TEARDOWN");
            result += String.Format("Authorization: {0}\r\n", authorization);
        }

        result += "\r\n";

        return Base64Decoder.GetAnsiEncoding(result);
    }

    protected override bool ValidateTeardownResponse(string response)
    {
        // A TEARDOWN reply counts as successful only with status 200.
        string buf = ResponseParser.ParseString(response, "RTSP/1.0", new[] { ' ' }, new[] { ' ' });
        if (buf == String.Empty || Convert.ToInt32(buf) != 200)
        {
            return false;
        }

        return true;
    }
}
