/*
 * Extension methods on CommonConfig and SingleServerConfig that reshape configurations and compare
 * them: cutting a config down to one server, renaming a server id, trimming it to what one user
 * may see, repairing dangling references and empty objects, dropping a server's channels, and
 * deciding whether two configs differ enough to matter. CutToSingleServersConfig and
 * ReplaceServerId work on deep copies and leave their input untouched, while
 * ConvertToSingleUserConfig, RepairConfig and RemoveServersChannelsFromConfig change the passed
 * config in place. Channel ids found while enumerating ChannelsBindings are collected and their
 * keys removed only after the loop, so that collection is not modified during its own enumeration.
 * The public comparison methods call private one-sided helpers in both argument orders to catch
 * differences on either side.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;

using System;
using System.Collections.Generic;
using System.Linq;
internal static class ConfigExtensions
{
    /// <summary>
    /// Works on a deep copy, so originalConfig is not changed. It keeps only the server serverId,
    /// then drops every channel for which serverId is neither the main, reserved nor replication
    /// server. Example: a binding with ServerId A and ReservedServerId B survives a cut for B,
    /// while a binding on A and C alone is removed.
    /// </summary>
    public static SingleServerConfig CutToSingleServersConfig(this CommonConfig originalConfig, Guid serverId)
    {
        CommonConfig config = originalConfig.GetDeepCopy();

        // ToList takes a snapshot before servers are removed. If serverId matches no server, every
        // server is removed.
        foreach (SecServer secServer in config.Servers.Where((secServer) => secServer.Id != serverId).ToList())
        {
            config.RemoveServer(secServer);
        }

        List<Guid> channels_ids = new List<Guid>();
        foreach (KeyValuePair<Guid, ChannelBindings> kvpbinding in config.ChannelsBindings)
        {

            ChannelBindings currentBindings = kvpbinding.Value;
            if (currentBindings.ServerId != serverId && currentBindings.ReservedServerId != serverId && currentBindings.ReplicationServerId != serverId)
            {
                channels_ids.Add(kvpbinding.Key);
                config.ChannelsConfig.RemoveSecChannel(kvpbinding.Key);
            }
            // Runs for every binding, kept ones included, so no channel in the result keeps map
            // dependencies.
            kvpbinding.Value.MapsList.Clear();
        }
        foreach (var id in channels_ids)
        {
            config.ChannelsBindings.Remove(id);
        }
        return new SingleServerConfig(config);
    }
    /// <summary>
    /// Works on a deep copy and throws InvalidOperationException from First if no server has
    /// oldServerId. The server is taken out, given the new Id and added back, then every binding
    /// role that pointed at oldServerId is redirected. Example: a binding with ServerId old and
    /// ReplicationServerId old ends with both set to serverId.
    /// </summary>
    public static SingleServerConfig ReplaceServerId(this SingleServerConfig config, Guid serverId, Guid oldServerId)
    {
        var copy = config.Config.GetDeepCopy();
        SecServer server = copy.Servers.First(a => a.Id == oldServerId);
        copy.RemoveServer(server);
        server.Id = serverId;
        copy.AddServer(server);
        foreach (KeyValuePair<Guid, ChannelBindings> kvp in copy.ChannelsBindings)
        {
            ChannelBindings channelBinding = kvp.Value;
            if (channelBinding.ServerId == oldServerId)
            {
                channelBinding.ServerId = serverId;
            }
            if (channelBinding.ReservedServerId == oldServerId)
            {
                channelBinding.ReservedServerId = serverId;
            }
            if (channelBinding.ReplicationServerId == oldServerId)
            {
                channelBinding.ReplicationServerId = serverId;
            }
        }
        return new SingleServerConfig(copy);
    }

    /// <summary>
    /// Приводит общий конфиг к конфигурации только для одного пользователя
    /// </summary>
    public static void ConvertToSingleUserConfig(this CommonConfig commonConfig, AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId)
    {
        // A superuser gets the full config unchanged, including SuperUser and SuperPass.
        if (commonConfig.CheckSuperUser(authInfo))
            return;

        var authUser = commonConfig.GetAuthorizedUser(authInfo);
        if (authUser == null)
        {
            throw new ServerNotAuthentificatedException("Ошибка авторизации.ConvertToSingleUserConfig.");
        }
        var AllButAuthUser = commonConfig.Users.Where(user => user.Id != authUser.Id).ToList();
        // FillCuttedUserInfo is called while the other users are still in the config, before the
        // loop below removes them.
        commonConfig.FillCuttedUserInfo(AllButAuthUser);
        foreach (User user in AllButAuthUser)
        {
            commonConfig.RemoveUser(user);
        }
        // Channels are filtered by the user's group before the other groups are removed.
        RemoveForbiddenInfoForUserGroup(commonConfig, authUser.Group);

        foreach (var group in commonConfig.UserGroups.Where(gr => gr.Id != authUser.Group.Id).ToList())
        {
            commonConfig.RemoveUserGroup(group);
        }

        // The stored superuser credentials are blanked so the trimmed config does not carry them.
        commonConfig.SuperUser = "";
        commonConfig.SuperPass = "";

        ReplaceConnectedServerUrlToReal(commonConfig, connectedServerUrl, connectedServerId);
    }

    /// <summary>
    /// Заменяет url подключенного сервера на реальный
    /// </summary>
    private static void ReplaceConnectedServerUrlToReal(CommonConfig commonConfig, string connectedServerUrl, Guid connectedServerId)
    {
        // An empty server id or empty url leaves the config as it is, and so does an id with no
        // matching server.
        if (connectedServerId == Guid.Empty || String.IsNullOrEmpty(connectedServerUrl))
            return;

        var server = commonConfig.GetServer(connectedServerId);
        if (server == null)
            return;

        // Host and port are both parsed before either is assigned, so a parsing failure leaves Ip
        // and Port unchanged and is only logged, not rethrown.
        try
        {
            var connectedServerHost = UrlHelper.GetHostFromUrl(connectedServerUrl);
            var connectedServerPort = UrlHelper.GetPortFromUrl(connectedServerUrl, 8080);

            commonConfig.Servers.First(a => a.Id == connectedServerId).Ip = connectedServerHost;
            commonConfig.Servers.First(a => a.Id == connectedServerId).Port = connectedServerPort;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogExceptionWithMessage(ex, "ConvertToSingleUserConfig. Ошибка при попытке сменить адрес сервера на адрес, к которому подключается клиент");
        }
    }

    /// <summary>
    /// Удаляет из конфига ссылки на отсутствующие сущности и пустые объекты.
    /// Если конфиг правильный и он не был изменен за время выполнения метода, обьекты останутся одними и теми же.
    /// </summary>
    public static void RepairConfig(this CommonConfig config, Boolean shouldRemoveNonBindedChannels)
    {
        // A snapshot of the servers, used for every existence check below.
        List<SecServer> servers = config.Servers.ToList();

        List<Guid> screwedBindingChannels = new List<Guid>();
        foreach (KeyValuePair<Guid, ChannelBindings> kvp in config.ChannelsBindings)
        {
            ChannelBindings channelBinding = kvp.Value;
            // The main server is missing. With shouldRemoveNonBindedChannels false this throws
            // partway through the loop, after earlier bindings may already have had their reserved
            // or replication ids cleared or their maps removed.
            if (servers.All(s => s.Id != channelBinding.ServerId))
            {
                if (!shouldRemoveNonBindedChannels)
                {
                    throw new GardalorException(String.Format("channel {0} doesn't attach to any server, FAIL save config", kvp.Key));
                }

                screwedBindingChannels.Add(kvp.Key);
                config.ChannelsConfig.RemoveSecChannel(kvp.Key);
            }
            // A reserved or replication id that names no existing server is reset to Guid.Empty
            // instead of removing the channel.
            if (servers.All(s => s.Id != channelBinding.ReservedServerId))
            {
                channelBinding.ReservedServerId = Guid.Empty;
            }
            if (servers.All(s => s.Id != channelBinding.ReplicationServerId))
            {
                channelBinding.ReplicationServerId = Guid.Empty;
            }
            // ToList captures the stale maps before MapRemoveSecMap changes the binding's map set.
            foreach (SecMap map in channelBinding.MapSecMaps().Where(map => !config.SecMaps.Contains(map)).ToList())
            {
                //удаляем не существующие мапы из зависимостей канала 
                LoggerHub.Logger.LogInfo(String.Format("REPAIR CONFIG: Удаляем профиль {0} из зависимостей канала {1}", map.Name, kvp.Key));
                channelBinding.MapRemoveSecMap(map);
            }
        }
        foreach (Guid id in screwedBindingChannels)
        {
            config.ChannelsBindings.Remove(id);
        }

        // With exactly one server, that server is never left marked as a replication server.
        if (config.Servers.Count() == 1)
        {
            config.GetServer(config.Servers.First().Id).IsReplicationServer = false;
        }

        //удаляем все объекты, в которых отсутствуют каналы за исключением рутового
        foreach (Guid secObjectId in config.ChannelsConfig.SecObjects.Where(secObject=>secObject.ChannelsCount == 0).
            Select(secObject => secObject.Id).ToList())
        {
            if (secObjectId.Equals(config.ChannelsConfig.RootSecObject.Id)) continue;
            // An id no longer present when it is reached is skipped rather than passed to
            // RemoveSecObject.
            var objectToRemove = config.ChannelsConfig.SecObjects.FirstOrDefault(a => a.Id == secObjectId);
            if (objectToRemove == null) continue;
            LoggerHub.Logger.LogInfo(String.Format("REPAIR CONFIG: Удаляем пустой объект {0}", objectToRemove.Name));
            config.ChannelsConfig.RemoveSecObject(secObjectId);
        }

    }

    /// <summary>
    /// Removes the channels whose main server is serverId and clears serverId from the reserved and
    /// replication roles of the others. The server itself stays in the config.
    /// </summary>
    public static void RemoveServersChannelsFromConfig(this CommonConfig config, Guid serverId)
    {
        List<Guid> screwedBindingChannels = new List<Guid>();
        foreach (KeyValuePair<Guid, ChannelBindings> kvp in config.ChannelsBindings)
        {
            ChannelBindings channelBinding = kvp.Value;
            if (channelBinding.ServerId == serverId)
            {
                screwedBindingChannels.Add(kvp.Key);
                config.ChannelsConfig.RemoveSecChannel(kvp.Key);
            }
            if (channelBinding.ReservedServerId == serverId)
            {
                channelBinding.ReservedServerId = Guid.Empty;
            }
            if (channelBinding.ReplicationServerId == serverId)
            {
                channelBinding.ReplicationServerId = Guid.Empty;
            }
        }
        foreach (Guid id in screwedBindingChannels)
        {
            config.ChannelsBindings.Remove(id);
        }

        //удаляем все объекты, в которых отсутствуют каналы за исключением рутового
        foreach (Guid secObjectId in config.ChannelsConfig.SecObjects.Where(secObject=>secObject.ChannelsCount == 0).
            Select(secObject => secObject.Id).ToList())
        {
            // Unlike RepairConfig, no lookup precedes removal, so every captured non-root id goes
            // straight to RemoveSecObject.
            if (secObjectId.Equals(config.ChannelsConfig.RootSecObject.Id)) continue;
            config.ChannelsConfig.RemoveSecObject(secObjectId);
        }
    }

    /// <summary>
    /// Проверяет  необходимо ли сменить BackupRevId.
    /// Имеет значение только порядок в котором передаются аргументы.
    /// </summary>
    public static bool NeedChangeBackupRevId(this CommonConfig oldConfig, CommonConfig newConfig)
    {
        // A null on either side counts as "no change".
        if (newConfig == null)
            return false;

        if (oldConfig == null)
            return false;

        // Cheap checks come first: the config id and the server, channel and plan counts. Plans
        // are compared only by count.
        if (newConfig.Id != oldConfig.Id)
            return true;

        if (newConfig.ServersCount != oldConfig.ServersCount)
            return true;

        if (newConfig.ChannelsConfig.SecChannelsCount != oldConfig.ChannelsConfig.SecChannelsCount)
            return true;

        if (newConfig.Plans.Count != oldConfig.Plans.Count)
            return true;

        // Each helper looks only at the entries of its second argument, so both orders are needed.
        // Example: with channels old {A,B} and new {A,C}, the counts match, but
        // old.IsChannelsDifferent(new) finds C missing from old.
        if (oldConfig.IsChannelsDifferent(newConfig))
            return true;

        if (newConfig.IsChannelsDifferent(oldConfig))
            return true;

        if (oldConfig.AreUsersDifferent(newConfig))
            return true;

        if (newConfig.AreUsersDifferent(oldConfig))
            return true;

        if (oldConfig.AreServersDifferent(newConfig))
            return true;

        if (newConfig.AreServersDifferent(oldConfig))
            return true;

        return false;
    }

    /// <summary>
    /// Same null rule as NeedChangeBackupRevId. Users are compared by presence and PassHash, and
    /// groups by presence and UserGroup.Equals, each in both directions.
    /// </summary>
    public static bool AreUsersAndGroupsDifferent(this CommonConfig oldConfig, CommonConfig newConfig)
    {
        if (newConfig == null)
            return false;

        if (oldConfig == null)
            return false;

        if (oldConfig.AreUsersDifferent(newConfig))
            return true;

        if (newConfig.AreUsersDifferent(oldConfig))
            return true;

        if (newConfig.AreUserGroupsDifferent(oldConfig))
            return true;

        if (oldConfig.AreUserGroupsDifferent(newConfig))
            return true;

        return false;
    }

    /// <summary>
    /// A superuser may always configure. Unknown credentials give false, and any other user gets
    /// the CanConfigure flag of their group.
    /// </summary>
    public static bool CanConfigure(this CommonConfig config, AuthInfo requestAuth)
    {
        if (config.CheckSuperUser(requestAuth))
            return true;

        User authorizedUser = config.GetAuthorizedUser(requestAuth);
        if (authorizedUser == null)
            return false;
        return authorizedUser.Group.CanConfigure;
    }

    /// <summary>
    /// Accepts either a regular user recognised by GetAuthorizedUser or the superuser.
    /// </summary>
    public static bool IsCorrectAuthInfo(this CommonConfig config, AuthInfo authInfo)
    {
        return config.GetAuthorizedUser(authInfo) != null || config.CheckSuperUser(authInfo);
    }

    /// <summary>
    /// Removes a channel only when the group is forbidden both realtime and archive access. A
    /// channel forbidden in just one of them stays. The bindings of removed channels stay in
    /// ChannelsBindings.
    /// </summary>
    static void RemoveForbiddenInfoForUserGroup(this CommonConfig commonConfig, UserGroup userGroup)
    {
        var channelsToRemove = new List<Guid>();
        foreach (var secChannel in commonConfig.ChannelsConfig.SecChannels)
        {
            var binding = commonConfig.ChannelsBindings[secChannel.Id];
            if (binding.ForbiddenGroupsRT.Contains(userGroup) && binding.ForbiddenGroupsArchive.Contains(userGroup))
                channelsToRemove.Add(secChannel.Id);
        }
        foreach (Guid channelId in channelsToRemove)
        {
            commonConfig.ChannelsConfig.RemoveSecChannel(channelId);
        }

        // Notification is sent once, after all removals.
        commonConfig.NotifyChannelsConfigChanged();
    }

    /// <summary>
    /// Returns true if a channel of config2 is missing from config1 or has a different IsDisabled
    /// value. Channels present only in config1 are not detected here.
    /// </summary>
    private static bool IsChannelsDifferent(this CommonConfig config1, CommonConfig config2)
    {
        foreach (var secChannel in config2.ChannelsConfig.SecChannels)
        {
            if (!config1.ChannelsConfig.SecChannels.Any(channel => channel.Id == secChannel.Id))
                return true;

            if (config1.ChannelsConfig.SecChannels.First(channel => channel.Id == secChannel.Id).IsDisabled != secChannel.IsDisabled)
                return true;
        }
        return false;
    }
    /// <summary>
    /// For each server of newConfig, this checks that it exists in oldConfig with the same Port and
    /// Ip. It also checks that both configs list the same ids of replication channels and of
    /// reserved channels for it, with extras on either side counted as a difference. Servers only
    /// in oldConfig are caught by the reversed call.
    /// </summary>
    private static bool AreServersDifferent(this CommonConfig oldConfig, CommonConfig newConfig)
    {
        foreach (var server in newConfig.Servers)
        {
            if (!oldConfig.HasServer(server.Id))
                return true;

            if (oldConfig.GetServer(server.Id).Port != server.Port)
                return true;

            if (oldConfig.GetServer(server.Id).Ip != server.Ip)
                return true;

            var newReplicationChannels = newConfig.GetReplicationChannels(server.Id);
            var oldReplicationChannels = oldConfig.GetReplicationChannels(server.Id);
            if (newReplicationChannels.Any(newReplicationChannel => oldReplicationChannels.All(a => a.Id != newReplicationChannel.Id)))
                return true;
            if (oldReplicationChannels.Any(oldReplicationChannel => newReplicationChannels.All(a => a.Id != oldReplicationChannel.Id)))
                return true;

            var newReservedChannels = newConfig.GetServerReservedChannels(server.Id);
            var oldReservedChannels = oldConfig.GetServerReservedChannels(server.Id);

            if (newReservedChannels.Any(newReservedChannel => oldReservedChannels.All(a => a.Id != newReservedChannel.Id)))
                return true;
            if (oldReservedChannels.Any(oldReservedChannel => newReservedChannels.All(a => a.Id != oldReservedChannel.Id)))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Walks oldConfig's users only. A user is different when missing from newConfig or when the
    /// PassHash differs. Other user fields are not compared.
    /// </summary>
    private static bool AreUsersDifferent(this CommonConfig oldConfig, CommonConfig newConfig)
    {
        foreach (var user in oldConfig.Users)
        {
            if (!newConfig.UserExists(user.Id))
                return true;

            if (newConfig.Users.First(a => a.Id == user.Id).PassHash != user.PassHash)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Walks oldConfig's groups only and relies on UserGroup.Equals for the field comparison.
    /// </summary>
    private static bool AreUserGroupsDifferent(this CommonConfig oldConfig, CommonConfig newConfig)
    {
        foreach (var userGroup in oldConfig.UserGroups)
        {
            if (!newConfig.UserGroupExists(userGroup.Id))
                return true;

            if (!newConfig.UserGroups.First(a => a.Id == userGroup.Id).Equals(userGroup))
                return true;
        }
        return false;
    }
}
