/*
 * Keeps a websocket connection open on a background task started by the listener's constructor,
 * reads text messages, turns each one that parses as an AccessEvent into an EventReceived
 * notification, and on any exception logs it and reconnects. The loop runs until Dispose cancels
 * the shared token source. Two exception types carry an HTTP or login failure together with the
 * server response in their messages.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalneTia.Common;

public class BiostarEventListener : IDisposable
{
    readonly WebSocketConnector websocketClient;

    // > Generic cancellation source
    readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    // > Constructor
    public BiostarEventListener(WebSocketConnector webSocketClient)
    {
        websocketClient = webSocketClient;

        // Fire-and-forget task: EventReceived handlers run on this thread-pool thread, not the
        // caller's.
        _ = Task.Run(async () =>
        {
            while (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    // The outer loop reconnects after any failure, and the using block disposes
                    // the client whenever the inner loop exits through an exception.
                    using (var client = await websocketClient.KeepConnectedAsync(_cancellationTokenSource.Token))
                    {
                        while (!_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            var serverMessage = await client.ReceiveTextAsync(_cancellationTokenSource.Token);
                            // A message that fails to parse is logged and skipped without dropping
                            // the connection.
                            if (TryParseJson(serverMessage, out var serverMessageObj))
                            {
                                this.OnEventsReceived(serverMessageObj);
                            }
                        }
                    } // Disconnect on any problem
                }
                catch (Exception ex)
                {
                    AppLogger.Logger.LogException(ex, "CalneTia. Error receiving events.");
                }
            }
        }, _cancellationTokenSource.Token);


    }
    private static bool TryParseJson(string serverMessage, out AccessEvent entities)
    {
        entities = null;
        if (!EventParser.TryParseEvent(serverMessage, out var serverMessageObj))
        {
            AppLogger.Logger.LogDebug($"Can't parse Json message:\r\n{serverMessage} ");
            return false;
        }

        // determine an entity type.
        entities = ((object)serverMessageObj as AccessEvent);
        if (entities == null)
        {
            AppLogger.Logger.LogDebug($"Received unknown entity:\r\n{serverMessage} ");
            return false;
        }
        return true;
    }

    // > Event dispatch
    protected virtual void OnEventsReceived(AccessEvent e)
    {
        EventReceived?.Invoke(this, e);
    }
    public event EventHandler<AccessEvent> EventReceived;
    public void Dispose()
    {
        // Ends both loops at their next token check and cancels pending awaits that were given the
        // token.
        _cancellationTokenSource.Cancel();
    }
}
public class HttpApiException : Exception
{
    public HttpApiException(string action, HttpRequestException ex, string url, string response) : base($"{action}\r\n Url: {url}\r\n Response:{response}", ex)
    {
    }
}
public class LoginSessionException : Exception
{
    public LoginSessionException(string response) : base($"Biostar. Error creating login session. Response:{response}")
    {
    }
}
