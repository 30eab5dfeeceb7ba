/// <summary>
/// Connects to a Keno MD server over TCP and logs in, subscribes and starts a session, then polls
/// it on a background worker. Every outgoing message is framed by BuildMessage as a 12-byte header,
/// an ASCII XML body and a fixed trailer, with the payload length written at offset 8. Every reply
/// is read the same way: first the 12-byte header, then the body, whose length comes from offset 8.
/// Start must run before Stop, because Stop uses the worker and client that Start creates.
/// </summary>
internal class KenoMdClient
{
    private const int PollIntervalMs = 5000;
    /// <summary>
    /// Poll replies are read into a buffer of this size, so any reply body longer than this ends
    /// the receive loop.
    /// </summary>
    private const int ResponseBufferSize = 94;
    private const int LengthOffset = 8;
    private const int HeaderSize = 12;
    /// <summary>
    /// The placeholders are user name, password and the adapter name from NetworkInterfaceHelper;
    /// Start XML-escapes the first two before formatting.
    /// </summary>
    private const string LoginMessageFormat = @"<MESSAGE VERSION=""1"">\r\t<HEADER TYPE=""4096"" />\r\t<PARAMETERS N=""{0}"" P=""{1}"" MAC=""{2}"" />\r</MESSAGE>";
    private const string SubscribeMessage = @"<MESSAGE VERSION=""1"">\r\t<HEADER TYPE=""16444"" />\r\t<PARAMETERS CH=""1"" />\r</MESSAGE>";
    private const string StartMessage = @"<MESSAGE VERSION=""0"">\r\t<HEADER TYPE=""4106"" />\r</MESSAGE>";

    private System.Net.Sockets.TcpClient _client;
    private System.Net.Sockets.NetworkStream _stream;
    private readonly string _host;
    private readonly int _port;
    private readonly bool _useProxy;
    private readonly System.Net.NetworkCredential _credentials;
    private WorkerThread _worker;
    private bool _stopped;

    /// <summary>
    /// BuildMessage copies this header and overwrites its bytes from offset 8 with the payload
    /// length.
    /// </summary>
    private readonly byte[] _headerTemplate = new byte[] { 0,0,1,199,0,0,0,0,0,0,0,0 };
    /// <summary>
    /// A complete prebuilt frame, already holding its header, length and trailer, so the loop
    /// writes it as-is without calling BuildMessage.
    /// </summary>
    private readonly byte[] _pollRequest = new byte[] { 0,0,1,199,0,0,0,0,61,0,0,0,60,77,69,83,83,65,71,69,32,86,69,82,83,73,79,78,61,34,48,34,62,10,9,60,72,69,65,68,69,82,32,84,89,80,69,61,34,52,48,57,56,34,32,47,62,10,60,47,77,69,83,83,65,71,69,62,10,0,0,1,171 };
    private readonly byte[] _messageTrailer = new byte[] { 10,0,0,1,171 };

    private readonly PayloadLengthReader _lengthReader = new PayloadLengthReader();

    public KenoMdClient(System.Net.NetworkCredential credentials, string host, int port, bool useProxy)
    {
        _host = host;
        _port = port;
        _useProxy = useProxy;
        _credentials = credentials;
    }

    /// <summary>
    /// Runs the three request/reply exchanges synchronously and in a fixed order; an I/O failure or
    /// a bad reply length throws out of Start before the worker is launched.
    /// </summary>
    public void Start()
    {
        _client = SocketFactory.CreateClient(_useProxy, false);
        _client.Connect(_host, _port);
        _stream = _client.GetStream();

        byte[] buffer = new byte[1024];

        string mac = NetworkInterfaceHelper.GetBestMatchingName(_host);
        string login = string.Format(LoginMessageFormat, System.Security.SecurityElement.Escape(_credentials.UserName), System.Security.SecurityElement.Escape(_credentials.Password), mac);
        byte[] message = BuildMessage(login);
        _stream.Write(message, 0, message.Length);

        StreamHelper.ReadFully(_stream, buffer, HeaderSize);
        int length = _lengthReader.ReadInt32(buffer, LengthOffset);
        EnsureFits(length, buffer);
        StreamHelper.ReadFully(_stream, buffer, length);

        message = BuildMessage(SubscribeMessage);
        _stream.Write(message, 0, message.Length);
        StreamHelper.ReadFully(_stream, buffer, HeaderSize);
        length = _lengthReader.ReadInt32(buffer, LengthOffset);
        EnsureFits(length, buffer);
        StreamHelper.ReadFully(_stream, buffer, length);

        message = BuildMessage(StartMessage);
        _stream.Write(message, 0, message.Length);
        StreamHelper.ReadFully(_stream, buffer, HeaderSize);
        length = _lengthReader.ReadInt32(buffer, LengthOffset);
        EnsureFits(length, buffer);
        StreamHelper.ReadFully(_stream, buffer, length);

        // Cleared before the worker starts, so a client that was stopped earlier and then started
        // again polls once more.
        _stopped = false;
        _worker = WorkerThread.Start(new ListenHandler(ReceiveLoop));
    }

    /// <summary>
    /// Setting the flag first also stops a loop that is between its cancellation-token checks.
    /// </summary>
    public void Stop()
    {
        _stopped = true;
        _worker.Stop();

        if (_client != null)
        {
            SocketCloser.ReleaseClient(_client);
            _client = null;
        }
    }

    private void ReceiveLoop(WorkerContext context)
    {
        try
        {
            FramePacer2 pacer = new FramePacer2(PollIntervalMs);
            byte[] buffer = new byte[ResponseBufferSize];
            System.Threading.CancellationToken token = context.Token;

            while (!token.IsCancellationRequested && !_stopped)
            {
                _stream.Write(_pollRequest, 0, _pollRequest.Length);
                StreamHelper.ReadFully(_stream, buffer, HeaderSize);
                int length = _lengthReader.ReadInt32(buffer, LengthOffset);
                // Throws on an out-of-range length, which is caught below and ends polling.
                EnsureFits(length, buffer);
                StreamHelper.ReadFully(_stream, buffer, length);

                // Paces the loop to about one poll every 5000 ms.
                pacer.WaitIfNeeded();
            }
        }
        catch (System.Exception ex)
        {
            // Logs the error and returns, so the worker stops polling without rethrowing.
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении ответов Keno MD");
        }
    }

    /// <summary>
    /// With the 94-byte poll buffer, a length of 94 passes, while 95 or -1 throws
    /// InvalidDataException.
    /// </summary>
    private static void EnsureFits(int length, byte[] buffer)
    {
        if (length < 0 || length > buffer.Length)
            throw new System.IO.InvalidDataException("Недопустимая длина ответа Keno MD: " + length);
    }

    /// <summary>
    /// For a 100-byte body, the payload is 100 + 5 = 105 bytes, its length encoding is placed at
    /// offset 8, and the message is 12 + 105 = 117 bytes.
    /// </summary>
    private byte[] BuildMessage(string text)
    {
        byte[] body = System.Text.Encoding.ASCII.GetBytes(text);
        byte[] payload = ByteArrayJoiner.Concat2(body, _messageTrailer);
        byte[] lengthBytes = _lengthReader.GetLengthBytes(payload.Length);
        byte[] message = ByteArrayJoiner.Concat2(_headerTemplate, payload);
        System.Buffer.BlockCopy(lengthBytes, 0, message, LengthOffset, lengthBytes.Length);
        return message;
    }
}
