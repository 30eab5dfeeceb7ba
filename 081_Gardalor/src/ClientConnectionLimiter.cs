/*
 * Decides whether a user's new client connection exceeds its group's per-user limit, and keeps a
 * remote client registry in sync when local connections go away. Limit checks and config-change
 * handling take turns through a single-slot semaphore. When the common config changes, users whose
 * limit settings changed or vanished lose their local connections, and those connections are then
 * synced to the registry. Connections the local storage reports as lost are synced the same way,
 * through a subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;

class ClientConnectionLimiter : IService, IClientConnectionLimiter
{
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IRemoteClientRegistry2 _remoteClientRegistry;
    private readonly ConnectedClientsInfoStorage _connectedClientsInfoStorage;
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Snapshot of each user's limit level and enabled flag from the last config change, used to
    /// detect which users' settings differ.
    /// </summary>
    private Dictionary<string, ChannelStatusKey> _userLimits = new Dictionary<string, ChannelStatusKey>();

    public ClientConnectionLimiter(
        ISingleServerConfigReader singleServerConfigReader, IRemoteClientRegistry2 multiServerClientConnectionsService,
        ConnectedClientsInfoStorage singleServerConnectedClientsInfoStorage, ICommonConfigReader commonConfigReader)
    {
        _singleServerConfigReader = singleServerConfigReader;
        _remoteClientRegistry = multiServerClientConnectionsService;
        _connectedClientsInfoStorage = singleServerConnectedClientsInfoStorage;
        _commonConfigReader = commonConfigReader;
        _connectedClientsInfoStorage.SubscribeOnLostConnections(RemoveLostConnections);
        commonConfigReader.ConfigOnServerChanged += SetCommonConfigChanged;
    }
    
    public async Task<bool> IsClientConnectionsLimitReachedAsync(User user, Guid clientId)
    {
        // An empty client id or a disabled limit means "not reached" right away, without taking
        // the semaphore.
        if (clientId == Guid.Empty || !user.Group.IsLimitOfClientConnectionsPerUserEnabled)
            return false;

        try
        {
            await _semaphore.WaitAsync(); 

            var serverId = _singleServerConfigReader.TryGetServerId();
            var connectedClientIds =
                _connectedClientsInfoStorage.GetConnectedClientIds(user.Name);

            // A client that is already connected is never counted against the limit again.
            if (connectedClientIds.Contains(clientId))
                return false;

            // Local count check first: with a limit of 3 and 3 connected ids, 3 < 3 is false, so
            // the limit is reached without asking the registry. Below that, a refused registry add
            // means reached.
            if (!(connectedClientIds.Count < user.Group.LimitOfClientConnectionsPerUser))
                return true;

            var isLimitReached = !await _remoteClientRegistry.TryAddClientConnectionAsync(serverId, clientId, user);

            return isLimitReached;
        }
        catch
        {
            // Any failure is logged and treated as "not reached", so errors do not block the
            // connection.
            LoggerFactory.LogError("Ошибка при получении информации о достижении лимита подключений");
            return false;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Runs as async void from the config event, so all exceptions are caught here.
    /// </summary>
    private async void SetCommonConfigChanged()
    {
        try
        {
            await _semaphore.WaitAsync();

            var newLimits = 
                _commonConfigReader.GetCommonConfig().Users.ToDictionary(
                    user => user.Name, user => new ChannelStatusKey
                    {
                        Level = user.Group.LimitOfClientConnectionsPerUser,
                        IsEnabled = user.Group.IsLimitOfClientConnectionsPerUserEnabled
                    });

            var sended = new List<string>();
            // Only users in the previous snapshot are compared, so users new to the config are
            // never added to the list. On the first change the snapshot is empty, so only the
            // baseline is stored.
            foreach (string userName in _userLimits.Keys)
            {
                var oldLimit = _userLimits[userName];
                ChannelStatusKey newLimit;

                if (!newLimits.TryGetValue(userName, out newLimit) || !oldLimit.IsSameAs(newLimit))
                {
                    sended.Add(userName);
                }
            }

            _userLimits = newLimits;

            // The connections are collected before removal so they can still be synced afterwards.
            var connections =
                _connectedClientsInfoStorage.GetConnections().Where(c => sended.Contains(c.UserName)).ToList();

            _connectedClientsInfoStorage.RemoveUsersConnections(sended);

            if(connections.Count != 0 )
                await SyncRemoteConnectionsAsync(connections);
        }
        catch
        {
            LoggerFactory.LogError("Ошибка при удалении клиентских подключений после применения конфиги");
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Called by the storage with the connections it lost. This path does not take the semaphore.
    /// </summary>
    private async void RemoveLostConnections(List<RemoteConnectionInfo> removedConnections)
    {
        try
        {
            await SyncRemoteConnectionsAsync(removedConnections);
        }
        catch
        {
            LoggerFactory.LogError("Ошибка при синхронизации потерянных клиентских подключений");
        }
    }

    private async Task SyncRemoteConnectionsAsync(List<RemoteConnectionInfo> c)
    {
        // The registry receives this server's id together with the connection list.
        var serverId = _singleServerConfigReader.TryGetServerId();
        await _remoteClientRegistry.SyncRemoteConnections(serverId, c);
    }
}
