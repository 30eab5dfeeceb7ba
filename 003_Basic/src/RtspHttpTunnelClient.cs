/*
 * Connects to an RTSP camera by HTTP tunnelling over two TCP connections. One is a GET connection,
 * from which ReceiveResponse reads responses and which carries video and metadata; the other is a
 * POST connection that carries RTSP requests, base64-encoded by the Build overrides. OpenSession
 * performs the GET handshake, retrying once with credentials after a 401, and then opens a
 * persistent POST unless UseRtspTcp is set, in which case SendPostCommand opens a fresh POST
 * connection per command. The random x-sessioncookie in StreamInfo.SessionInfo pairs the
 * connections, and Teardown closes both after the base teardown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

/// <summary>
/// Реализует подключение к RTSP-камере по HTTP-Tunnelling протоколу
/// </summary>
public class RtspHttpTunnelClient : RtspConnectionBase
{
    /// <summary>
    /// The GET connection's stream: the Init1 handshake is written here and every ReceiveResponse
    /// call reads from it.
    /// </summary>
    protected Stream ControlStream;
    /// <summary>
    /// The persistent POST stream; it is opened only when UseRtspTcp is false, and then carries
    /// commands and audio.
    /// </summary>
    protected Stream DataStream;

    protected TcpClient ControlClient;
    protected TcpClient DataClient;
    /// <summary>
    /// Version prefix without its last digit: the GET line appends "1" to make HTTP/1.1, and status
    /// parsing looks for this prefix, which both HTTP/1.0 and HTTP/1.1 status lines contain.
    /// </summary>
    protected string HttpVersion = "HTTP/1.";

    public RtspHttpTunnelClient(RtspStreamSettings settings)
        : base(settings)
    {
        StreamInfo.IsMetadataEnabled = true;
    }

    public override Stream VideoStream
    {
        get { return ControlStream; }
    }

    public override Stream MetadataStream
    {
        get { return ControlStream; }
    }

    /// <summary>
    /// With UseRtspTcp there is no persistent POST stream, so audio comes from the GET stream like
    /// video.
    /// </summary>
    public override Stream AudioStream
    {
        get
        {
            if (!StreamInfo.UseRtspTcp)
                return DataStream;
            else
                return ControlStream;
        }
    }

    protected override string HostAddress
    {
        get
        {
            return
                Host +
                MediaPath;
        }
    }

    protected override string ProtocolName
    {
        get { return "HTTP"; }
    }

    /// <summary>
    /// Runs the base teardown while the streams are still open, then closes each connection in its
    /// own try block so a failure on the GET side does not skip the POST side; any failure makes
    /// the result false.
    /// </summary>
    public override bool Teardown()
    {
        var result = base.Teardown();

        try
        {
            if (ControlClient != null)
            {
                // The 1 ms timeouts limit how long any further blocking send or receive on this
                // socket can wait while it is being closed.
                ControlClient.SendTimeout = 1;
                ControlClient.ReceiveTimeout = 1;
                ControlStream?.Dispose();
                ControlClient.Close();
                ControlClient = null;
            }
        }
        catch (Exception ex)
        {
            LogFacade.
                LogDebugException(ex, "Error while closing RTSP HTTP-GET Client");
            result = false;
        }

        try
        {
            if (DataClient != null)
            {
                DataClient.SendTimeout = 1;
                DataClient.ReceiveTimeout = 1;
                DataStream?.Dispose();
                DataClient.Close();
                DataClient = null;
            }
        }
        catch (Exception ex)
        {
            LogFacade.
                LogDebugException(ex, "Error while closing RTSP HTTP-POST Client");
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Формирует строку POST-запроса
    /// </summary>
    public static string BuildPostRequest(
        Basic.Protocols.RtspRtp.Rtsp.AuthenticationType authType,
        SdpTrackParser streamInfo, int contentLength = 0)
    {
        // Credentials come from the parser's ContentBase as user name and AuthorizationHeader as
        // password, not from this connection's Login and Password.
        string userName = streamInfo.ContentBase;
        string password = streamInfo.AuthorizationHeader;
        // implicitly use max 32kb now
        if (contentLength == 0) contentLength = 32767;

        string authorization = string.Empty;
        if (authType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic)
        {
            authorization = "Basic " + AuthenticationHelper.
                ComputeBasicAuthToken(userName, password);
        }
        else if (authType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestNoneQop)
        {
            authorization = "Digest " + AuthenticationHelper.
                BuildDigestAuthorization(
                    userName,
                    password,
                    streamInfo.Challenge.Realm,
                    streamInfo.Challenge.Nonce,
                    "POST",
                    streamInfo.Challenge.UserName,
                    "");
        }
        else if (authType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestAuthQop)
        {
            // The pre-increment advances the shared Challenge.NonceCount, so successive qop
            // headers use counts 1, 2, 3 and so on; the GET retry in OpenSession advances the same
            // counter.
            authorization = "Digest " + AuthenticationHelper.
                BuildDigestAuthorizationWithQop(
                    userName,
                    password,
                    streamInfo.Challenge.Realm,
                    streamInfo.Challenge.Nonce,
                    ++streamInfo.Challenge.NonceCount,
                    streamInfo.Challenge.ClientNonce,
                    streamInfo.Challenge.Qop,
                    "POST",
                    streamInfo.Challenge.UserName,
                    "");
        }

        // The request path comes from VideoCodecLine, the cookie from SessionInfo, User-Agent from
        // ServerName and Host from SessionName; the cookie matches the one sent on the GET, which
        // pairs the two connections.
        var request = string.Format("POST {0} HTTP/1.1\r\n", streamInfo.VideoCodecLine) +
            "Content-Type: application/x-rtsp-tunnelled\r\n" +
            string.Format("x-sessioncookie: {0}\r\n", streamInfo.SessionInfo) +
            string.Format("Content-Length: {0}\r\n", contentLength) +
            string.Format("User-Agent: {0}\r\n", streamInfo.ServerName) +
            string.Format("Host: {0}\r\n", streamInfo.SessionName) +
            "Connection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n";

        if (authType != Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.None)
            request +=
                string.Format("Authorization: {0}\r\n", authorization);
        request += "\r\n";

        return request;
    }

    protected override bool InitializeConnection()
    {
        return OpenSession(string.Empty);
    }

    protected override bool SendCommand(string request, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType)
    {
        try
        {
            // Init1 is the plain-text GET handshake and always goes to the control stream.
            if (commandType == Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Init1)
            {
                return RtspConnectionBase.
                    WriteRequest(ControlStream, request, commandType);
            }

            // Other commands travel either on a new POST connection per command or on the
            // persistent POST stream.
            if (StreamInfo.UseRtspTcp)
                return SendPostCommand(request, commandType);

            return RtspConnectionBase.
                WriteRequest(DataStream, request, commandType);
        }
        catch (Exception ex)
        {
            LogFacade.
                LogDebugException(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int timeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType)
    {
        try
        {
            // Responses are read from the GET stream whichever connection carried the request; an
            // exception yields null.
            return RtspConnectionBase.
                ReadResponse(ControlStream, HeaderTerminator, timeout, commandType, false);
        }
        catch (Exception ex)
        {
            LogFacade.
                LogDebugException(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override string BuildOptionsRequest()
    {
        // Each RTSP request built by the base class is base64-encoded before it enters the tunnel,
        // as RTSP-over-HTTP tunnelling requires for requests on the POST side.
        return BitConverterHelper.ToBase64Ascii(base.BuildOptionsRequest());
    }

    protected override string BuildDescribeRequest()
    {
        return BitConverterHelper.ToBase64Ascii(base.BuildDescribeRequest());
    }

    protected override string BuildSetupVideoRequest()
    {
        return BitConverterHelper.ToBase64Ascii(base.BuildSetupVideoRequest());
    }

    protected override string BuildSetupAudioRequest()
    {
        return BitConverterHelper.ToBase64Ascii(base.BuildSetupAudioRequest());
    }

    protected override string BuildSetupMetadataRequest()
    {
        return BitConverterHelper.ToBase64Ascii(base.BuildSetupMetadataRequest());
    }

    protected override string BuildPlayRequest()
    {
        return BitConverterHelper.ToBase64Ascii(base.BuildPlayRequest());
    }

    protected override string BuildTeardownRequest()
    {
        return BitConverterHelper.ToBase64Ascii(base.BuildTeardownRequest());
    }

    /// <summary>
    /// Establishes the tunnel. Authorization is empty on the first call and holds a Basic or Digest
    /// header on the retry after a 401; any send, read or status failure, or any exception, returns
    /// false.
    /// </summary>
    protected virtual bool OpenSession(string authorization)
    {
        try
        {
            StreamInfo.SessionInfo =
                ThreadSafeRandom.GetRandom().ToString(CultureInfo.InvariantCulture);

            // close any already running streams
            ControlClient?.Close();
            ControlStream?.Dispose();
            DataClient?.Close();
            DataStream?.Dispose();

            // Both clients are created here, but DataClient is connected only later and only when
            // UseRtspTcp is false.
            ControlClient = TcpClientFactory.CreateTcpClient(IsNarrowBandwidth, UseInterleaved);
            DataClient = TcpClientFactory.CreateTcpClient(IsNarrowBandwidth, UseInterleaved);

            ControlClient.Connect(
                Host, Port);
            ControlStream = GetNetworkStream(ControlClient);

            var request =
                string.Format("GET {0} {1}1\r\n", MediaPath, HttpVersion) +
                string.Format("x-sessioncookie: {0}\r\n", StreamInfo.SessionInfo) +
                string.Format("User-Agent: {0}\r\n", StreamInfo.ServerName) +
                string.Format("Host: {0}\r\n", Host) +
                "Connection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\n" +
                string.Format("Cache-Control: no-cache\r\n{0}", string.IsNullOrEmpty(authorization) ? string.Empty : ("Authorization: " + authorization + "\r\n")) + "\r\n";

            if (!SendCommand(request, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Init1))
            {
                LogFacade.
                    LogDebugMessage("Неудача при посылке GET-запроса камере.");
                return false;
            }

            var response = ReceiveResponse(ResponseTimeout, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Init1);
            if (response == null)
            {
                LogFacade.
                    LogDebugMessage("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // The status code is expected between spaces after the prefix, e.g. "200" from
            // "HTTP/1.0 200 OK"; an empty result counts as a bad response.
            var statusCode =
                TextParser.
                    ExtractBetweenChars(response, HttpVersion, new[] { ' ' }, new[] { ' ' });
            if (statusCode != "" &&
                Convert.ToInt32(statusCode) == 401)
            {
                // A second 401 after credentials were sent ends the attempt, which limits the
                // recursion below to one retry.
                if (!string.IsNullOrEmpty(authorization))
                {
                    LogBadResponse();
                    return false;
                }

                // The resolved scheme is stored in AuthType, so later POST headers from
                // BuildPostRequest use the same one.
                Basic.Protocols.RtspRtp.Rtsp.AuthenticationType authType = RtspConnectionBase.ResolveAuthType(
                        response,
                        AuthType);
                AuthType = authType;

                if (AuthenticationTypeExtensions.
                    IsDigestAuthentication(authType))
                {
                    // Digest schemes keep the parsed challenge in StreamInfo, where
                    // BuildPostRequest later reads realm, nonce and counter.
                    StreamInfo.Challenge =
                        new DigestChallenge(response, MediaPath);
                }

                if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.Basic)
                {
                    authorization = "Basic " + AuthenticationHelper.
                        ComputeBasicAuthToken(Login, Password);
                }
                else if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestNoneQop)
                {
                    authorization = "Digest " + AuthenticationHelper.
                        BuildDigestAuthorization(
                            Login,
                            Password,
                            StreamInfo.Challenge.Realm,
                            StreamInfo.Challenge.Nonce,
                            "GET",
                            StreamInfo.Challenge.UserName,
                            "");
                }
                else if (AuthType == Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestAuthQop)
                {
                    authorization = "Digest " + AuthenticationHelper.
                        BuildDigestAuthorizationWithQop(
                            Login,
                            Password,
                            StreamInfo.Challenge.Realm,
                            StreamInfo.Challenge.Nonce,
                            ++StreamInfo.Challenge.NonceCount,
                            StreamInfo.Challenge.ClientNonce,
                            StreamInfo.Challenge.Qop,
                            "GET",
                            StreamInfo.Challenge.UserName,
                            "");
                }

                // Restarts from scratch with the header: the old connections are closed, a new
                // cookie is drawn and the GET is resent.
                return OpenSession(authorization);
            }

            if (statusCode == string.Empty ||
                Convert.ToInt32(statusCode) != 200)
            {
                LogBadResponse();
                return false;
            }

            // With UseRtspTcp no persistent POST is opened; SendPostCommand opens one per command
            // instead.
            if (!StreamInfo.UseRtspTcp)
            {
                // Passing 0 makes BuildPostRequest declare a Content-Length of 32767 for this
                // long-lived POST.
                var postRequest = BuildPostRequest(
                    AuthType, StreamInfo, 0);

                DataClient.Connect(
                    Host, Port);
                DataStream = GetNetworkStream(DataClient);

                if (!SendCommand(postRequest, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.Init2))
                {
                    LogFacade.
                        LogDebugMessage("Error while initializing RTSP over HTTP session. Failed POST request.");
                    return false;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            LogFacade.
                LogDebugException(ex,
                "Could not establish connection to camera.");
            return false;
        }
    }

    /// <summary>
    /// Every stream this class uses is obtained here, so a subclass can supply its own stream.
    /// </summary>
    protected virtual Stream GetNetworkStream(TcpClient client)
    {
        return client.GetStream();
    }

    /// <summary>
    /// Выполняет запрос камере по HTTP-POST и парсит результат
    /// </summary>
    /// <param name="request">RTSP запрос камере</param>
    /// <param name="commandType">Тип RTSP команды</param>
    /// <returns>Результат выполнения действия</returns>
    private bool SendPostCommand(string request, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType commandType)
    {
        // A short-lived connection per command, closed by the using block; exceptions escape to
        // SendCommand, which logs them and returns false.
        using (var client = TcpClientFactory.CreateTcpClient(
                IsNarrowBandwidth, UseInterleaved))
        {
            client.Connect(Host, Port);
            Stream stream = GetNetworkStream(client);
            // Content-Length is the UTF-8 byte count of the request, e.g. 48 for a 48-character
            // ASCII request, sent as the body right after the header.
            var postRequest =
                BuildPostRequest(AuthType,
                                 StreamInfo,
                                 System.Text.Encoding.UTF8.GetBytes(request).Length);
            if (!RtspConnectionBase.
                    WriteRequest(stream, postRequest, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType.None))
            {
                LogFacade.
                    LogDebugMessage("Неудача при посылке POST-запроса камере.");
                return false;
            }

            if (!RtspConnectionBase.
                    WriteRequest(stream, request, commandType))
            {
                LogFacade.
                    LogDebugMessage("Неудача при посылке POST-запроса камере.");
                return false;
            }

            // The reply is read from this same connection with a fixed timeout of 200 rather than
            // ResponseTimeout, and only status 200 counts as success.
            var response =
                RtspConnectionBase.
                    ReadResponse(stream, HeaderTerminator, 200, commandType, false);
            if (response == null)
            {
                LogFacade.
                    LogDebugMessage("Ошибка при чтении ответа на POST-запрос.");
                return false;
            }

            var statusCode =
                TextParser.
                    ExtractBetweenChars(response, HttpVersion, new[] { ' ' }, new[] { ' ' });
            if (statusCode == string.Empty ||
                Convert.ToInt32(statusCode) != 200)
            {
                LogBadResponse();
                return false;
            }
        }

        return true;
    }
}
