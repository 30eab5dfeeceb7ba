using System.Net;
using System.Net.Sockets;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

/// <summary>
/// HTTP-запрос к устройству, отправляемый напрямую через TCP-соединение.
/// </summary>
public class RawHttpRequest
{
    /// <summary>
    /// Параметры подключения к устройству.
    /// </summary>
    private readonly ConnectionParameters _connectionParameters;

    /// <summary>
    /// URL, используемый при формировании запроса в <see cref="CreateRequestString"/>.
    /// </summary>
    private readonly string _query;

    /// <summary>
    /// TCP-клиент, подключённый к устройству.
    /// </summary>
    private TcpClient _client;

    /// <summary>
    /// Поток для отправки запросов и получения ответа.
    /// </summary>
    private NetworkStream _stream;

    /// <summary>
    /// Gets or sets HTTP-метод.
    /// </summary>
    /// <remarks>
    /// Следует выбирать между GET и POST. Однако на случай, если устройство такой метод не поддерживает,
    /// сделан сеттер.
    /// </remarks>
    public string Method
    {
        get
        {
            return _method;
        }

        set
        {
            _method = value;
        }
    }

    /// <summary>
    /// Gets or sets заголовки HTTP-запроса.
    /// </summary>
    /// <value>Заголовки HTTP.</value>
    public WebHeaderCollection Headers
    {
        get
        {
            return _headers;
        } 

        set
        {
            _headers = value;
        } 
    }

    /// <summary>
    /// Gets or sets тип HTTP-авторизации.
    /// </summary>
    public WebRequestAuthenticationType AuthenticationType
    {
        get
        {
            return _authenticationType;
        }

        set
        {
            _authenticationType = value;
        }
    }

    /// <summary>
    /// Gets or sets тип контента.
    /// </summary>
    public string ContentType
    {
        get
        {
            return _contentType;
        }

        set
        {
            _contentType = value;
        }
    }

    /// <summary>
    /// Gets or sets размер контента.
    /// </summary>
    public int ContentLength
    {
        get
        {
            return _contentLength;
        }

        set
        {
            _contentLength = value;
        }
    }

    /// <summary>
    /// Заголовки HTTP-запроса.
    /// </summary>
    private WebHeaderCollection _headers = new WebHeaderCollection();

    /// <summary>
    /// Версия HTTP, используемая в запросе.
    /// </summary>
    public readonly System.Version HttpVersion = new System.Version(1, 1);

    /// <summary>
    /// HTTP-метод.
    /// </summary>
    private string _method;

    /// <summary>
    /// Тип HTTP-авторизации.
    /// </summary>
    private WebRequestAuthenticationType _authenticationType;

    /// <summary>
    /// Тип контента.
    /// </summary>
    private string _contentType;

    /// <summary>
    /// Размер контента.
    /// </summary>
    private int _contentLength;

    /// <summary>
    /// Initializes a new instance of the <see cref="RawHttpRequest"/> class.
    /// </summary>
    /// <param name="connectionParameters">Параметры подключения к устройству.</param>
    /// <param name="query">URL в виде строки (например, image.cgi или image.cgi?p1=v1&amp;p2=v2). </param>
    /// <remarks>
    /// Запрос отправляется на устройство методом <see cref="SendRequest"/>.
    /// </remarks>
    /// <exception cref="System.ArgumentNullException">В случае, если <paramref name="connectionParameters"/> или
    /// <paramref name="query"/> равны <see langword="null"/>.</exception>
    public RawHttpRequest(ConnectionParameters connectionParameters, string query)
    {
        if (connectionParameters == null)
        {
            throw new System.ArgumentNullException(nameof(connectionParameters));
        }

        if (query == null)
        {
            throw new System.ArgumentNullException(nameof(query));
        }

        _connectionParameters = connectionParameters;
        _query = query;
    }

    /// <summary>
    /// Отправить запрос и получить поток.
    /// </summary>
    /// <returns>Поток.</returns>
    public NetworkStream SendRequest()
    {
        // A second call returns the already open stream without resending the request, so one
        // instance sends at most once per connection; Disconnect does not reset _client, so the
        // instance cannot be reused afterwards.
        if (_client != null)
        {
            return _stream;
        }

        // The client is connected before the request string is built, so a Digest type or other
        // failure in CreateRequestString leaves an open connection that only Disconnect closes.
        _client = TcpClientFactory.CreateTcpClient(_connectionParameters.IsNarrow, false);
        // Port 80 is the fallback when the connection address carries no port of its own.
        _client.Connect(ConnectionParametersExtensions.GetIpAddress(_connectionParameters), ConnectionParametersExtensions.GetNetworkPortFromAddress(_connectionParameters, 80));
        _stream = _client.GetStream();
        string data = this.CreateRequestString();
        // The whole request, headers included, is encoded as UTF-8, so non-ASCII characters in the
        // query or header values reach the device as multi-byte sequences.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
        _stream.Write(bytes, 0, bytes.Length);
        return _stream;
    }

    private string CreateRequestString()
    {
        var sb = new StringBuilder();
        // Method has no default, so it must be set before sending; a null Method yields a request
        // line starting with a space.
        sb.AppendLine(Method + " " + _query + string.Format(" HTTP/{0}", HttpVersion));
        if (!string.IsNullOrEmpty(ContentType))
        {
            sb.AppendLine("Content-type: " + ContentType);
        }

        // ContentLength defaults to 0, so the header is sent as "Content-Length: 0" unless the
        // caller sets it to -1 explicitly.
        if (ContentLength != -1)
        {
            sb.AppendLine("Content-Length: " + ContentLength);
        }

        if (_headers != null)
        {
            // Custom headers are appended after Content-type and Content-Length, so adding the
            // same names here would send them twice.
            foreach (string header in _headers.AllKeys)
            {
                sb.AppendLine(header + ": " + _headers[header]);
            }
        }

        if (AuthenticationType == WebRequestAuthenticationType.Basic)
        {
            // The Basic token is built from the login and password of the connection parameters,
            // not from any value in Headers.
            sb.AppendLine("Authorization: Basic " + AuthenticationHelper.ComputeBasicAuthToken(_connectionParameters.Login, _connectionParameters.Password));
        }
        else if (AuthenticationType == WebRequestAuthenticationType.Digest)
        {
            throw new System.NotImplementedException("Digest авторизация не реализована");
        }

        // The empty line ends the header block; without it the device keeps waiting for more
        // headers.
        sb.AppendLine();
        return sb.ToString();
    }

    /// <summary>
    /// Закрыть соединение.
    /// </summary>
    public void Disconnect()
    {
        NetworkExtensions.CloseSafely(_client);
    }
}
