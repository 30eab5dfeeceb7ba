/*
 * Carries RTSP over HTTP. OpenTunnel sends a GET on the command connection, and ReceiveResponse
 * reads every reply from that connection, while later requests are Base64-encoded by the Build
 * overrides and written through SendCommand. With UseSingleConnection off, commands go over a
 * second connection opened once with a long-lived POST. With it on, each command gets its own
 * short POST connection in SendOverPost. Both request kinds carry the same x-sessioncookie value,
 * made on each OpenTunnel attempt and shared through StreamDescriptor. OpenTunnel must have run
 * before the stream getters or SendCommand are used, and Close2 releases both sockets.
 */
using System;
using System.Net.Sockets;
using Basic.Protocols.RtspRtp.Rtsp;

public class RtspTunnelClient : RtspClientBase
{
    protected TcpClient CommandClient;
    protected TcpClient DataClient;

    /// <summary>
    /// Serves two jobs: with "1" appended it forms the HTTP/1.1 request line, and as a search
    /// prefix it locates the status code in replies from either HTTP/1.0 or HTTP/1.1 servers.
    /// </summary>
    protected string HttpVersionPrefix = "HTTP/1.";

    public RtspTunnelClient(RtspStreamOptions stream) : base(stream)
    {
        // Only the preference is set here; the getters and SendCommand branch on
        // UseSingleConnection, which StreamDescriptor exposes separately.
        StreamDescriptor.PreferSingleConnection = true;
    }

    public override System.IO.Stream AudioStream
    {
        // Audio, and through MetadataStream also metadata, always come from the command
        // connection. Like VideoStream, this needs OpenTunnel to have created the clients and
        // fails once Close2 has set them to null.
        get
        {
            return CommandClient.GetStream();
        }
    }

    public override System.IO.Stream MetadataStream
    {
        get
        {
            return AudioStream;
        }
    }

    public override System.IO.Stream VideoStream
    {
        // Video shares the command connection in single-connection mode and otherwise uses the
        // second connection that OpenTunnel opened with the POST.
        get
        {
            if (StreamDescriptor.UseSingleConnection)
                return CommandClient.GetStream();
            else
                return DataClient.GetStream();
        }
    }

    protected override string Target
    {
        get
        {
            return Host + Path;
        }
    }

    protected override string StreamTypeName
    {
        get
        {
            return "HTTP";
        }
    }

    /// <summary>
    /// Закрытие сокета. Освобождение сокета у камеры.
    /// </summary>
    /// <returns>true, если удалось закрыть сокет</returns>
    public override bool Close2()
    {
        // The base is closed first, and its result is kept unless closing one of the two sockets
        // here throws.
        bool ret = base.Close2();

        try
        {
            // Each socket has its own try, so a failure on the command socket still lets the data
            // socket be released; nulling the field makes a repeated Close2 skip it.
            if (CommandClient != null)
            {
                CommandClient.SendTimeout = 1;
                CommandClient.ReceiveTimeout = 1;
                CommandClient.Close();
                CommandClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            ret = false;
        }

        try
        {
            if (DataClient != null)
            {
                DataClient.SendTimeout = 1;
                DataClient.ReceiveTimeout = 1;
                DataClient.Close();
                DataClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            ret = false;
        }

        return ret;
    }

    /// <summary>
    /// Создание строки для аутентифицированного запроса. Строка зависит от типа аутентификации и учетной записи.
    /// </summary>
    /// <param name="type">Тип аутентификации</param>
    /// <param name="account">Данные учетной записи</param>
    /// <param name="contentLength">Длина пакета</param>
    /// <returns>Готовая строка запроса</returns>
    public static string BuildPostRequest(AuthenticationType type, ChannelSetupContext account,
                                          int contentLength = 0)
    {
        string ac_username = account.Username;
        string ac_password = account.Password;

        // Zero stands for an unknown body length. The persistent POST opened in OpenTunnel is sent
        // with 32767, while SendOverPost passes the exact UTF-8 byte count of the body, e.g. 24
        // for a 24-character Base64 request.
        if (contentLength == 0)
        {
            contentLength = 32767;
        }

        string s2 = string.Empty;
        // The digest variants are computed for the POST method from the challenge stored in
        // account.Authenticator. The qop variant pre-increments the shared NonceCount, so every
        // call changes that state and two calls in a row send counts n+1 and n+2.
        if (type == AuthenticationType.Basic)
        {
            s2 = "Basic " + AuthenticationHelper.CreateBasicAuthValue(ac_username, ac_password);
        }
        else if (type == AuthenticationType.DigestNoneQop)
        {
            s2 = "Digest " + AuthenticationHelper.BuildDigestAuthorization(ac_username, ac_password,
                                                                           account.Authenticator.Realm, account.Authenticator.Nonce,
                                                                           "POST", account.Authenticator.Username, account.Authenticator.Password);
        }
        else if (type == AuthenticationType.DigestAuthQop)
        {
            s2 = "Digest " + AuthenticationHelper.BuildQopDigestAuthorization(ac_username, ac_password,
                                                                              account.Authenticator.Realm, account.Authenticator.Nonce, ++account.Authenticator.NonceCount,
                                                                              account.Authenticator.ClientNonce, account.Authenticator.Qop,
                                                                              "POST", account.Authenticator.Username, account.Authenticator.Password);
        }
        // All header values come from the account object, so passing StreamDescriptor carries the
        // cookie OpenTunnel stored there into the POST.
        string reqString = string.Format("POST {0} HTTP/1.1\r\n", account.Path) +
            "Content-Type: application/x-rtsp-tunnelled\r\n" +
            string.Format("x-sessioncookie: {0}\r\n", account.SessionCookie) +
            string.Format("Content-Length: {0}\r\n", contentLength) +
            string.Format("User-Agent: {0}\r\n", account.UserAgent) +
            string.Format("Host: {0}\r\n", account.Host) +
            "Connection: Keep-Alive\r\nPragma: no-cache\r\nCache-Control: no-cache\r\n";

        // With None no Authorization header is written. The final blank line closes the header
        // block, and any body is written separately by the caller.
        if (type != AuthenticationType.None)
            reqString += string.Format("Authorization: {0}\r\n", s2);

        reqString += "\r\n";
        return reqString;
    }

    /// <summary>
    /// Открытие сокета. Переход в режим получения потока.
    /// </summary>
    /// <param name="authString">Аутентификационная строка для GET-запроса. Если null или пустая,
    /// то запрос посылается без авторизации.</param>
    /// <returns>true, если удалось подключиться к камере</returns>
    protected bool OpenTunnel(string authString)
    {
        try
        {
            // A fresh cookie is made on every attempt, including the retry after a 401, so the GET
            // and any later POST of that attempt share one value.
            int num = RandomSource.NextRandom();
            StreamDescriptor.SessionCookie = num.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Clients from an earlier attempt are closed and replaced, so a retry starts on new
            // sockets. Only CommandClient is connected now; DataClient waits for a successful GET.
            if (CommandClient != null)
            {
                CommandClient.Close();
            }
            if (DataClient != null)
            {
                DataClient.Close();
            }
            CommandClient = TcpClientFactory.CreateTcpClient(IsNarrowBandwidth, IsIpv6Enabled);
            DataClient = TcpClientFactory.CreateTcpClient(IsNarrowBandwidth, IsIpv6Enabled);
            CommandClient.Connect(Host, Port);
            // Produces the request line "GET <Path> HTTP/1.1"; the Authorization line appears only
            // when authString is non-empty.
            string reqString = string.Format("GET {0} {1}1\r\n", Path, HttpVersionPrefix) +
                string.Format("x-sessioncookie: {0}\r\n", StreamDescriptor.SessionCookie) +
                string.Format("User-Agent: {0}\r\n", StreamDescriptor.UserAgent) +
                string.Format("Host: {0}\r\n", Host) +
                "Connection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\nPragma: no-cache\r\n" +
                string.Format("Cache-Control: no-cache\r\n{0}", string.IsNullOrEmpty(authString) ? string.Empty : "Authorization: " + authString + "\r\n") +
                "\r\n";

            // Init1 makes SendCommand write to the command connection rather than the POST side.
            if (!SendCommand(reqString, RtspCommandType.Init1))
            {
                Logger.WriteInfo("Неудача при посылке GET-запроса камере.");
                return false;
            }

            string rsp;
            if ((rsp = ReceiveResponse(Timeout, RtspCommandType.Init1)) == null)
            {
                Logger.WriteInfo("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // A status that is not a number makes Convert.ToInt32 throw, which the outer catch
            // turns into a logged false.
            string code_str = SdpAttributeParser.GetToken(rsp, HttpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });
            if (code_str != "" &&
                Convert.ToInt32(code_str) == 401)
            {
                // Each 401 may only move the scheme forward: None to Basic, or None or Basic to
                // Digest, with Basic chosen first when both are offered. A 401 that allows no step
                // throws UnauthorizedException, which the catch below also logs and turns into
                // false. So at most three GETs are sent, e.g. None, then Basic, then Digest.
                if (rsp.Contains("Basic") && AuthType == AuthenticationType.None)
                {
                    AuthType = AuthenticationType.Basic;
                }
                else if (rsp.Contains("Digest") &&
                         (AuthType == AuthenticationType.None ||
                          AuthType == AuthenticationType.Basic))
                {
                    // A "qop" anywhere in the challenge picks the qop digest form, which then
                    // counts nonces.
                    AuthType = rsp.Contains("qop") ? AuthenticationType.DigestAuthQop : AuthenticationType.DigestNoneQop;
                    StreamDescriptor.Authenticator = new DigestAuthenticator(rsp, Path, Path);
                }
                else
                {
                    throw new Gardalor.IpDevices.Exceptions.UnauthorizedException();
                }

                // The header is rebuilt for GET with the newly chosen scheme and the user's
                // Username and Password.
                if (AuthType == AuthenticationType.Basic)
                {
                    authString = "Basic " + AuthenticationHelper.CreateBasicAuthValue(Username, Password);
                }
                else if (AuthType == AuthenticationType.DigestNoneQop)
                {
                    authString = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password,
                            StreamDescriptor.Authenticator.Realm, StreamDescriptor.Authenticator.Nonce,
                            "GET", StreamDescriptor.Authenticator.Username, StreamDescriptor.Authenticator.Password);
                }
                else if (AuthType == AuthenticationType.DigestAuthQop)
                {
                    authString = "Digest " + AuthenticationHelper.BuildQopDigestAuthorization(Username, Password,
                            StreamDescriptor.Authenticator.Realm, StreamDescriptor.Authenticator.Nonce, ++StreamDescriptor.Authenticator.NonceCount,
                            StreamDescriptor.Authenticator.ClientNonce, StreamDescriptor.Authenticator.Qop,
                            "GET", StreamDescriptor.Authenticator.Username, StreamDescriptor.Authenticator.Password);
                }
                // The retry makes a new cookie and reopens both sockets before resending the GET
                // with the header.
                return OpenTunnel(authString);
            }

            // Any other status, such as 404, or a reply with no status token ends the attempt.
            if (code_str == string.Empty ||
                Convert.ToInt32(code_str) != 200)
            {
                return false;
            }

            // In two-connection mode the POST is sent once here with the placeholder length, and
            // the connection stays open in DataClient for later commands. In single-connection
            // mode no POST is opened until SendOverPost.
            if (!StreamDescriptor.UseSingleConnection)
            {
                string authString2 = BuildPostRequest(AuthType, StreamDescriptor, 0);

                DataClient.Connect(Host, Port);
                // Init2 is routed by SendCommand to DataClient, which this branch has just
                // connected.
                if (!SendCommand(authString2, RtspCommandType.Init2))
                {
                    Logger.WriteInfo("Неудача при посылке POST-запроса камере.");
                    return false;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }

    /// <summary>
    /// Версия OpenTunnel без необходимости передачи строки аутентификации.
    /// </summary>
    /// <returns>true, если соединение открыто</returns>
    protected override bool EnsureConnected()
    {
        // Starts without credentials; a 401 on the GET supplies the scheme and triggers the retry.
        return OpenTunnel(string.Empty);
    }

    /// <summary>
    /// Отправка команды камере.
    /// </summary>
    /// <param name="sendString">Строка для посылки</param>
    /// <param name="type">Тип RTSP команды</param>
    /// <returns>true, если оправка выполнена успешно</returns>
    protected override bool SendCommand(string sendString, RtspCommandType type)
    {
        try
        {
            // Init1 is reserved for the GET. Every other type goes to the POST side, either the
            // persistent DataClient or a new connection per command. A missing client yields
            // false.
            if (type == RtspCommandType.Init1)
            {
                if (CommandClient?.GetStream() != null)
                {
                    return RtspClientBase.WriteRequest(CommandClient.GetStream(), sendString, type);
                }
            }
            else if (!StreamDescriptor.UseSingleConnection)
            {
                if (DataClient?.GetStream() != null)
                {
                    return RtspClientBase.WriteRequest(DataClient.GetStream(), sendString, type);
                }
            }
            else
            {
                return SendOverPost(sendString, type);
            }

            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int timeout, RtspCommandType type)
    {
        try
        {
            // Replies are read only from the command connection, whatever the type, since that is
            // the GET side of the tunnel.
            if (CommandClient?.GetStream() != null)
            {
                return RtspClientBase.ReadResponse(CommandClient.GetStream(), HeaderTerminator, timeout, type, false);
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected override bool ValidateOptionsResponse(string a)
    {
        string text = SdpAttributeParser.GetToken(a, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (text != "" &&
            Convert.ToInt32(text) == 401)
        {
            if (a.Contains("Basic"))
            {
                AuthType = AuthenticationType.Basic;
            }
            else if (a.Contains("Digest"))
            {
                AuthType = AuthenticationType.DigestNoneQop;
                StreamDescriptor.Authenticator = new DigestAuthenticator(a, "rtsp://" + Host + Path, "rtsp://" + Host + Path);
            }
            return false;
        }
        if (text == string.Empty ||
            Convert.ToInt32(text) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildOptionsRequest()
    {
        // Every request builder in this class Base64-encodes the base class text, since commands
        // travel as the body of the tunnelling POST.
        return Base64Helper.ToBase64Ascii(base.BuildOptionsRequest());
    }

    protected override string BuildDescribeRequest()
    {
        return Base64Helper.ToBase64Ascii(base.BuildDescribeRequest());
    }

    protected override string BuildSetupVideoRequest()
    {
        return Base64Helper.ToBase64Ascii(base.BuildSetupVideoRequest());
    }

    protected override string BuildSetupAudioRequest()
    {
        return Base64Helper.ToBase64Ascii(base.BuildSetupAudioRequest());
    }

    protected override bool ValidateSetupAudioResponse(string resp)
    {
        // This and the remaining validators accept only a status of exactly 200 after "RTSP/1.0"
        // and do no 401 handling. Since they sit outside any try, a non-numeric status throws
        // FormatException to the caller.
        string text = SdpAttributeParser.GetToken(resp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (text == string.Empty ||
            Convert.ToInt32(text) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildMetadataRequest()
    {
        return Base64Helper.ToBase64Ascii(base.BuildMetadataRequest());
    }

    protected override bool ValidateMetadataResponse(string a)
    {
        string text = SdpAttributeParser.GetToken(a, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (text == string.Empty ||
            Convert.ToInt32(text) != 200)
        {
            return false;
        }
        return true;
    }

    protected override string BuildPlayRequest()
    {
        return Base64Helper.ToBase64Ascii(base.BuildPlayRequest());
    }

    protected override bool ValidatePlayResponse(string resp)
    {
        string text = SdpAttributeParser.GetToken(resp, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // Same rule as the other validators, written as one expression.
        return text != string.Empty && Convert.ToInt32(text) == 200;
    }

    protected override string BuildTeardownRequest()
    {
        return Base64Helper.ToBase64Ascii(base.BuildTeardownRequest());
    }

    protected override bool ValidateTeardownResponse(string a)
    {
        string text = SdpAttributeParser.GetToken(a, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (text == string.Empty ||
            Convert.ToInt32(text) != 200)
        {
            return false;
        }
        return true;
    }

    #region Sending and receiving functionality

    /// <summary>
    /// Отправка команды через отдельное POST-соединение с проверкой ответа камеры.
    /// </summary>
    /// <param name="sendString">Строка для отправки</param>
    /// <param name="type">Тип RTSP команды</param>
    /// <returns>true, если отправка выполнена</returns>
    private bool SendOverPost(string sendString, RtspCommandType type)
    {
        // Opens a new connection per command, disposed when the block ends. A failed Connect
        // throws and is logged by the catch in SendCommand.
        using (var tcpClient = TcpClientFactory.CreateTcpClient(IsNarrowBandwidth, IsIpv6Enabled))
        {
            tcpClient.Connect(Host, Port);
            // The header declares the exact body length in UTF-8 bytes; since the body is Base64
            // ASCII, this equals its character count.
            var authString = BuildPostRequest(AuthType, StreamDescriptor,
                System.Text.Encoding.UTF8.GetBytes(sendString).Length);
            if (!RtspClientBase.WriteRequest(tcpClient.GetStream(), authString, RtspCommandType.None))
            {
                Logger.WriteInfo("Неудача при посылке POST-запроса камере.");
                return false;
            }
            if (!RtspClientBase.WriteRequest(tcpClient.GetStream(), sendString, type))
            {
                Logger.WriteInfo("Неудача при посылке POST-запроса камере.");
                return false;
            }
            string str3;
            // A fixed timeout of 200 is used here instead of Timeout.
            if ((str3 = RtspClientBase.ReadResponse(tcpClient.GetStream(), HeaderTerminator,
                200, type, false)) == null)
            {
                Logger.WriteInfo("Ошибка при чтении ответа на POST-запрос.");
                return false;
            }
            // The status checked follows the HTTP prefix, so this is the POST connection's own
            // HTTP reply. The RTSP reply is what ReceiveResponse reads from the command
            // connection.
            var statusCode = SdpAttributeParser.GetToken(str3, HttpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });
            if (statusCode == string.Empty ||
                Convert.ToInt32(statusCode) != 200)
            {
                return false;
            }
        }
        return true;
    }

    #endregion
}
