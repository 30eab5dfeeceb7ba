/*
 * Extension methods that trim, rewrite, repair and compare whole configurations.
 * CutToSingleServersConfig, ConvertToSingleUserConfig, RepairConfig,
 * RemoveServersChannelsFromConfig and CutConfigForUserGroup change the config passed to them in
 * place, while ReplaceServerId edits a deep copy. Most trimming methods follow the same pattern:
 * walk ChannelsBindings, remove channels from ChannelsConfig at once, collect their ids, delete
 * the bindings after the loop, then prune objects left without channels and call
 * AnalyticScheduledTasksSettingsCleaner. The comparison methods call one-way private helpers
 * twice, with the arguments swapped, so that additions and removals are both detected.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network;
using Gardalor.Util;
using System;
using System.Linq;

/// <summary>
/// Holds no state of its own; every method works only on the configs and arguments passed in.
/// </summary>
internal static class CommonConfigExtensions
{
    /// <summary>
    /// Оставляет в конфиге только переданный сервер, переданные клиету каналы и профили
    /// </summary>
    /// <param name="originalConfig"></param>
    /// <param name="serverId"></param>
    /// <returns></returns>
    public static SingleServerConfig CutToSingleServersConfig(this CommonConfig originalConfig, Guid serverId)
    {
        // The list is built before any removal, so RemoveServer does not change the sequence that
        // is being enumerated.
        var secServers = originalConfig.Servers
           .Where(secServer => secServer.Id != serverId)
           .ToList();

        foreach (SecServer secServer in secServers)
            originalConfig.RemoveServer(secServer);

        var channelsIdsToRemove = new System.Collections.Generic.List<Guid>();
        foreach (var channelBindings in originalConfig.ChannelsBindings)
        {
            var bindings = channelBindings.Value;
            // A channel survives if the kept server appears in any of the five roles. For example,
            // a channel whose main server is A and reserved server is B is kept when cutting for
            // B.
            if (bindings.ServerId != serverId 
                && bindings.ReservedServerId != serverId 
                && bindings.ReplicationServerId != serverId 
                && bindings.VideoAnalyticsServerId != serverId 
                && bindings.PreviousServerId != serverId)
            {
                channelsIdsToRemove.Add(channelBindings.Key);
                // The channel is removed from ChannelsConfig right away, but its binding only
                // after the loop, so the dictionary is not changed while it is being enumerated.
                originalConfig.ChannelsConfig.RemoveSecChannel(channelBindings.Key);
            }
           
            // Runs for kept and removed bindings alike, so no binding in the result refers to any
            // map.
            channelBindings.Value.MapsList.Clear();
        }

        foreach (var channelIdToRemove in channelsIdsToRemove)
            originalConfig.ChannelsBindings.Remove(channelIdToRemove);

        // Called after channels and bindings are both gone, so the task cleaner sees the final
        // channel set.
        AnalyticScheduledTasksSettingsCleaner.RemoveMissingChannelsFromTasks(originalConfig);

        return new SingleServerConfig(originalConfig);
    }

    /// <summary>
    /// The new id comes first and the old id second, which is the reverse of the order passed to
    /// configCopy.ReplaceServerId below. In the bindings, only the main, reserved, replication and
    /// video analytics ids are rewritten; PreviousServerId is left as it is.
    /// </summary>
    public static SingleServerConfig ReplaceServerId(this SingleServerConfig config, Guid serverId, Guid oldServerId)
    {
        // Every edit is applied to the copy returned by GetDeepCopy and wrapped in a new
        // SingleServerConfig; the passed config's Config object is not touched by the rewrite
        // below.
        var configCopy = config.Config.GetDeepCopy();
        configCopy.ReplaceServerId(oldServerId, serverId);
        foreach (var bindings in configCopy.ChannelsBindings)
        {
            var cb = bindings.Value;
            if (cb.ServerId == oldServerId)
                cb.ServerId = serverId;
            if (cb.ReservedServerId == oldServerId) 
                cb.ReservedServerId = serverId;
            if (cb.ReplicationServerId == oldServerId)
                cb.ReplicationServerId = serverId;
            if (cb.VideoAnalyticsServerId == oldServerId)
                cb.VideoAnalyticsServerId = serverId;
        }

        return new SingleServerConfig(configCopy);
    }

    /// <summary>
    /// Конвертирует конфиг с учетом пользователя, под которым пользователь зашел
    /// </summary>
    /// <param name="commonConfig"></param>
    /// <param name="authInfo">Информация о пользователе</param>
    /// <param name="connectedServerUrl">Адрес сервера, к которому пользователь подключен</param>
    /// <param name="connectedServerId"></param>
    public static void ConvertToSingleUserConfig(this CommonConfig commonConfig, AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId)
    {
        // For the superuser, the method returns with the config unchanged.
        if (commonConfig.CheckSuperUser(authInfo))
        {
            // залогин суперюзер, ему доступен весь конфиг, конвертировать не нужно
            return;
        }

        var authUser = commonConfig.GetAuthorizedUser(authInfo);
        // Credentials that match neither the superuser nor a stored user end the conversion with
        // an exception, before anything has been removed.
        if (authUser == null)
            throw new ServerNotAuthentificatedException("Ошибка авторизации.ConvertToSingleUserConfig.");
        //Убираем всех пользователей, кроме залогиненного
        var usersToRemove = commonConfig.Users.Where(user => user.Id != authUser.Id).ToList();
        // FillShortUserInfo receives the users before RemoveUsers deletes them, so it can still
        // read them from the config.
        commonConfig.FillShortUserInfo(usersToRemove);
        commonConfig.RemoveUsers(usersToRemove);

        //Убираем запрещенную информацию
        commonConfig.RemoveForbiddenInfoForUserGroup(authUser.Group);
        commonConfig.RemoveForbiddenPlansForUserGroup(authUser.Group.ForbiddenPlans);
        commonConfig.RemoveForbiddenAnaliticsForUserGroup(authUser.Group.ForbiddenAnaliticModules);

        //Убираем права из всех каналов, у остальных пользователей
        // этому будет препятствовать проверка прав на клиенте, но тем не менее
        // будет правильнее право удалить
        var rtForbidChannelsIds = commonConfig.ChannelsBindings
            .Where(cb => cb.Value.IsRealTimeForbidden(authUser.Group))
            .Select(cb => cb.Key).ToList();
        var archiveForbidChannelsIds = commonConfig.ChannelsBindings
            .Where(cb => cb.Value.IsArchiveForbidden(authUser.Group))
            .Select(cb => cb.Key).ToList();
        var configureForbidChannelsIds = commonConfig.ChannelsBindings
            .Where(cb => cb.Value.IsConfigureForbidden(authUser.Group))
            .Select(cb => cb.Key).ToList();
        foreach (var channelBindings in commonConfig.ChannelsBindings)
        {
            // Every binding gets fresh, empty lists, and only the logged-in group is added back
            // where it was forbidden. Restrictions for all other groups disappear from the result.
            channelBindings.Value.ForbiddenGroupsRT = new System.Collections.Generic.List<UserGroup>();
            channelBindings.Value.ForbiddenGroupsArchive = new System.Collections.Generic.List<UserGroup>();
            channelBindings.Value.ForbiddenGroupsConfigure = new System.Collections.Generic.List<UserGroup>();

            if (rtForbidChannelsIds.Contains(channelBindings.Key))
                channelBindings.Value.ForbidRealTimeForGroup(authUser.Group);
            if (archiveForbidChannelsIds.Contains(channelBindings.Key))
                channelBindings.Value.ForbidArchiveForGroup(authUser.Group);
            if (configureForbidChannelsIds.Contains(channelBindings.Key))
                channelBindings.Value.ForbidConfigureForGroup(authUser.Group);
        }

        //очищаем данные супервхода
        commonConfig.SuperUser = String.Empty;
        commonConfig.SuperPass = String.Empty;

        //убираем все группы пользователей, кроме группы пользователя
        var groupsToRemove = commonConfig.UserGroups.Where(gr => gr.Id != authUser.Group.Id).ToList();
        commonConfig.RemoveUserGroups(groupsToRemove);

        //Восстановаливаем список каналов в свойстве ChannelsBindings
        commonConfig.ChannelsBindings = new System.Collections.Generic.Dictionary<Guid, ChannelBindings>(commonConfig.ChannelsBindings);

        // For the CloudScreenshotGenerator user type, the server address stays as stored and is
        // not replaced by the connection address.
        if (authInfo.UserType != UserType.CloudScreenshotGenerator)
        {
            ReplaceConnectedServerUrlToReal(commonConfig, connectedServerUrl, connectedServerId);
        }
        
        //Убираем ActionScenario пользовательских сценариев, чтобы не засветить креды во взаимном соединении
        //При подключении сервера ко всем серверам входят с одинаковыми логином и паролем
        //ActionScenario пользовательских сценариев передаются в экстрадату при запросе каналов и можно увидеть в переменных
        RemoveUserScenarioActions(commonConfig);
    }

    /// <summary>
    /// Проверяет и исправляет конфиг
    /// </summary>
    /// <param name="config"></param>
    /// <param name="shouldRemoveNonBindedChannels">Нужно ли удалять каналы, не привязанные к серверу</param>
    public static void RepairConfig(this CommonConfig config, bool shouldRemoveNonBindedChannels)
    {
        // Snapshot of the servers, used for every existence check in the loop.
        var secServers = config.Servers.ToList();
        var channelsIdsToRemove = new System.Collections.Generic.List<Guid>();
        foreach (var channelBindings in config.ChannelsBindings)
        {
            var bindings = channelBindings.Value;

            // A binding whose main server is missing is either removed or, when removal is off,
            // tolerated only for a disabled channel. An enabled channel without a server throws,
            // which stops the repair partway through the loop.
            if (secServers.All(s => s.Id != bindings.ServerId))
            {
                if (shouldRemoveNonBindedChannels)
                {
                    channelsIdsToRemove.Add(channelBindings.Key);
                    config.ChannelsConfig.RemoveSecChannel(channelBindings.Key);
                }
                else
                {
                    var channel = config.ChannelsConfig.GetChannel(channelBindings.Key);
                    if (!channel.IsDisabled)
                        throw new GardalorException(String.Format("channel {0} doesn't attach to any server, FAIL save config", channelBindings.Key));
                }
            }

            // Optional roles that point to a missing server are reset to Guid.Empty instead of
            // removing the channel.
            if (secServers.All(s => s.Id != bindings.ReservedServerId))
                bindings.ReservedServerId = Guid.Empty;
            if (secServers.All(s => s.Id != bindings.ReplicationServerId))
                bindings.ReplicationServerId = Guid.Empty;
            // ServerIdConstants.EmptyServerId is left in place even though no server has that id.
            if (secServers.All(s => s.Id != bindings.VideoAnalyticsServerId) && bindings.VideoAnalyticsServerId != ServerIdConstants.EmptyServerId)
                bindings.VideoAnalyticsServerId = Guid.Empty;
            
            // Maps that are referenced by the binding but no longer exist in config.SecMaps are
            // detached and logged. They are collected first so that MapRemoveSecMap does not alter
            // the sequence being enumerated.
            var mapsToRemove = bindings.MapSecMaps().Where(map => !config.SecMaps.Contains(map)).ToList();
            foreach (var map in mapsToRemove)
            {
                ConfigStorageLoggers.ConfigStorageLogger.LogInfo($"REPAIR CONFIG: Удаляем профиль {map.Name} из зависимостей канала {channelBindings.Key}");
                bindings.MapRemoveSecMap(map);
            }
        }

        foreach (var id in channelsIdsToRemove)
            config.ChannelsBindings.Remove(id);

        // With exactly one server left, that server cannot act as a replication server, so the
        // flag is cleared.
        if (config.Servers.Count() == 1)
            config.GetServer(config.Servers.First().Id).IsReplicationServer = false;

        // Objects with no channels are collected here. They are actually removed only when
        // shouldRemoveNonBindedChannels is true, and the root object is always skipped.
        var objToRemove = config.ChannelsConfig.SecObjects.Where(secObject => secObject.ChannelsCount == 0).Select(secObject => secObject.Id).ToList();

        foreach (var objId in objToRemove)
        {
            if (objId.Equals(config.ChannelsConfig.RootSecObject.Id))
                continue;
            
            // Looks the object up again by id, and skips it if it is no longer found.
            var secObject = config.ChannelsConfig.SecObjects.FirstOrDefault(a => a.Id == objId);
            if (secObject != null && shouldRemoveNonBindedChannels)
            {
                ConfigStorageLoggers.ConfigStorageLogger.LogInfo(string.Format("REPAIR CONFIG: Удаляем пустой объект {0}", secObject.Name));
                config.ChannelsConfig.RemoveSecObject(objId);
            }
        }

        // Runs after channels are removed, so tasks see the repaired channel set; proxy settings
        // are then checked against the remaining servers.
        AnalyticScheduledTasksSettingsCleaner.RemoveMissingChannelsFromTasks(config);
        
        RepairMonitoringInfo(config);
    }

    /// <summary>
    /// Deletes channels whose main server is serverId and clears reserved, replication and video
    /// analytics references to it. Empty objects other than the root are then removed
    /// unconditionally, unlike RepairConfig, where removal depends on a flag.
    /// </summary>
    public static void RemoveServersChannelsFromConfig(this CommonConfig config, Guid serverId)
    {
        var channelsIdsToRemove = new System.Collections.Generic.List<Guid>();
        foreach (var channelBindings in config.ChannelsBindings)
        {
            var bindings = channelBindings.Value;

            if (bindings.ServerId == serverId)
            {
                channelsIdsToRemove.Add(channelBindings.Key);
                config.ChannelsConfig.RemoveSecChannel(channelBindings.Key);
            }

            if (bindings.ReservedServerId == serverId)
                bindings.ReservedServerId = Guid.Empty;
            if (bindings.ReplicationServerId == serverId)
                bindings.ReplicationServerId = Guid.Empty;
            if (bindings.VideoAnalyticsServerId == serverId)
                bindings.VideoAnalyticsServerId = Guid.Empty;
        }

        foreach (var id in channelsIdsToRemove)
            config.ChannelsBindings.Remove(id);

        var secObjestsToRemoveIds = config.ChannelsConfig.SecObjects.Where(secObject => secObject.ChannelsCount == 0).Select(secObject => secObject.Id).ToList();

        foreach (Guid secObjectId in secObjestsToRemoveIds)
        {
            if (secObjectId.Equals(config.ChannelsConfig.RootSecObject.Id))
                continue;
            config.ChannelsConfig.RemoveSecObject(secObjectId);
        }

        AnalyticScheduledTasksSettingsCleaner.RemoveMissingChannelsFromTasks(config);
    }

    ///<summary>
    /// Определяет, нужно ли создавать новый ID для резервных копий
    /// </summary>
    /// <param name="oldConfig"></param>
    /// <param name="newConfig"></param>
    /// <returns></returns>
    public static bool NeedChangeBackupRevId(this CommonConfig oldConfig, CommonConfig newConfig)
    {
        // If either config is null, the result is "no change" rather than an exception.
        if (newConfig == null) return false;
        if (oldConfig == null) return false;

        // Cheap count and id checks run first. The element-by-element comparisons below run only
        // when all counts match.
        if (newConfig.Id != oldConfig.Id) return true;
        if (newConfig.ServersCount != oldConfig.ServersCount) return true;
        if (newConfig.ChannelsConfig.SecChannelsCount != oldConfig.ChannelsConfig.SecChannelsCount) return true;
        if (newConfig.Plans.Count != oldConfig.Plans.Count) return true;

        // IsChannelsDifferent only finds channels in its second argument that are absent from the
        // first, so both orders are needed. For example, if old has {1,2} and new has {1,3}, the
        // first call finds 3 and the second finds 2.
        if (IsChannelsDifferent(oldConfig, newConfig)) return true;
        if (IsChannelsDifferent(newConfig, oldConfig)) return true;

        // Users are compared by existence and PassHash only; other user fields do not affect the
        // result.
        if (AreUsersDifferent(oldConfig, newConfig)) return true;
        if (AreUsersDifferent(newConfig, oldConfig)) return true;

        // Per-server checks cover port and the replication and reserved channel sets. Servers
        // present only in the old config are caught by the swapped call.
        if (AreServersDifferent(oldConfig, newConfig)) return true;
        if (AreServersDifferent(newConfig, oldConfig)) return true;

        return false;
    }

    /// <summary>
    /// Same null rules as NeedChangeBackupRevId, but only users and user groups are compared, each
    /// in both directions.
    /// </summary>
    public static bool AreUsersAndGroupsDifferent(this CommonConfig oldConfig, CommonConfig newConfig)
    {
        if (newConfig == null)
            return false;
        if (oldConfig == null)
            return false;
        if (AreUsersDifferent(oldConfig, newConfig))
            return true;
        if (AreUsersDifferent(newConfig, oldConfig))
            return true;
        if (AreUserGroupsDifferent(newConfig, oldConfig))
            return true;
        if (AreUserGroupsDifferent(oldConfig, newConfig))
            return true;
        return false;
    }

    /// <summary>
    /// Only the group's CanConfigure flag is checked. Credentials that match no user give false
    /// instead of throwing.
    /// </summary>
    public static bool CanConfigure(this CommonConfig config, AuthInfo requestAuth)
    {
        //админ доступ у всех
        if (config.CheckSuperUser(requestAuth))
            return true;

        var user = config.GetAuthorizedUser(requestAuth);
        if (user == null)
            return false;
        return user.Group.CanConfigure;
    }

    /// <summary>
    /// Valid when the credentials match a stored user or the superuser.
    /// </summary>
    public static bool IsCorrectAuthInfo(this CommonConfig config, AuthInfo authInfo)
    {
        var authUser = config.GetAuthorizedUser(authInfo);
        return authUser != null || config.CheckSuperUser(authInfo);
    }

    /// <summary>
    /// Changes configCopy in place and returns that same instance. Servers and channels are trimmed
    /// before the task cleaner runs, so tasks on removed channels are dropped.
    /// </summary>
    public static CommonConfig CutConfigForUserGroup(this CommonConfig configCopy, User authUser)
    {
        configCopy.RemoveForbiddenServers(authUser.Group);
        configCopy.RemoveForbiddenToConfigureChannels(authUser);
        AnalyticScheduledTasksSettingsCleaner.RemoveTasksWithForbiddenChannels(configCopy);
        return configCopy;
    }

    private static void RemoveForbiddenServers(this CommonConfig config, UserGroup userGroup)
    {
        // Server filtering only happens for groups that have CanConfigureServers; for other
        // groups, every server stays in the config.
        if (!userGroup.CanConfigureServers)
            return;

        var allowedToConfigureServersIds = config.GetAllowedToConfigureServersForUserGroup(userGroup.Id);

        var serversToRemove = config.Servers.Where(secServer => !allowedToConfigureServersIds.Contains(secServer.Id)).ToList();
        foreach (var secServer in serversToRemove)
        {
            config.RemoveServer(secServer);
        }
    }

    private static void RemoveForbiddenToConfigureChannels(this CommonConfig config, User user)
    {
        // Any channel not in the allowed list is removed from ChannelsConfig during the loop, and
        // its binding is removed afterwards.
        var allowedToConfigureChannels = config.GetAllowedToConfigureChannelsForUser(user);

        var channelIdsToRemove = new System.Collections.Generic.List<Guid>();

        foreach (var channelBindingse in config.ChannelsBindings)
        {
            if (allowedToConfigureChannels.Exists(channel => channel.Id == channelBindingse.Key))
                continue;

            channelIdsToRemove.Add(channelBindingse.Key);
            config.ChannelsConfig.RemoveSecChannel(channelBindingse.Key);
        }

        // Must run before the bindings are deleted, because GetSecMapsToRemove reads
        // ChannelsBindings[channelId] for each removed channel.
        RemoveMapsAndMapSwitchers(config, channelIdsToRemove);

        foreach (var channelId in channelIdsToRemove)
            config.ChannelsBindings.Remove(channelId);

        // удаляем пустые группы каналов
        var objToRemoveIds = new System.Collections.Generic.List<Guid>();
        // Objects emptied by the channel removal are dropped, except the root object.
        foreach (var secObject in config.ChannelsConfig.SecObjects)
        {
            if (secObject.ChannelsCount == 0 && secObject.Id != config.ChannelsConfig.RootSecObject.Id)
                objToRemoveIds.Add(secObject.Id);
        }

        foreach (var objId in objToRemoveIds)
        {
            config.ChannelsConfig.RemoveSecObject(objId);
        }
    }

    private static void RemoveMapsAndMapSwitchers(this CommonConfig config, System.Collections.Generic.List<Guid> channelsIds)
    {
        // Switchers are selected from the maps about to be removed, so they must be computed
        // before RemoveMap runs.
        var toRemoveSecMaps = GetSecMapsToRemove(config, channelsIds);
        var toRemoveSecMapSwitchers = GetSecMapSwitchersToRemove(config, toRemoveSecMaps);

        foreach (var toRemoveSecMap in toRemoveSecMaps)
        {
            config.RemoveMap(toRemoveSecMap);
        }

        foreach (var toRemoveSecMapSwitcher in toRemoveSecMapSwitchers)
            config.RemoveMapSwitcher(toRemoveSecMapSwitcher);
    }

    /// <summary>
    /// A switcher is selected when its Maps list contains any of the maps being removed.
    /// </summary>
    private static System.Collections.Generic.List<SecMapsSwitcher> GetSecMapSwitchersToRemove(CommonConfig config, System.Collections.Generic.List<SecMap> toRemoveSecMaps)
    {
        var toRemoveSecMapSwitchers = new System.Collections.Generic.List<SecMapsSwitcher>();
        foreach (var secMapSwitcher in config.SecMapsSwitchers)
            foreach (var secMapToRemove in toRemoveSecMaps)
            {
                if (secMapSwitcher.Maps.Contains(secMapToRemove))
                    toRemoveSecMapSwitchers.Add(secMapSwitcher);
            }

        return toRemoveSecMapSwitchers;
    }

    /// <summary>
    /// If the client reached the server through a host that matches neither its stored Ip nor its
    /// ExternalIp (case-insensitively), that host and port replace the stored Ip and Port. For
    /// example, if the client connects through host H on port 9000 and H matches neither field, Ip
    /// becomes H and Port becomes 9000. GetPortFromUrl receives 8080 as its second argument.
    /// </summary>
    private static void ReplaceConnectedServerUrlToReal(CommonConfig commonConfig, string connectedServerUrl, Guid connectedServerId)
    {
        // With no server id or no URL, nothing can be compared, so the address is left unchanged.
        if (connectedServerId == Guid.Empty || string.IsNullOrEmpty(connectedServerUrl))
            return;

        //если подключен к внутреннему адресу, то ok, можно оставить
        var server = commonConfig.GetServer(connectedServerId);
        if (server == null)
            return;

        try
        {
            var host = UrlHelper.GetHostFromUrl(connectedServerUrl);
            var port = UrlHelper.GetPortFromUrl(connectedServerUrl, 8080);
            bool isIpConnected = string.Equals(server.ServerNetworkInfo.Ip, host, StringComparison.OrdinalIgnoreCase);
            bool isExternalIpConnected = string.Equals(server.ServerNetworkInfo.ExternalIp, host, StringComparison.OrdinalIgnoreCase);
            if (!isIpConnected && !isExternalIpConnected)
            {
                server.ServerNetworkInfo.Ip = host;
                server.ServerNetworkInfo.Port = port;
            }
        }
        catch (Exception ex)
        {
            // A parsing failure is logged and swallowed, so the conversion goes on with the stored
            // address.
            ErrorReporter.LogError(ex, "ConvertToSingleUserConfig. Ошибка при попытке сменить адрес сервера на адрес, к которому подключается клиент");
        }
    }

    private static void RemoveForbiddenInfoForUserGroup(this CommonConfig commonConfig, UserGroup userGroup)
    {
        //убираем каналы, на которые группе вобще запрещен доступ
        var channelIdsToRemove = new System.Collections.Generic.List<Guid>();
        var channelsConfig = commonConfig.ChannelsConfig;
        foreach (var channel in channelsConfig.SecChannels)
        {
            // The indexer assumes every channel in ChannelsConfig has a binding.
            var bindings = commonConfig.ChannelsBindings[channel.Id];
            // A channel is removed only when both real-time and archive access are forbidden; if
            // either one is allowed, the channel stays.
            if (bindings.IsRealTimeForbidden(userGroup) && bindings.IsArchiveForbidden(userGroup))
                channelIdsToRemove.Add(channel.Id);
        }
        channelsConfig.RemoveSecChannels(channelIdsToRemove);

        // Objects left with zero channels are removed; this list is not filtered against the root
        // object.
        var secObjectsToRemove = channelsConfig.SecObjects.Where(secObj => secObj.ChannelsCount == 0).Select(secObj => secObj.Id).ToList();
        channelsConfig.RemoveSecObjects(secObjectsToRemove);

        // The null argument is cast to UserGroup to choose that overload of
        // NotifyChannelsConfigChanged.
        commonConfig.NotifyChannelsConfigChanged((UserGroup)null);
    }

    /// <summary>
    /// Removes the plans whose ids are in the forbidden list and moves their children up to the
    /// removed plan's parent. An empty list returns at once.
    /// </summary>
    private static void RemoveForbiddenPlansForUserGroup(this CommonConfig commonConfig, System.Collections.Generic.List<Guid> forbiddentPlans)
    {
        //убираем запрещенные планы
        if (forbiddentPlans.Count == 0)
            return;

        var toRemovePlans = new System.Collections.Generic.List<Plan>();
        foreach (var plan in commonConfig.Plans)
        {
            if (forbiddentPlans.Contains(plan.Id))
            {
                toRemovePlans.Add(plan);

                if (plan.ChildrenCount > 0)
                {
                    foreach (var childPlanId in plan.Children)
                    {
                        // For example, if plan P is forbidden, has parent R and has child C, then
                        // C.Parent becomes R, and R.Children gains C and loses P. Removing P again
                        // for each further child does nothing.
                        commonConfig.GetPlanById(childPlanId).Parent = plan.Parent;

                        var parentPlan = commonConfig.GetPlanById(plan.Parent);
                        parentPlan.Children.Add(childPlanId);
                        parentPlan.Children.Remove(plan.Id);
                    }
                }
            }
        }

        // Plans are removed after the loop, so Plans is not changed while it is being enumerated.
        commonConfig.RemovePlans(toRemovePlans);
    }

    private static void RemoveForbiddenAnaliticsForUserGroup(this CommonConfig commonConfig, System.Collections.Generic.List<Guid> forbiddenAnalitics)
    {
        if (forbiddenAnalitics.Count == 0)
            return;

        // RemoveAnalytics is called with the whole forbidden list on every channel that is still
        // present.
        foreach (var channel in commonConfig.ChannelsConfig.SecChannels)
            channel.RemoveAnalytics(forbiddenAnalitics);
    }

    /// <summary>
    /// True if newConfig holds a channel id that oldConfig lacks. Missing channels in the other
    /// direction need the swapped call.
    /// </summary>
    private static bool IsChannelsDifferent(CommonConfig oldConfig, CommonConfig newConfig)
    {
        // проверяем каналы
        return newConfig.ChannelsConfig.SecChannels.Any(newSc => oldConfig.ChannelsConfig.SecChannels.All(channel=> channel.Id!= newSc.Id));
    }

    /// <summary>
    /// Only servers in newConfig are visited. For each one, a missing server, a different port, or
    /// any channel added to or missing from its replication or reserved set counts as a difference.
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
    /// Only users of oldConfig are visited. A user missing from newConfig, or one whose PassHash
    /// differs, counts as a difference.
    /// </summary>
    private static bool AreUsersDifferent(CommonConfig oldConfig, CommonConfig newConfig)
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
    /// Groups are matched by id, then compared with UserGroup.Equals. A group missing from
    /// newConfig counts as a difference.
    /// </summary>
    private static bool AreUserGroupsDifferent(CommonConfig oldConfig, CommonConfig newConfig)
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

    /// <summary>
    /// Collects the maps of every listed channel's binding, each map only once.
    /// </summary>
    private static System.Collections.Generic.List<SecMap> GetSecMapsToRemove(CommonConfig config, System.Collections.Generic.List<Guid> channelsIds)
    {
        var toRemoveSecMaps = new System.Collections.Generic.List<SecMap>();

        foreach (var channelId in channelsIds)
        {
            foreach (var secMap in config.ChannelsBindings[channelId].MapsList.Select(secMapPair => secMapPair.secMap))
            {
                if (!toRemoveSecMaps.Contains(secMap))
                    toRemoveSecMaps.Add(secMap);
            }
        }

        return toRemoveSecMaps;
    }

    /// <summary>
    /// Every user scenario on every remaining channel loses its ScenarioActions, so they are not
    /// sent along with the trimmed config.
    /// </summary>
    private static void RemoveUserScenarioActions(CommonConfig commonConfig)
    {
        foreach(var secChannel in commonConfig.ChannelsConfig.SecChannels)
        {
            foreach(var userScenario in secChannel.UserScenarios)
            {
                userScenario.ScenarioActions = null;
            }
        }
    }

    /// <summary>
    /// If proxying is enabled but the proxy server no longer exists, proxying is turned off and its
    /// id and URLs are cleared.
    /// </summary>
    private static void RepairMonitoringInfo(CommonConfig config)
    {
        var proxySettings = config.MonitoringInfo.ProxySettings;
        if (!proxySettings.IsProxyServerEnabled)
            return;

        Guid proxyId = proxySettings.ProxyServerId;
        var proxyServer = config.GetServer(proxyId);
        if (proxyServer == null)
        {
            proxySettings.IsProxyServerEnabled = false;
            proxySettings.ProxyServerId = Guid.Empty;
            proxySettings.ProxyServerUrls = null;
            return;
        }

        // The protocol follows OnlySecureConnectionsAllowedForInternalClients: HTTPS when only
        // secure connections are allowed, otherwise HTTP.
        var connectionType = config.OnlySecureConnectionsAllowedForInternalClients ? NetworkProtocol.Https : NetworkProtocol.Http;
        var urls = proxyServer.GetServerUrls(connectionType);

        // ProxyServerUrls is assigned only when the freshly computed URLs differ from the stored
        // ones according to Equals.
        if (urls.Equals(proxySettings.ProxyServerUrls))
            return;

        proxySettings.ProxyServerUrls = urls;
    }
}
