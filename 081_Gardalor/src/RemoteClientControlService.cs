/*
 * Declares the remote-client control contracts. A registry and a store track which client ids are
 * connected to which server and user, and an async registry adds clients and updates a server's
 * connection list. Further contracts cover a notifier that sends text to one client, a directory
 * of client and server details, and an abstraction over a WebSocket connection and its socket.
 * Client connections are identified by a client Guid together with a server Guid, and connection
 * lists are passed per server as lists of RemoteConnectionInfo.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;

internal interface IClientConnectionRegistry : IService
{
    bool TryAddClientConnection(User user, Guid clientId, Guid serverId);

    void DisconnectClient(Guid clientId);

    void DisconnectClient(List<RemoteConnectionInfo> connections, Guid serverId);

    /// <summary>
    /// Takes the whole connection list for one server at once rather than a single client.
    /// </summary>
    void ReplaceClientConnections(Guid serverId, List<RemoteConnectionInfo> connections);
}

internal interface IClientConnectionStore
{
    List<Guid> GetClientIdsByGroup(string group);

    List<RemoteConnectionInfo> GetConnectionInfos(Guid serverId);

    bool TryAddClient(string userName, Guid clientId, Guid serverId);

    void RemoveClient(string userName, Guid clientId, Guid serverId);

    /// <summary>
    /// Tags are set per client id alone, while the add and remove calls also take the user name and
    /// server id.
    /// </summary>
    void SetClientTags(List<string> tags, Guid clientId);

    void ApplyConnections(Guid serverId, IEnumerable<RemoteConnectionInfo> connections);

    void ClearConnections(Guid serverId);
}

internal interface IRemoteClientRegistry : IService
{
    Task<bool> TryAddClientConnectionAsync(Guid serverId, Guid clientId, User user);

    Task UpdateClientConnections(Guid serverId, List<RemoteConnectionInfo> connections);
}

internal interface IClientNotifier
{
    void NotifyClient(Guid clientId, string message);
}

public interface IClientServerDirectory : IService
{
    IEnumerable<Guid> GetClientIds();

    string GetClientName(Guid clientId);

    int GetClientPort(Guid clientId);

    Guid GetDefaultServerId();

    bool HasClient(string clientName);

    bool IsEnabled();

    string GetServerName();

    string GetServerVersion();

    ServerUrls GetServerUrls(Guid serverId);
}

internal static class ClientTypes
{
    public const string WebClientType = "Web";
}

public interface IWebSocketConnectionContext
{
    Task HandleConnectionAsync(Func<IWebSocket, Task> handler);

    IReadOnlyDictionary<string, string> Headers { get; }

    bool IsAuthenticated { get; }

    VideoSession Session { get; }
}

public interface IWebSocket
{
    string CloseStatusDescription { get; }

    /// <summary>
    /// Nullable, so the socket can report that there is no close status.
    /// </summary>
    WebSocketCloseStatus? CloseStatus { get; }

    Task SendTextAsync(ArraySegment<byte> buffer, bool endOfMessage, CancellationToken cancellationToken);

    Task SendBinaryAsync(ArraySegment<byte> buffer, bool endOfMessage, CancellationToken cancellationToken);

    /// <summary>
    /// General send that takes the message type explicitly, alongside the text-only and binary-only
    /// variants above.
    /// </summary>
    Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

    Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

    Task CloseAsync(WebSocketCloseStatus closeStatus, string webSocketCloseReason, CancellationToken cancellationToken);
}
