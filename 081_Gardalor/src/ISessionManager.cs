/*
 * A singleton, disposable session registry: clients register under a server with auth info and a
 * remote flag, and callers await queued event items, cancellable by token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;

[ServiceRegMode(ServiceRegModeAttribute.Mode.Singleton)]
internal interface ISessionManager : IService, IDisposable
{
    Task<EventQueueItem> DequeueAsync(CancellationToken cancellationToken);

    bool TryRegister(Guid serverId, Guid clientId, AuthInfo authInfo, bool isRemote);

    /// <summary>
    /// Lookup is by client id alone, without a server id.
    /// </summary>
    bool IsRegistered(Guid clientId);

    IEnumerable<SessionInfo> GetSessions();
}
