/*
 * Extension methods over CommonConfig that trim, repair and compare configurations.
 * CutToSingleServersConfig and ReplaceServerId work on deep copies and return a new
 * SingleServerConfig. ConvertToSingleUserConfig, RepairConfig and RemoveServersChannelsFromConfig
 * edit the passed config in place. The cleanup methods share one pattern: walk ChannelsBindings,
 * remove the channel from ChannelsConfig at once, collect its key, and delete the binding entries
 * only after the loop. NeedChangeBackupRevId and AreUsersAndGroupsDifferent call one-way private
 * comparers in both directions, so items present on only one side are found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;

// ReSharper disable once CheckNamespace - чтобы не нужно было для использования
// делать лишние юзинги

// ReSharper disable once CheckNamespace
internal static class ConfigExtensions
    {
    /// <summary>
    /// Keeps only the server with serverId, and only the channels whose main, reserved or
    /// replication server is that server. originalConfig itself is not changed, because all edits
    /// go to the deep copy.
    /// </summary>
    public static SingleServerConfig CutToSingleServersConfig(this CommonConfig originalConfig, Guid serverId)
        {
        CommonConfig newConfig = originalConfig.GetDeepCopy();

        // ToList takes a snapshot so RemoveServer can change Servers while the loop runs. If
        // serverId matches no server, every server is removed.
        foreach (SecServer server in newConfig.Servers.Where(secServer => secServer.Id != serverId).ToList())
            {
            newConfig.RemoveServer(server);
            }

        var channelsForRemove= new List<Guid>();
        foreach (var bindKeyValue in newConfig.ChannelsBindings)
            {
            var bindings = bindKeyValue.Value;
            if (bindings.ServerId != serverId
                && bindings.ReservedServerId != serverId
                && bindings.ReplicationServerId != serverId)
                {
                // The key is only collected here. The binding entry is removed after the loop so
                // ChannelsBindings is not changed while it is being enumerated. Example: a binding
                // with ServerId=A, ReservedServerId=B and ReplicationServerId=Empty is kept when
                // serverId is B.
                channelsForRemove.Add(bindKeyValue.Key);
                newConfig.ChannelsConfig.RemoveSecChannel(bindKeyValue.Key);
                }
            // Runs for every binding, kept or removed, so no channel in the result carries a maps
            // list.
            bindKeyValue.Value.MapsList.Clear();
            }

        foreach (var key in channelsForRemove)
            {
            newConfig.ChannelsBindings.Remove(key);
            }

        return new SingleServerConfig(newConfig);
        }

    /// <summary>
    /// Заменить Id сервера.
    /// </summary>
    /// <param name="config"></param>
    /// <param name="serverId"></param>
    /// <param name="oldServerId"></param>
    /// <returns></returns>
    public static SingleServerConfig ReplaceServerId(this SingleServerConfig config, Guid serverId, Guid oldServerId)
        {
        // Works on a deep copy, so the passed config is left as it was. First throws if no server
        // has oldServerId.
        CommonConfig newCommonConfig = config.Config.GetDeepCopy();

        SecServer servertToReplace = newCommonConfig.Servers.First(a => a.Id == oldServerId);
        // The server is removed under its old Id, given the new Id, and then added back, rather
        // than having its Id changed while it is still held in the config.
        newCommonConfig.RemoveServer(servertToReplace);
        servertToReplace.Id = serverId;
        newCommonConfig.AddServer(servertToReplace);

        // Each of the three server references is checked on its own. A binding that names the old
        // server as both main and reserved gets both references rewritten.
        foreach (var keyValue in newCommonConfig.ChannelsBindings)
            {
            ChannelBindings bindings = keyValue.Value;
            if (bindings.ServerId == oldServerId) bindings.ServerId = serverId;
            if (bindings.ReservedServerId == oldServerId) bindings.ReservedServerId = serverId;
            if (bindings.ReplicationServerId == oldServerId) bindings.ReplicationServerId = serverId;
            }

        return new SingleServerConfig(newCommonConfig);
        }

    /// <summary>
    /// Edits commonConfig in place so that it holds only what the given user may see. If
    /// authorization fails, ServerNotAuthentificatedException is thrown before any edit is made.
    /// </summary>
    public static void ConvertToSingleUserConfig(this CommonConfig commonConfig, AuthInfo authInfo,
        string connectedServerUrl, Guid connectedServerId)
        {
        // если суперюзер, то можно все оставить, это равнозначно
        if (commonConfig.SuperUser == authInfo.UserName
            && commonConfig.SuperPass.Equals(authInfo.Password, StringComparison.OrdinalIgnoreCase))
            return;

        // убираем всех пользователей, кроме одноо конкретного пользователя
        User authUser = commonConfig.GetAuthorizedUser(authInfo);
        if (authUser == null) throw new ServerNotAuthentificatedException("Ошибка авторизации.ConvertToSingleUserConfig.");

        foreach (User user in commonConfig.Users.Where(user => user.Id != authUser.Id).ToList())
            commonConfig.RemoveUser(user);

        // Drops the channels that are forbidden to this group for both real-time and archive
        // access.
        commonConfig.RemoveForbiddenInfoForUserGroup(authUser.Group);

        foreach (UserGroup userGroup in commonConfig.UserGroups.Where(gr => gr.Id != authUser.Group.Id).ToList())
            commonConfig.RemoveUserGroup(userGroup);

        // The superuser credentials are cleared so the trimmed config no longer holds them.
        commonConfig.SuperUser = "";
        commonConfig.SuperPass = "";

        // Runs last, after the user-specific trimming. Its failures are logged, not thrown.
        ReplaceConnectedServerUrlToReal(commonConfig, connectedServerUrl, connectedServerId);
        }

    private static void ReplaceConnectedServerUrlToReal(CommonConfig commonConfig, string connectedServerUrl, Guid connectedServerId)
        {
        // Nothing happens when no server Id or URL is given, or when the Id does not belong to a
        // server in this config.
        if (connectedServerId == Guid.Empty || string.IsNullOrEmpty(connectedServerUrl)) return;

        if (commonConfig.GetServer(connectedServerId) == null) return;

        try
            {
            // Both host and port are parsed before either is assigned. If parsing throws, the
            // server keeps its whole original address rather than a mix of old and new parts.
            var connIp = ClientConfigProvider.ExtractHost(connectedServerUrl);
            var connPort = ClientConfigProvider.ExtractPort(connectedServerUrl, 8080);
            commonConfig.Servers.First(a => a.Id == connectedServerId).Ip = connIp;
            commonConfig.Servers.First(a => a.Id == connectedServerId).Port = connPort;
            }
        catch (Exception ex)
            {
            // The exception is swallowed after logging, and the calling conversion carries on as
            // finished.
            ApplicationLog.LogException(ex, "ConvertToSingleUserConfig. Ошибка при попытке сменить адрес сервера на адрес, к которому подключается клиент");
            }
        }

    /// <summary>
    /// Ремонтирует конфиг
    /// </summary>
    public static void RepairConfig(this CommonConfig config)
        {
        // Snapshot of the existing servers, used for every binding check below.
        var servers = config.Servers.ToList();

        var channelsForRemove = new List<Guid>();
        foreach (var bindKeyValue in config.ChannelsBindings)
            {
            var bindings = bindKeyValue.Value;

            // A channel whose main server no longer exists is removed. For kept channels, reserved
            // and replication references to missing servers are only reset to Guid.Empty. Example:
            // with servers {A}, a binding with Server=A and Reserved=B keeps its channel, and
            // Reserved becomes Empty.
            if (servers.All(s => s.Id != bindings.ServerId))
                {
                channelsForRemove.Add(bindKeyValue.Key);
                config.ChannelsConfig.RemoveSecChannel(bindKeyValue.Key);
                }

            if (servers.All(s => s.Id != bindings.ReservedServerId))
                bindings.ReservedServerId = Guid.Empty;

            if (servers.All(s => s.Id != bindings.ReplicationServerId))
                bindings.ReplicationServerId = Guid.Empty;

            // удаление профилей, которых нет в конфиге, для данного объекта
            foreach(var missingMap in bindings.MapSecMaps().Where((map) => !config.SecMaps.Contains(map)).ToList())
                {
                // The maps to remove are snapshotted with ToList so that MapRemoveSecMap can
                // change the bindings while the loop runs.
                LoggerProvider.Logger.LogInfo(
                    string.Format("REPAIR CONFIG: Удаляем профиль {0} из зависимостей канала {1}", missingMap.Name, bindKeyValue.Key));
                bindings.MapRemoveSecMap(missingMap);
                }
            }
        // Binding entries are deleted only after the enumeration ends.
        foreach (var key in channelsForRemove)
            {
            config.ChannelsBindings.Remove(key);
            }

        // в остатке есть один репликационный сервер при отсутствии других серверов в конфиге - фиксим
        if (config.Servers.Count() == 1) config.GetServer(config.Servers.First().Id).IsReplicationServer = false;

        // The Ids of channel-less objects are snapshotted first because RemoveSecObject changes
        // SecObjects. The root object is always kept, even when it is empty.
        foreach(var secObjId in config.ChannelsConfig.SecObjects.Where(secObject => secObject.ChannelsCount == 0).Select(secObject => secObject.Id).ToList())
            {
            if (secObjId.Equals(config.ChannelsConfig.RootSecObject.Id))
                continue;

            // Each Id is looked up again and skipped if the object is no longer present.
            var secObj = config.ChannelsConfig.SecObjects.FirstOrDefault(a => a.Id == secObjId);
            if(secObj != null)
                {
                LoggerProvider.Logger.LogInfo(
                    string.Format("REPAIR CONFIG: Удаляем пустой объект {0}", secObj.Name));
                config.ChannelsConfig.RemoveSecObject(secObjId);
                }
            }
        }

    /// <summary>
    /// Удаляет все каналы, связанные с сервером, из конфига
    /// </summary>
    /// <param name="config"></param>
    /// <param name="serverId"></param>
    public static void RemoveServersChannelsFromConfig(this CommonConfig config, Guid serverId)
        {
        // Same pattern as RepairConfig, but for one given server. Channels with it as main server
        // are removed, while reserved and replication references to it are cleared.
        var channelsForRemove = new List<Guid>();
        foreach (var bindKeyValue in config.ChannelsBindings)
            {
            var bindings = bindKeyValue.Value;
            if (bindings.ServerId == serverId)
                {
                channelsForRemove.Add(bindKeyValue.Key);
                config.ChannelsConfig.RemoveSecChannel(bindKeyValue.Key);
                }
            if (bindings.ReservedServerId == serverId)
                bindings.ReservedServerId = Guid.Empty;
            if (bindings.ReplicationServerId == serverId)
                bindings.ReplicationServerId = Guid.Empty;
            }
        foreach (var key in channelsForRemove)
            {
            config.ChannelsBindings.Remove(key);
            }

        // Empty objects other than the root are removed without the re-lookup that RepairConfig
        // does.
        foreach (var secObjId in config.ChannelsConfig.SecObjects.Where(secObject => secObject.ChannelsCount == 0)
            .Select(secObject => secObject.Id).ToList())
            {
            if (secObjId.Equals(config.ChannelsConfig.RootSecObject.Id))
                continue;
            config.ChannelsConfig.RemoveSecObject(secObjId);
            }
        }

    ///<summary>
    /// Определяет, нужно ли создавать новый ID для резервных копий
    /// </summary>
    /// <param name="oldConfig"></param>
    /// <param name="newConfig"></param>
    /// <returns></returns>
    public static bool NeedChangeBackupRevId(this CommonConfig oldConfig, CommonConfig newConfig)
        {
        // A null config on either side counts as no change.
        if (newConfig == null) return false;
        if (oldConfig == null) return false;

        // The cheap checks on Id and counts come first, and the set comparisons below run only
        // when they all match. Example: old channels {1,2} and new {1,3} pass the count check,
        // then the first IsChannelsDifferent call finds channel 3 missing from old.
        if (newConfig.Id != oldConfig.Id) return true;
        if (newConfig.ServersCount != oldConfig.ServersCount) return true;
        if (newConfig.ChannelsConfig.SecChannelsCount != oldConfig.ChannelsConfig.SecChannelsCount) return true;
        if (newConfig.Plans.Count != oldConfig.Plans.Count) return true;

        if (IsChannelsDifferent(oldConfig, newConfig)) return true;
        if (IsChannelsDifferent(newConfig, oldConfig)) return true;

        // User groups are not compared here; AreUsersAndGroupsDifferent does that.
        if (AreUsersDifferent(oldConfig, newConfig)) return true;
        if (AreUsersDifferent(newConfig, oldConfig)) return true;

        if (AreServersDifferent(oldConfig, newConfig)) return true;
        if (AreServersDifferent(newConfig, oldConfig)) return true;

        return false;
        }

    /// <summary>
    /// Проверяет, отличаются ли конфиги по пользователям и группам
    /// </summary>
    /// <param name="oldConfig"></param>
    /// <param name="newConfig"></param>
    /// <returns></returns>
    public static bool AreUsersAndGroupsDifferent(this CommonConfig oldConfig, CommonConfig newConfig)
        {
        if (newConfig == null) return false;
        if (oldConfig == null) return false;

        // Each helper only looks for items of its first argument that are missing or changed in
        // the second. Both orders are needed to catch additions as well as removals.
        if (AreUsersDifferent(oldConfig, newConfig)) return true;
        if (AreUsersDifferent(newConfig, oldConfig)) return true;

        if (AreUserGroupsDifferent(newConfig, oldConfig)) return true;
        if (AreUserGroupsDifferent(oldConfig, newConfig)) return true;

        return false;
        }

    /// <summary>
    /// Может ли пользователь менять конфиг
    /// </summary>
    /// <param name="config"></param>
    /// <param name="requestAuth"></param>
    /// <returns></returns>
    public static bool CanConfigure(this CommonConfig config, AuthInfo requestAuth)
        {
        // The candidates are the superuser plus every user whose group has CanConfigure. A match
        // needs the same user name compared with ==, the same password ignoring case, and the same
        // UserType.
        var authes = new List<AuthInfo>() { AuthInfo.CreateFromStrings(config.SuperUser, config.SuperPass) };
        authes.AddRange(config.Users.Where(user => user.Group.CanConfigure).Select(user => user.GetAuthInfo()));
        if (authes.Any(a => requestAuth.UserName == a.UserName && requestAuth.Password.Equals(a.Password, StringComparison.OrdinalIgnoreCase) && requestAuth.UserType == a.UserType))
            {
            return true;
            }
        return false;
        }

    /// <summary>
    /// Проверяет, верны ли данные авторизации
    /// </summary>
    /// <param name="config"></param>
    /// <param name="authInfo"></param>
    /// <returns></returns>
    public static bool IsCorrectAuthInfo(this CommonConfig config, AuthInfo authInfo)
        {
        bool isCorrect;
        // Local users are matched against the superuser and all users in the same way as in
        // CanConfigure, but without the group filter. Other user types are checked by
        // TryGetAuthenticatedUser, where a non-null user means success.
        if (authInfo.UserType == UserType.Local)
            {
            var authes = new List<AuthInfo>() { AuthInfo.CreateFromStrings(config.SuperUser, config.SuperPass) };
            authes.AddRange(config.Users.Select(user => user.GetAuthInfo()));
            isCorrect = authes.Any(a => a.UserName == authInfo.UserName && a.Password.Equals(authInfo.Password, StringComparison.OrdinalIgnoreCase) && a.UserType == authInfo.UserType);
            }
        else
            {
            isCorrect = CommonConfigExtensions.TryGetAuthenticatedUser(config, authInfo) != null;
            }
        return isCorrect;
        }

    #region private

    private static void RemoveForbiddenInfoForUserGroup(this CommonConfig commonConfig, UserGroup userGroup)
        {
        var channelsForRemove = new List<Guid>();
        // проверяем, есть ли каналы, запрещенные только для определенной группы.
        // если такие есть - удаляем их из конфига
        foreach (var secChannel in commonConfig.ChannelsConfig.SecChannels)
            {
            // The channel Id is used as an index into ChannelsBindings, so every channel is
            // expected to have a bindings entry.
            var chBindings = commonConfig.ChannelsBindings[secChannel.Id];
            // A channel is removed only when the group is forbidden in both lists. A group that is
            // forbidden only for real-time or only for archive keeps the channel.
            if (chBindings.ForbiddenGroupsRT.Contains(userGroup)
                && chBindings.ForbiddenGroupsArchive.Contains(userGroup))
                channelsForRemove.Add(secChannel.Id);
            }
        foreach (var channelKey in channelsForRemove)
            {
            commonConfig.ChannelsConfig.RemoveSecChannel(channelKey);
            }
        // Called once after all removals, even when none were made.
        commonConfig.NotifyChannelsConfigChanged();
        }

    /// <summary>
    /// One-way check: true if newConfig has a channel Id that oldConfig lacks.
    /// </summary>
    private static bool IsChannelsDifferent(CommonConfig oldConfig, CommonConfig newConfig)
        {
        // проверяем каналы
        return newConfig.ChannelsConfig.SecChannels.Any(newSc => oldConfig.ChannelsConfig.SecChannels.All(channel=> channel.Id!= newSc.Id));
        }

    /// <summary>
    /// One-way over the servers of newConfig. A server missing in oldConfig, a changed Port, or a
    /// different set of replication or reserved channel Ids counts as a difference. Of the server's
    /// own fields, only Port is compared.
    /// </summary>
    private static bool AreServersDifferent(CommonConfig oldConfig, CommonConfig newConfig)
        {
        // проверяем сервера
        foreach (var newServer in newConfig.Servers)
            {
            if (!oldConfig.HasServer(newServer.Id)) return true;
            if (oldConfig.GetServer(newServer.Id).Port != newServer.Port) return true;

            var newReplicationChannels = newConfig.GetReplicationChannels(newServer.Id);
            var oldReplicationChannels = oldConfig.GetReplicationChannels(newServer.Id);
            // Each channel-set comparison checks both directions within one call, because it works
            // on the channel lists of a single server.
            if (newReplicationChannels.Any(newReplicationChannel => oldReplicationChannels.All(a => a.Id != newReplicationChannel.Id))) return true;
            if (oldReplicationChannels.Any(oldReplicationChannel => newReplicationChannels.All(a => a.Id != oldReplicationChannel.Id))) return true;

            var newReservedChannels = newConfig.GetServerReservedChannels(newServer.Id);
            var oldReservedChannels = oldConfig.GetServerReservedChannels(newServer.Id);
            if (newReservedChannels.Any(newReservedChannel => oldReservedChannels.All(a => a.Id != newReservedChannel.Id))) return true;
            if (oldReservedChannels.Any(oldReservedChannel => newReservedChannels.All(a => a.Id != oldReservedChannel.Id))) return true;
            }

        return false;
        }

    /// <summary>
    /// Проверяет пользователей в конфигах. Если пароль изменился на старом пользователе - меняем id ревизии резервных копий.
    /// </summary>
    /// <param name="oldConfig"></param>
    /// <param name="newConfig"></param>
    private static bool AreUsersDifferent(CommonConfig oldConfig, CommonConfig newConfig)
        {
        // One-way check: an old user missing in newConfig, or one with another PassHash, is a
        // difference. Users found only in newConfig are caught by the call with swapped arguments.
        foreach (var user in oldConfig.Users)
            {
            if (!newConfig.UserExists(user.Id)) return true;
            var newUser = newConfig.Users.First(a => a.Id == user.Id);

            if (newUser.PassHash != user.PassHash) return true;
            }

        return false;
        }

    /// <summary>
    /// Проверяет группы пользователей пользователей в конфигах. Если произошли изменения в группах, меняем id ревизии резервных копий.
    /// </summary>
    /// <param name="oldConfig"></param>
    /// <param name="newConfig"></param>
    private static bool AreUserGroupsDifferent(CommonConfig oldConfig, CommonConfig newConfig)
        {
        foreach (var userGroup in oldConfig.UserGroups)
            {
            if (!newConfig.UserGroupExists(userGroup.Id)) return true;
            var newUserGroup = newConfig.UserGroups.First(a => a.Id == userGroup.Id);

            // Changes are judged by UserGroup.Equals, so they are only as detailed as that
            // method's comparison.
            if (!newUserGroup.Equals(userGroup)) return true;
            }
        return false;
        }

    #endregion
    }
