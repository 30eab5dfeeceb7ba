/*
 * Declares a singleton-registered, disposable service that takes asynchronous snapshots, opens
 * channels for a client with given authorization and mode, reports open state, and lists channels.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

[ServiceRegMode(ServiceRegModeAttribute.Mode.Singleton)]
internal interface IChannelService : IService, IDisposable
{
    Task<IChannelSnapshot> GetSnapshotAsync(CancellationToken cancellationToken);

    bool TryOpenChannel(Guid channelId, Guid clientId, AuthInfo authInfo, bool isArchiveMode);

    bool IsChannelOpen(Guid channelId);

    IEnumerable<IChannelInfo> GetChannels();
}
