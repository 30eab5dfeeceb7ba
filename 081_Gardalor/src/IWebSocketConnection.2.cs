/*
 * Declares a WebSocket connection with close status, closing, receiving into a buffer, and several
 * ways to send byte segments.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

public interface IWebSocketConnection
{
    /// <summary>
    /// Nullable, so the connection can report that no close status is known.
    /// </summary>
    WebSocketCloseStatus? CloseStatus { get; }
    string CloseStatusDescription { get; }

    Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);

    Task SendMessageAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

    Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike SendMessageAsync these take no message type; the parameter names mark this one for
    /// text and the next for binary data.
    /// </summary>
    Task SendAsync(ArraySegment<byte> textBuffer, bool endOfMessage, CancellationToken cancellationToken);

    Task SendChunkAsync(ArraySegment<byte> binaryBuffer, bool endOfMessage, CancellationToken cancellationToken);
}
