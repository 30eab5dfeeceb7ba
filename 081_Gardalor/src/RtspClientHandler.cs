/*
 * Serves one RTSP client connection: the constructor copies the dependencies out of an
 * RtspClientSession, and ProcessRequests reads the first message, rejects unknown commands and
 * branches. An HttpPost first message goes to ProcessHttpPost, which decodes Base64 bodies and
 * relays them as text. Otherwise CreateTextMessager builds a message channel, doing the HttpGet
 * exchange when needed, and a loop hands each RTSP request to RtspRequestHandler, sends the
 * serialized reply and receives the next message. Across passes the loop keeps _lastFrameTime and
 * _lastChannelId and holds the frame source from a start-sending reply until a stop reply or exit.
 * It ends on cancellation, Dispose, a terminate reply or a ban.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Gardalor;
using Gardalor.ClientServer.Rtsp.Exceptions;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.Rtsp.Responses;
using Action = Gardalor.ClientServer.Rtsp.Responses.Action;


internal class RtspClientHandler : IDisposable
{
    // fields

    private readonly IReferencedBytesPool _netClient;
    private readonly IFrameReader _mediaSourcesStorage;
    private readonly IVideoFragmentProvider _mediaSourceInfoProvider;
    /// <summary>
    /// Builds the message channel: a plain one through _kgjOsw2M37Foo6xwFdXcHAemaAY, or one bound
    /// to a session cookie through BuildEventWithMessage for HttpGet and BuildEventWithSource for
    /// HttpPost.
    /// </summary>
    private readonly _l0hEhutTBhugvy9vAMAKYYvLUbL _textMessagesProvider;
    private readonly IBytesMemoryManager _bytesMemoryManager;
    private readonly AntiFlooder _antiFlooder;
    /// <summary>
    /// Passed to the frame source's ReadBytes on every pass of the frame-sending loop; it is the
    /// session's Timeout, which the server sets from its sending timeout.
    /// </summary>
    private readonly int _timeout;

    private readonly RtspAuthorizer _rtspHandlerProvider;
    private readonly IChannelRepository _clientAuthorizer;
    /// <summary>
    /// Volatile so that a set made on another thread is seen by the loops in ProcessRequests and
    /// ProcessHttpPost, which test it at the top of each pass.
    /// </summary>
    volatile bool _disposed = false;
    /// <summary>
    /// Created once per ProcessRequests run, after the message channel exists, and given the
    /// connection's _7AOEdxMIcoDbbFvNY6xKPHZklVH value.
    /// </summary>
    RtspRequestHandler _requestHandler;


    /// <summary>
    /// The last frame time and channel belong to this connection only.
    /// </summary>
    Guid? _lastChannelId;
    /// <summary>
    /// Both values go into every HandleRequest call; they are cleared when a PlayResponse comes
    /// back and then set from the reply's StartTime and ChannelId whenever StartTime is present.
    /// </summary>
    DateTime? _lastFrameTime;


    // ctors

    public RtspClientHandler(RtspClientSession netClient)
    {
        if(netClient.NetClient            == null) throw new ArgumentNullException("netClient");
        if(netClient             .MediaSourcesStorage             == null) throw new ArgumentNullException("mediaSourceInfoProvider");
        if(netClient             .TextMessagersProvider             == null) throw new ArgumentNullException("textMessagersProvider");
        if(netClient             .TextMessagersProvider             == null) throw new ArgumentNullException("bytesMemoryManager");

        // Every dependency is copied once here, so after construction the handler never reads the
        // session again.
        _netClient        = netClient.NetClient;
        _mediaSourcesStorage     = netClient.MediaSourcesStorage;
        _textMessagesProvider = netClient.TextMessagersProvider;
        _bytesMemoryManager = netClient.BytesMemoryManager;
        _antiFlooder = netClient.AntiFlooder;
        _timeout = netClient.Timeout;

        _rtspHandlerProvider = netClient.RtspHandlerProvider;
        _clientAuthorizer = netClient.ClientAuthorizer;
        _mediaSourceInfoProvider = netClient.MediaSourceInfoProvider;
    }


    // methods

    public void Dispose()
    {
        try
        {
            // Only raises the flag, and the early return makes a second call harmless; the loops
            // stop the next time they test it, and the frame source is disposed by the finally
            // block in ProcessRequests when that method exits.
            if(_disposed) return;
            _disposed = true;
        }
        catch(Exception ex)
        {
            Logger._xgnvdTzQ7ieuWibiKg4oIQjYXih(ex, "Rtsp(675)");
        }
    }

    /// <summary>
    /// Blocks for the life of the connection; throws RtspException when the first message is not a
    /// known command, and exceptions from parsing or I/O inside the loop reach the caller after the
    /// frame source is disposed.
    /// </summary>
    public void ProcessRequests(CancellationToken cancelFlag)
    {
        // Refuses the client before reading anything when the anti-flood check on its key already
        // returns true, the same check that later ends the loop with a "banned" log entry.
        if(_antiFlooder._XZIXpX1lBc6ITX8jMeCHLmJTvwB(_netClient._IDakC5UiK1QZEiriwV2yrx0tHKD)) return;

        string clientDataString;

        // Формируем строку на основании полученных данных.
        using(var bytes = _netClient.AcquireBytes(_bytesMemoryManager))
        {
            // Decodes only the Length bytes starting at Offset; the string is built before the
            // using block disposes the acquired bytes, so the text does not depend on that buffer
            // afterwards.
            clientDataString = Encoding.UTF8.GetString(bytes.Buffer, bytes.Offset, bytes.Length);
        }

        // Парсим команду.
        var sendedCommandType = _GupB49y9YxLb6G6TstuAgycWJh3.GetCommandType(clientDataString);

        // Если это команда невалидной или неподдерживаемой команды, выбрасываем
        // исключение.
        if(sendedCommandType == CommandTypes.None) throw new RtspException("Can't parse Unknown command: "+clientDataString);

        // Authorization header values are masked before logging, as each later request is.
        Logger._LeFMzWM1C5wd1bpPINAXuqHxwkL("First request: "+ HideCredentials(clientDataString));

        // Если первая команда -- HttpPost, обрабатываем её отдельно.
        if(sendedCommandType == CommandTypes.HttpPost)
        {
            // The POST side gets its own Base64 relay loop and never reaches the RTSP request
            // handler.
            ProcessHttpPost(_textMessagesProvider, clientDataString);
            return;
        }

        // Проинициализируем переменную хранящую rtsp/http-обёртку.
        using(var textMessager = CreateTextMessager(_textMessagesProvider, ref clientDataString, ref sendedCommandType))
        {

            // Built after CreateTextMessager so that, for an HttpGet start, clientDataString
            // already holds the first message received over the new channel.
            _requestHandler = new RtspRequestHandler(_bytesMemoryManager,
                _mediaSourcesStorage, _mediaSourceInfoProvider, _rtspHandlerProvider,
                _clientAuthorizer, _netClient._7AOEdxMIcoDbbFvNY6xKPHZklVH);

            // These two change together: a start-sending reply sets both, a stop-sending reply
            // clears both.
            bool isServerWorking = false;
            IBinaryStreamReader archiveChannel = null;

            try
            {
                // Each pass handles at most one received message, then streams frames if sending
                // is active, then blocks on the next receive, so cancellation and Dispose are
                // noticed only between passes.
                while (!cancelFlag.IsCancellationRequested && !_disposed)
                {
                    // A received message that is not an RTSP request gets no reply; the loop goes
                    // straight on to receive again.
                    if (_GupB49y9YxLb6G6TstuAgycWJh3.IsRtspRequest(clientDataString))
                    {
                        // Получаем ответ для клиента.
                        var serverResponse = _requestHandler.HandleRequest(
                            clientDataString, _lastFrameTime, _lastChannelId);

                        // Order matters: clearing first and then applying StartTime means a PLAY
                        // reply with a start time keeps the new position, while one without a
                        // start time leaves both values null.
                        if (serverResponse.Response is PlayResponse)
                        {
                            _lastFrameTime = null;
                            _lastChannelId = null;
                        }
                        if(serverResponse.StartTime != null)
                        {
                            _lastFrameTime = serverResponse.StartTime;
                            _lastChannelId = serverResponse.ChannelId;
                        }
                        // Формируем строку для отправки клиенту.
                        var generatedResponseString = serverResponse.Response.Serialize();

                        Logger._LeFMzWM1C5wd1bpPINAXuqHxwkL("Rtsp response: "+ generatedResponseString);

                        // Отправляем ответ.
                        textMessager.SendMessage(generatedResponseString);

                        // Если требуется остановить передачу кадров, освобождаем источник кадров.
                        if(serverResponse.Method == Action.StopFramesSending)
                        {
                            // The old source is disposed before the reference is dropped, so a
                            // later start reply does not leave it open.
                            isServerWorking = false;
                            if(archiveChannel != null) archiveChannel.Dispose();
                            archiveChannel = null;
                        }
                        // Если начата передача кадров, сохраняем источник кадров.
                        if(serverResponse.Method == Action.StartFramesSending)
                        {
                            archiveChannel = serverResponse.Session;
                            isServerWorking = true;
                        }

                        // Обрываем подключение с клиентом.
                        if(serverResponse.Method == Action.TerminateSession)
                            return;

                        // Если клиент не авторизован, учитываем неудачную попытку.
                        if(serverResponse.Result == HandlingResult.ClientUnauthorized)
                        {
                            // Each unauthorized reply is recorded against the client key; once the
                            // check then returns true the connection ends, and the finally block
                            // still disposes any open frame source.
                            _antiFlooder._DtYmTPldE0Jcxv26aGu90lphGUe(_netClient._IDakC5UiK1QZEiriwV2yrx0tHKD, "RTSP auth fail");
                            if(_antiFlooder._XZIXpX1lBc6ITX8jMeCHLmJTvwB(_netClient._IDakC5UiK1QZEiriwV2yrx0tHKD))
                            {
                                Logger._LeFMzWM1C5wd1bpPINAXuqHxwkL(string.Format("Client {0} was banned.", _netClient._IDakC5UiK1QZEiriwV2yrx0tHKD));
                                return;
                            }
                        }
                    }

                    // Отправляем данные из буферов.
                    while(!cancelFlag.IsCancellationRequested && isServerWorking && !textMessager.IsConnected)
                    {
                        using(var routes = archiveChannel.ReadBytes(_timeout))
                        {
                            foreach(var route in routes)
                            {
                                _netClient.ReleaseBytes(route);
                            }
                        }
                    }

                    // Получаем данные от клиента.
                    clientDataString = textMessager.ReceiveMessage();

                    Logger._LeFMzWM1C5wd1bpPINAXuqHxwkL("Rtsp request: "+ HideCredentials(clientDataString));
                }
            }
            finally
            {
                // Runs on every exit, including the returns for terminate and ban and any
                // exception, so a frame source kept from a start-sending reply is disposed.
                if(archiveChannel != null)
                {
                    archiveChannel.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Masks the rest of every line that begins with "Authorization:" in any letter case, working
    /// line by line; for example "Authorization: Basic abc" becomes "Authorization: ***". Null or
    /// empty input is returned unchanged.
    /// </summary>
    static string HideCredentials(string request)
    {
        if(string.IsNullOrEmpty(request)) return request;
        return Regex.Replace(request, @"(?im)^(Authorization\s*:)[^\r\n]*", "$1 ***");
    }

    /// <summary>
    /// Returns a channel that the caller owns and must dispose; for HttpGet it also replaces
    /// clientDataString and sendedCommandType with the first message received over the new channel,
    /// hence the ref parameters. On any failure a partly built channel is disposed and the
    /// exception rethrown.
    /// </summary>
    _SWUVbVObj7L3aNbSUZk4geKPrYt CreateTextMessager(

        // Интерфейс для отправки и получения сообщений.
        _l0hEhutTBhugvy9vAMAKYYvLUbL textMessagesProvider,

        // Строка команды.
        ref string clientDataString,

        ref CommandTypes sendedCommandType
        )
    {
        _SWUVbVObj7L3aNbSUZk4geKPrYt result = null;

        try
        {
            // Если замечен HttpGet.
            if(sendedCommandType == CommandTypes.HttpGet)
            {
                // Парсим команду.
                var httpCommand = HttpGetRequest.Parse(clientDataString);
                if(httpCommand == null) throw new RtspException("Can't parse HttpGet command");

                // Берем из нее Base64.
                var command = httpCommand.CreateResponse();

                // Получаем textMessager.
                result = textMessagesProvider.BuildEventWithMessage(_netClient, _bytesMemoryManager, httpCommand.SessionCookie);

                // Отсылаем содержимое Base64 -- оно должно быть нормальным командным объектом.
                result.SendMessage(command.Serialize());

                // Получаем ответ на Base64 команду.
                clientDataString = result.ReceiveMessage();

                sendedCommandType = _GupB49y9YxLb6G6TstuAgycWJh3.GetCommandType(clientDataString);
            }
            // Если не HttpGet -- получить обычный Rtsp-соединениек.
            else
                result = textMessagesProvider._kgjOsw2M37Foo6xwFdXcHAemaAY(_netClient, _bytesMemoryManager);
        }
        catch(RtspException)
        {
            // The empty try with a finally keeps the disposal from being cut short by a thread
            // abort; the bare throw then rethrows the original exception with its stack trace.
            try {}
            finally
            {
                // Диспозим и бросаем обратно.
                if(result != null) result.Dispose();
            }
            throw;
        }
        catch(Exception ex)
        {
            // An RtspException is rethrown without logging; any other exception is logged first
            // and then handled the same way.
            Logger._ujYnR1qCBnchU9ZIcLhZWYmgvti(ex, "Rtsp -> CreateTextMessager");
            try {}
            finally {if(result != null) result.Dispose();}
            throw;
        }

        return result;
    }

    /// <summary>
    /// Relays Base64 bodies: each one is decoded to UTF-8 text and sent on a channel bound to the
    /// request's session cookie, then the next body is received. Ends only on Dispose or an
    /// exception, for example the FormatException that Convert.FromBase64String throws on invalid
    /// Base64.
    /// </summary>
    void ProcessHttpPost(

        // Интерфейс для отправки и получения сообщений.
        _l0hEhutTBhugvy9vAMAKYYvLUbL textMessagesProvider,

        // Строка команды.
        string clientDataString
        )
    {

        // Парсим команду.
        var httpCommand = HttpPostRequest.Parse(clientDataString);

        if(httpCommand == null) throw new RtspException("Can't parse HttpPost command.");

        // The channel is disposed however the loop ends, whether through Dispose or an exception.
        using (var textMessager = textMessagesProvider.BuildEventWithSource(_netClient, _bytesMemoryManager, httpCommand.SessionCookie))
        {
            var base64MessageContent = httpCommand.Body;

            // When the POST carried no body in the first read, one more message is received before
            // giving up with RtspException.
            if (string.IsNullOrEmpty(base64MessageContent))
            {
                Logger._LeFMzWM1C5wd1bpPINAXuqHxwkL("Base64 Request before");
                base64MessageContent = textMessager.ReceiveMessage();
            }

            if(string.IsNullOrEmpty(base64MessageContent)) throw new RtspException("Can't parse HttpPost command : not found base64 content.");

            while (!_disposed)
            {
                // Преобразуем Base64 ключ в байты.
                var base64Bytes = Convert.FromBase64String(base64MessageContent);

                // декодируем результат.
                var base64String = System.Text.Encoding.UTF8.GetString(base64Bytes);

                // Отправляем декодированную строку.
                textMessager.SendMessage(base64String);

                // Получаем ответ
                base64MessageContent = textMessager.ReceiveMessage();
            }

        }
    }
}
