using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using Gardalor.CloudProviding;

/// <summary>
/// The base of the classes the web-socket host hands a connection to (WebSocketController).
/// </summary>
public abstract class WebSocketHandlerBase
{
}

/// <summary>
/// One whole message read from a web socket: its bytes and its type.
/// </summary>
public struct ReceivedMessage
{
    public ReceivedMessage(ArraySegment<byte> data, WebSocketMessageType type)
    {
        Data = data;
        Type = type;
    }

    public ArraySegment<byte> Data { get; }

    public WebSocketMessageType Type { get; }
}

/// <summary>
/// The path a web-socket connection class is served on, under the host's "webapi" path.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class RoutePrefixAttribute : Attribute
{
    public RoutePrefixAttribute(string prefix)
    {
        Prefix = prefix;
    }

    public string Prefix { get; }
}

/// <summary>
/// The client side of an accepted web socket: whether it came over TLS, the client, and its upgrade request's headers.
/// </summary>
public interface IWebSocketSession
{
    bool IsSecure { get; }

    ClientConnection Client { get; }

    IReadOnlyDictionary<string, string> Headers { get; }
}

