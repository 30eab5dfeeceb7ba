/*
 * Merges a second CommonConfig into a target config in place, with the target's entries winning
 * wherever an Id or key is already present. Each public Merge method handles one section and can
 * be called on its own. MergeServersAndChannels also changes the source config: it drops its sec
 * objects that have no channels before grafting its channel tree and bindings. Adding a channel Id
 * that the target already binds logs an error and throws ConfigStorageException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal static class CommonConfigMerger
{
    /// <summary>
    /// Both branches add every source server through AddServerToConfig, which skips Ids the target
    /// already has, and then merge channels once.
    /// </summary>
    public static void MergeServersAndChannels(
        CommonConfig config,
        CommonConfig attachableConfig)
    {
        if (attachableConfig.Servers.Count() == 1)
        {
            var secServer = attachableConfig.Servers.First();
            config.AddServerToConfig(secServer);
            config.AddChannelsToConfig(attachableConfig);
        }
        else
        {
            foreach (var secServer in attachableConfig.Servers)
                config.AddServerToConfig(secServer);

            config.AddChannelsToConfig(attachableConfig);
        }
    }

    public static void MergePlans(
       CommonConfig config,
       CommonConfig attachableConfig)
    {
        // A target with no plans takes every source plan as is, root included.
        if (config.Plans.Count == 0)
        {
            foreach (var plan in attachableConfig.Plans)
                config.Plans.Add(plan);
        }
        else
        {
            // Starts at 1 because the source's Plans[0] is treated as its root plan and is not
            // copied; the target's Plans[0] stays the root.
            for (var i = 1; i < attachableConfig.Plans.Count; i++)
            {
                var clonePlan = attachableConfig.Plans[i];

                if (!config.Plans.Any(plan => plan.Id.Equals(clonePlan.Id)))
                {
                    // Reattaches top-level plans under the target root. Example: source [R2,
                    // A(parent R2), B(parent A)] merged into [R1] gives A with parent R1 and
                    // R1.Children containing A, while B keeps parent A.
                    if (clonePlan.Parent == attachableConfig.Plans[0].Id)
                    {
                        clonePlan.Parent = config.Plans[0].Id;
                        config.Plans[0].Children.Add(clonePlan.Id);
                    }

                    config.Plans.Add(clonePlan);
                }
            }
        }
    }

    public static void MergeArchiveMarkCategories(
       CommonConfig config,
       CommonConfig attachableConfig)
    {
        // Categories, plugin settings, maps and map switchers are only added when their Id or key
        // is absent; existing target entries are never overwritten.
        foreach (var attachableCategory in attachableConfig.ArchiveMarkCategories)
        {
            if (!config.ArchiveMarkCategories.Any(a => a.Id == attachableCategory.Id))
                config.ArchiveMarkCategories.Add(attachableCategory);
        }
    }

    public static void MergePluginSettings(
       CommonConfig config,
       CommonConfig attachableConfig)
    {
        foreach (var storageSetting in attachableConfig.PluginSettings)
        {
            if (!config.PluginSettings.ContainsKey(storageSetting.Key))
                config.PluginSettings.Add(storageSetting.Key, storageSetting.Value);
        }
    }

    public static void MergeSecMaps(
        CommonConfig config,
        CommonConfig attachableConfig)
    {
        foreach (var attachableSecMap in attachableConfig.SecMaps)
        {
            if (!config.SecMaps.Any(secMap => secMap.Id == attachableSecMap.Id))
                config.AddMap(attachableSecMap);
        }
    }

    public static void MergeSecMapSwitchers(
        CommonConfig config,
        CommonConfig attachableConfig)
    {
        foreach (var attachableSecMapsSwitcher in attachableConfig.SecMapsSwitchers)
        {
            if (!config.SecMapsSwitchers.Any(secMapSwitcher => secMapSwitcher.Id == attachableSecMapsSwitcher.Id))
                config.AddMapSwitcher(attachableSecMapsSwitcher);
        }
    }

    private static void AddChannelsToConfig(this CommonConfig config, CommonConfig serverConfig)
    {
        // Materialised with ToList before removal so the source collection is not modified while
        // it is being enumerated.
        var secObjectsWithoutChannels = serverConfig.ChannelsConfig.SecObjects.Where(secObject => secObject.ChannelsCount == 0)
            .Select(secObject => secObject.Id).ToList();
        foreach (var secObjectId in secObjectsWithoutChannels)
            serverConfig.ChannelsConfig.RemoveSecObject(secObjectId);

        // The remaining source channel tree is attached under the target's root sec object.
        config.ChannelsConfig.AddChannelsConfig(config.ChannelsConfig.RootSecObject, serverConfig.ChannelsConfig);

        // Collected once before the loop, so every newly added channel is hidden from both archive
        // and real-time views for each group without CanConfigure.
        var omittedGroups = config.UserGroups.Where(g => !g.CanConfigure).ToList();
        var groups = config.UserGroups.ToList();
        foreach (var channnelBindings in serverConfig.ChannelsBindings)
        {
            if (!config.ChannelsBindings.ContainsKey(channnelBindings.Key))
                config.ChannelsBindings.Add(channnelBindings.Key, channnelBindings.Value);
            else
            {
                var errMessage = string.Format(
                    "Ошибка мержа двух конфигурации: в конфигурации уже есть канал с таким Id: {0}",
                    channnelBindings.Key);
                LoggerHub.ConfigStorageLogger.LogError(errMessage);

                // Bindings added before the duplicate stay in the target when this throws.
                throw new ConfigStorageException(errMessage);
            }

            foreach (var group in omittedGroups)
            {
                config.ForbidArchiveChannel(channnelBindings.Key, group);
                config.ForbidRTchannel(channnelBindings.Key, group);
            }
        }

        // Drops forbidden-group references to groups that are not in the target's UserGroups,
        // checking the archive and real-time lists separately.
        foreach (var channnelBindings in config.ChannelsBindings)
        {
            var deletedArchiveGroupReferences =
                channnelBindings.Value.ForbiddenGroupsArchive.Where(gr => !groups.Contains(gr)).ToList();
            var deletedRTGroupReferences =
                channnelBindings.Value.ForbiddenGroupsRT.Where(gr => !groups.Contains(gr)).ToList();
            deletedArchiveGroupReferences.AddRange(deletedRTGroupReferences);
            foreach (var deletedGroup in deletedArchiveGroupReferences)
            {
                if (channnelBindings.Value.ForbiddenGroupsArchive.Contains(deletedGroup))
                    channnelBindings.Value.ForbiddenGroupsArchive.Remove(deletedGroup);
                if (channnelBindings.Value.ForbiddenGroupsRT.Contains(deletedGroup))
                    channnelBindings.Value.ForbiddenGroupsRT.Remove(deletedGroup);
            }
        }
    }

    private static void AddServerToConfig(this CommonConfig config, SecServer secServer)
    {
        var secServerId = secServer.Id;
        if (config.Servers.Any(secServer2 => secServer2.Id == secServerId)) return;

        config.AddServer(secServer);
    }
}
