/*
 * Extends a WebSocket session with an enabled flag, read-only string properties, a host connection
 * and an asynchronous way to run an action against a connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IPluginContext : IWebSocketSession
{
    bool IsEnabled { get; }

    IReadOnlyDictionary<string, string> Properties { get; }

    ClientConnection Host { get; }

    Task ExecuteAsync(Func<IWebSocketConnection, Task> action);
}
