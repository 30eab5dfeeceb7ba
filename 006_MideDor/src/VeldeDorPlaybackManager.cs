/*
 * Opens a raw TCP connection to a device and starts an audio output session with a bodiless HTTP
 * PUT that it writes and reads by hand. TryOpen first sends the request without credentials. On a
 * 401 it reads the digest challenge, reconnects and resends once with an Authorization header.
 * Replies are read into a growing buffer and parsed into HttpResponseInfo, and its status code
 * decides success.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using DevCon.Tmp.Foundation.Net;
using DigestSession = AuthenticationProvider;

internal class AudioOutputConnection
{
    #region constructors

    /// <summary>
    /// Only stores the settings; no connection is made until TryOpen.
    /// </summary>
    public AudioOutputConnection(ConnectionParameters conParams, String requestUri, String userAgent,
        ITcpClientFactory tcpClientFactory, CancellationToken cancellationToken)
    {
        _conParams = conParams;
        _requestUri = requestUri;
        _tcpClientFactory = tcpClientFactory;
        _cancellationToken = cancellationToken;
        _userAgent = userAgent;
    }

    #endregion //constructors

    #region methods

    /// <summary>
    /// Returns true only when the final response is 200; the open connection is then handed back
    /// through stream. Only one authenticated retry is made, so a second 401 ends in failure with
    /// the status logged. Any exception is logged and yields false.
    /// </summary>
    public bool TryOpen(out Stream stream)
    {
        stream = null;
        try
        {
            stream = ConnectToDevice(_conParams, _tcpClientFactory);

            HttpResponseInfo res =
                SendPutRequest(stream,
                    string.Empty,
                    _cancellationToken);

            if (res.StatusCode == "401")
            {
                // Dispose first stream
                stream.Dispose();

                var nc = ConnectionHelper.GetCredential(_conParams);

                HttpAuthenticator da = new HttpAuthenticator(nc, _requestUri);

                // Create security object 
                DigestSession digest = da.CreateAuthenticator(res.Body);

                // Generated authorization header
                var authorization = digest.BuildAuthorizationHeader("PUT");

                // Resume playback
                stream = ConnectToDevice(_conParams, _tcpClientFactory);

                res =
                    SendPutRequest(stream,
                        authorization,
                        _cancellationToken);
            }

            if (res.StatusCode != "200")
            {
                Logger.LogError(LogSource,
                    $"A remote host returned error code {res.StatusCode}.");

                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, $"{LogSource}. An error occurred while connection was establishing.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Формирует сообщение для камеры VeldeDor для запуска и продолжения проигрывания.
    /// </summary>
    /// <param name="host">Имя хоста</param>
    /// <param name="resource">Имя запрашиваемого ресурса</param>
    /// <param name="userAgent">Клиент</param>
    /// <param name="authorization">Заголовок авторизации</param>
    internal static string BuildPutRequest(string host, string resource, string userAgent, string authorization)
    {
        // Ends each line with CRLF, and the trailing empty line closes the header block;
        // Content-Length is 0 because no body follows. The Authorization line is left out when
        // authorization is null or empty, which is how the first attempt without credentials is
        // built.
        StringBuilder request = new StringBuilder();
        request.Append(string.Format("PUT {0} HTTP/1.1{1}", resource, NewLine));
        request.Append(string.Format("Host: {0}{1}", host, NewLine));
        request.Append(string.Format("User-Agent: {0}{1}", userAgent, NewLine));
        if (!string.IsNullOrEmpty(authorization))
            request.Append(string.Format("Authorization: {0}{1}", authorization, NewLine));
        request.Append(string.Format("Connection: keep-alive{0}", NewLine));
        request.Append(string.Format("Content-Length: 0{0}", NewLine));
        request.Append(string.Format("Content-Type: application/octet-stream{0}", NewLine));
        request.Append($"{NewLine}");
        return request.ToString();
    }

    private static Stream ConnectToDevice(ConnectionParameters conParams, ITcpClientFactory tcpClientFactory)
    {
        // Takes the port from the address, with 80 as the default; each call opens a fresh
        // connection, which the retry in TryOpen relies on.
        int port = ConnectionHelper.GetNetworkPortFromAddress(conParams, 80);
        string host = ConnectionHelper.GetIpAddress(conParams);
        // Connect to host
        ITcpClient tcpClient = tcpClientFactory.CreateTcpClient(conParams);
        tcpClient.Connect(host, port);
        // Get network stream
        Stream tcpStream = tcpClient.GetStream();
        return tcpStream;
    }

    /// <summary>
    /// Keeps reading until a read leaves free space in the buffer and treats that as the end of the
    /// reply; a read that fills the buffer exactly doubles it. Starting at 10240 bytes, a first
    /// read of 10240 grows it to 20480 with 10240 free, and a following read of 300 stops with
    /// 10540 bytes. A read of 0 also stops the loop, and a cancelled token stops it before the next
    /// read.
    /// </summary>
    private static int ReadResponse(Stream stream, CancellationToken token, out Byte[] outBuffer)
    {
        outBuffer = new Byte[InitialBufferSize];
        int readBytes = 0;
        int size = outBuffer.Length;
        while (!token.IsCancellationRequested)
        {
            int read = stream.Read(outBuffer, readBytes, size);
            readBytes += read;
            size -= read;
            // Reply is received.
            if (size > 0)
                break;
            else if (size == 0)
            {
                var newSize = outBuffer.Length * 2;
                Array.Resize<Byte>(ref outBuffer, newSize);
                size = newSize - readBytes;
            }
        }

        return readBytes;
    }

    private HttpResponseInfo SendPutRequest(Stream stream, String authorization, CancellationToken token)
    {
        // Send PUT request
        string request = BuildPutRequest(
            _conParams.Address, _requestUri,
            _userAgent, authorization
            );

        // Sends the request as UTF-8 and flushes it, so the device receives it before the blocking
        // read.
        byte[] requestBytes = Encoding.UTF8.GetBytes(request);
        stream.Write(requestBytes, 0, requestBytes.Length);
        stream.Flush();

        byte[] responseBuffer;

        int readBytes =
            ReadResponse(stream, token, out responseBuffer);

        string responseText =
            Encoding.UTF8.GetString(responseBuffer, 0, readBytes);

        // Gets the status code and body from the parser; for a 401, the body is what
        // HttpAuthenticator turns into the digest state.
        var response = HttpAuthResponseParser.ParseChallenge(responseText);

        return response;
    }

    #endregion //methods

    #region fields / constants / events / delegates

    /// <summary>
    /// Serves both as the log source and as the prefix of the exception log message.
    /// </summary>
    private const string LogSource = "VeldeDor output sound error. {B97AA4C9-08E3-4482-BB97-CD84CD9C0DC0}";

    private const string NewLine = "\r\n";

    /// <summary>
    /// Starting size of the response buffer, which ReadResponse doubles as needed.
    /// </summary>
    private const int InitialBufferSize = 10240;

    private readonly ConnectionParameters _conParams;

    private readonly string _requestUri;

    private readonly ITcpClientFactory _tcpClientFactory;

    private readonly CancellationToken _cancellationToken;

    private readonly string _userAgent;

    #endregion //fields / constants / events / delegates
}

/// <summary>
/// Keeps the status code as text, so TryOpen compares it with the string literals 401 and 200.
/// </summary>
public class HttpResponseInfo
{
    public HttpResponseInfo(string statusCode, String body)
    {
        _statusCode = statusCode;
        _body = body;
    }

    #region fields / constants / events / delegates

    private readonly string _statusCode;

    private readonly String _body;

    #endregion //fields / constants / events / delegates

    #region properties

    public string StatusCode
    {
        get { return _statusCode; }
    }

    public String Body
    {
        get { return _body; }
    }

    #endregion //properties
}
