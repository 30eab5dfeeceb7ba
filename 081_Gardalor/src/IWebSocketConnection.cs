/*
 * Wraps a WebSocket connection: it reports the close status and its description, sends data as
 * fragments, as whole messages or with an explicit message type, receives into a caller's buffer,
 * and closes with a status. The send, receive and close calls each take a cancellation token.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

public interface IWebSocketConnection
{
  WebSocketCloseStatus? CloseStatus { get; }

  string CloseStatusDescription { get; }

  Task SendFragmentAsync(ArraySegment<byte> buffer, bool endOfMessage, CancellationToken cancellationToken);

  Task SendMessageAsync(ArraySegment<byte> buffer, bool endOfMessage, CancellationToken cancellationToken);

  Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

  Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

  Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
}
