/*
 * Runs one WebSocket connection for a subclass: RunAsync stores the plugin context and hands
 * ReceiveLoopAsync to it, and the loop receives the connection, calls OnOpenedAsync, reads whole
 * messages into a growing buffer and passes each to OnMessageAsync. When the loop ends,
 * OnClosedAsync runs; OnErrorAsync gets failures the loop chooses to report. One cancellation
 * source is shared by the loop and every send method, so CloseAsync or the loop's exit stops them
 * all. The send and close methods use the connection field, which is set only when the receive
 * loop starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Network.WebSockets;

public abstract class WebSocketController : WebSocketHandlerBase
{
    private readonly CancellationTokenSource _cancellation;
    private IWebSocketConnection _connection;
    private IPluginContext _currentContext;
    private int _bufferSize;
    /// <summary>
    /// Read once per instance from the debug settings; a value of N megabytes gives N * 1048576
    /// bytes.
    /// </summary>
    public readonly int MaxMessageSize = DebugParams.Instance.DebugServerParams.MaxWebSocketMessageSizeMb * 1024 * 1024;
    private readonly IMcLogger _logger = LoggerFactory.GetLogger("WebSocketController");

    /// <summary>
    /// The default of 2621440 bytes is 2.5 MiB, and it is the starting size of the receive buffer.
    /// </summary>
    protected WebSocketController(int bufferSize = 2621440)
    {
        _cancellation = new CancellationTokenSource();
        BufferSize = bufferSize;
    }

    protected IPluginContext CurrentContext
    {
        get
        {
            return _currentContext;
        }

        set
        {
            _currentContext = value;
        }
    }

    public int BufferSize
    {
        get
        {
            return _bufferSize;
        }

        private set
        {
            _bufferSize = value;
        }
    }

    protected IMcLogger Logger
    {
        get
        {
            return _logger;
        }
    }

    /// <summary>
    /// Cancels first so any pending receive or send ends. The close itself uses
    /// CancellationToken.None so that cancellation does not abort it.
    /// </summary>
    public Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription)
    {
        _cancellation.Cancel();
        return _connection.CloseAsync(closeStatus, statusDescription, CancellationToken.None);
    }

    public Task SendAsync(byte[] data, bool endOfMessage)
    {
        return SendAsync(new ArraySegment<byte>(data), endOfMessage);
    }

    /// <summary>
    /// A send cut off by cancellation ends quietly instead of throwing. Other exceptions still
    /// reach the caller.
    /// </summary>
    public async Task SendAsync(ArraySegment<byte> data, bool endOfMessage)
    {
        try
        {
            await _connection.SendChunkAsync(data, endOfMessage, _cancellation.Token);
        }
        catch (TaskCanceledException)
        {
        }
    }

    public Task SendRawAsync(byte[] data, bool endOfMessage)
    {
        return SendRawAsync(new ArraySegment<byte>(data), endOfMessage);
    }

    /// <summary>
    /// Unlike SendAsync, a cancelled send here throws to the caller.
    /// </summary>
    public Task SendRawAsync(ArraySegment<byte> data, bool endOfMessage)
    {
        return _connection.SendAsync(data, endOfMessage, _cancellation.Token);
    }

    public Task SendMessageAsync(ArraySegment<byte> data, bool endOfMessage, WebSocketMessageType messageType)
    {
        return _connection.SendMessageAsync(data, messageType, endOfMessage, _cancellation.Token);
    }

    public async Task RunAsync(IPluginContext context)
    {
        CurrentContext = context;
        await context.ExecuteAsync(ReceiveLoopAsync);
    }

    protected virtual Task OnOpenedAsync()
    {
        return Task.CompletedTask;
    }

    protected virtual Task OnMessageAsync(byte[] data, WebSocketMessageType messageType)
    {
        return Task.CompletedTask;
    }

    protected virtual Task OnClosedAsync(WebSocketCloseStatus? closeStatus, string statusDescription)
    {
        return Task.CompletedTask;
    }

    protected virtual Task OnErrorAsync(Exception exception)
    {
        return Task.CompletedTask;
    }

    private async Task ReceiveLoopAsync(IWebSocketConnection connection)
    {
        _connection = connection;
        WebSocketCloseStatus webSocketCloseStatus = WebSocketCloseStatus.NormalClosure;
        try
        {
            await OnOpenedAsync();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "Ошибка в обработчике OnOpenedAsync.");
        }

        byte[] buffer = new byte[BufferSize];
        ReceivedMessage message;
        while (true)
        {
            try
            {
                // One buffer is reused across messages, and it keeps its grown size once it has
                // been enlarged, because the array returned with the message is kept.
                message = await ReceiveMessageAsync(_connection, buffer, _cancellation.Token);
                buffer = message.Data.Array;
                if (message.Data.Count > 0)
                {
                    // Copies the payload to its own array, because the next receive overwrites the
                    // shared buffer.
                    byte[] messageData = message.Data.ToArray();
                    await OnMessageAsync(messageData, message.Type);
                }

                if (message.Type == WebSocketMessageType.Close)
                {
                    break;
                }
            }
            catch (TaskCanceledException)
            {
                break;
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation from this controller's own source is a normal stop. Any other
                // cancellation is passed to OnErrorAsync.
                if (_cancellation.IsCancellationRequested)
                {
                    break;
                }

                await OnErrorAsync(ex);
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (WebSocketClosedException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Some COM error codes end the loop without calling OnErrorAsync, but every
                // exception here is still logged.
                if (ShouldReportError(ex))
                {
                    await OnErrorAsync(ex);
                }

                Logger.LogException(ex, "Ошибка в цикле обработки веб сокета.");
                break;
            }
        }

        // Cancels the shared source so sends still running stop before the connection is closed.
        if (!_cancellation.IsCancellationRequested)
        {
            _cancellation.Cancel();
        }

        try
        {
            // Failures are ignored here because the peer may already have closed or dropped the
            // connection.
            await _connection.CloseAsync(webSocketCloseStatus, string.Empty, CancellationToken.None);
        }
        catch
        {
        }

        try
        {
            await OnClosedAsync(_connection.CloseStatus, _connection.CloseStatusDescription);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "Ошибка в обработчике OnOpenedAsync.");
        }
    }

    /// <summary>
    /// Keeps reading frames into the space after the bytes already read until EndOfMessage. The
    /// result points at the possibly replaced array, with a count equal to the message length.
    /// </summary>
    private async Task<ReceivedMessage> ReceiveMessageAsync(IWebSocketConnection connection, byte[] buffer, CancellationToken cancellationToken)
    {
        int bytesRead = 0;
        WebSocketReceiveResult webSocketReceiveResult;
        do
        {
            webSocketReceiveResult = await connection.ReceiveAsync(new ArraySegment<byte>(buffer, bytesRead, buffer.Length - bytesRead), cancellationToken);
            bytesRead += webSocketReceiveResult.Count;
            // BufferSize is checked after every read. With the default size and an 8 MB limit
            // (8388608 bytes), the size doubles to 5242880 and then to 10485760, and the next read
            // throws.
            if (BufferSize >= MaxMessageSize)
            {
                throw new InternalBufferOverflowException(string.Format("The Buffer is to small to get the Websocket Message: {0} bytes", BufferSize));
            }

            // Grows the buffer only when it is full and the message has not ended. BufferSize is
            // an instance property, so later messages start at the larger size.
            if (bytesRead == buffer.Length && !webSocketReceiveResult.EndOfMessage)
            {
                BufferSize *= 2;
                Array.Resize(ref buffer, BufferSize);
                _logger.LogDebug(string.Format("The Buffer size was increased to {0} bytes.", BufferSize));
            }
        }
        while (!webSocketReceiveResult.EndOfMessage);
        return new ReceivedMessage(new ArraySegment<byte>(buffer, 0, bytesRead), webSocketReceiveResult.MessageType);
    }

    /// <summary>
    /// Returns false only for the three listed COM error codes. Every other exception is reported.
    /// </summary>
    private static bool ShouldReportError(Exception exception)
    {
        if (exception is COMException ex)
        {
            uint errorCode = (uint)ex.ErrorCode;
            if (errorCode == 2147942438 || errorCode == 2147943395 || errorCode == 2147943629)
            {
                return false;
            }
        }

        return true;
    }
}
