/*
 * Declares an incoming request that reports whether it is a WebSocket request, exposes its headers
 * and session, and accepts with a connection handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IWebSocketRequest
{
    bool IsWebSocketRequest { get; }

    IReadOnlyDictionary<string, string> Headers { get; }

    IWebSocketSession Session { get; }

    Task AcceptWebSocketAsync(Func<IWebSocketConnection, Task> handler);
}
