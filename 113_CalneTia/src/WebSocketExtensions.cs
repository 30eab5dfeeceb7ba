/*
 * Wraps a ClientWebSocket for exchanging whole UTF-8 text messages. ConnectAsync opens ws or wss
 * to the fixed /wsapi path and returns a wrapper only after the handshake succeeds. SendTextAsync
 * sends each string as one final frame, and ReceiveTextAsync joins fragments until the end of the
 * message. Dispose closes the socket, then raises Disposed.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;


public class WebSocketClient : IDisposable
{
    private readonly ClientWebSocket client;
    private readonly string endpoint;
    /// <summary>
    /// Reused by every receive, so concurrent ReceiveTextAsync calls on one instance would
    /// overwrite each other's data; a fragment larger than 1 MiB is read in several loop passes.
    /// </summary>
    private readonly byte[] ReceiverBuffer = new byte[1 * 1024 * 1024];
    public string Host => this.endpoint;

    public event EventHandler Disposed;

    private WebSocketClient(ClientWebSocket e, string s)
    {
        this.endpoint = s;
        this.client = e;
    }

    public static async Task<WebSocketClient> ConnectAsync(string serverAddress, bool useSSL, CancellationToken cancellationToken, string endpoint)
    {
        string schema = useSSL ? "wss" : "ws";
        string url = $"{schema}://{serverAddress}/wsapi";
        var uri = new Uri(url);
        var client = new ClientWebSocket();

        try
        {
            await client.ConnectAsync(uri, cancellationToken);
        }
        catch
        {
            // Disposes the socket before rethrowing, because no wrapper exists yet to own it.
            client.Dispose();
            throw;
        }

        return new WebSocketClient(client, endpoint);
    }

    public async Task SendTextAsync(string e, CancellationToken cancellationToken)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(e);
        var segment = new ArraySegment<byte>(bytes);
        await this.client.SendAsync(segment, WebSocketMessageType.Text, true, cancellationToken);
    }

    public async Task<string> ReceiveTextAsync(CancellationToken cancellationToken)
    {
        var segment = new ArraySegment<byte>(ReceiverBuffer);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        WebSocketReceiveResult result;
        var decoder = System.Text.Encoding.UTF8.GetDecoder();
        do
        {
            result = await this.client.ReceiveAsync(segment, cancellationToken);
            // One decoder spans all fragments, so a multi-byte UTF-8 character split across
            // fragments is carried over to the next fragment.
            char[] pack = new char[decoder.GetCharCount(segment.Array, segment.Offset, result.Count, result.EndOfMessage)];
            decoder.GetChars(segment.Array, segment.Offset, result.Count, pack, 0, result.EndOfMessage);
            sb.Append(pack);

            // A close frame comes back with zero bytes and sets CloseStatus, so the loop throws
            // instead of returning an empty or partial message.
            if (this.client.CloseStatus.HasValue)
                throw new WebSocketClosedException(this.client.CloseStatus.Value);
        }
        while (!result.EndOfMessage);

        return sb.ToString();
    }

    public void Dispose()
    {
        // Blocks until the close handshake finishes when the socket is still open; the Disposed
        // event fires only after the socket is closed and disposed.
        if (client.State == WebSocketState.Open || client.State == WebSocketState.CloseReceived)
        {
            try
            {
                // Wait wraps failures in AggregateException; a WebSocketException inside is
                // swallowed so disposal still happens.
                client.CloseAsync(WebSocketCloseStatus.NormalClosure, "Normal", CancellationToken.None).Wait();
            }
            catch (AggregateException ex) when (ex.InnerException is WebSocketException)
            {
            }
        }
        client.Dispose();

        this.OnClosed();
    }

    protected virtual void OnClosed()
    {
        Disposed?.Invoke(this, EventArgs.Empty);
    }
}

class WebSocketClosedException : Exception
{
    public WebSocketClosedException(WebSocketCloseStatus e) : base(
        $"Websocket connection closed with status: {e}"
    )
    {}
}
