/*
 * Builds one CommonConfig out of several, either folding extra cloud configs into a deep copy of
 * the first or merging a cloud config into a peer config. In both paths the server URLs are stored
 * per server Id in ServerUrlsStorage and registered with the shared ProxyUrlRegistry. Servers,
 * channels, bindings, maps, plans and GIS items from each attached config are then added to the
 * main config. In the cloud path the first user's group is merged and then stripped of rights. In
 * the peer path, analytics modules on cloud cameras may be removed and reported as warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.CloudIntegration.Common;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.Config;
using Gardalor.Gis;
using Gardalor.Network;
using Gardalor.Util;

internal class CloudConfigMerger : IService, ICloudConfigMerger
{
    /// <summary>
    /// Created here rather than injected, so each merger has its own rights merger.
    /// </summary>
    private readonly UserGroupRightsMerger _userGroupRightsMerger;
    private readonly ProxyUrlRegistry _proxyUrlRegistry;

    public CloudConfigMerger(ProxyUrlRegistry proxyUrlRegistry)
    {
        this._proxyUrlRegistry = proxyUrlRegistry;
        this._userGroupRightsMerger = new UserGroupRightsMerger();
    }

    /// <summary>
    /// Both lists are paired by position: config 0 with URL set 0, and so on. First() throws on an
    /// empty list. The first config is deep-copied, so later edits go to the copy and not to the
    /// caller's first config.
    /// </summary>
    public CommonConfig MergeCloudConfigs(List<CommonConfig> cloudCommonConfigs, List<ServerUrls> proxyServersUrls, string cloudUserName)
    {
        var mainCloudConfig = cloudCommonConfigs.First();
        var mergedConfig = ConfigCopier.DeepCopy<CommonConfig>(mainCloudConfig);
        var mainProxyServerUrls = proxyServersUrls.First();
        this._proxyUrlRegistry.AddUrls(mainProxyServerUrls);
        foreach (var server in mainCloudConfig.Servers)
        {
            ServerUrlsStorage.SetServerUrls(mainProxyServerUrls, server.Id);
        }

        // Zip in the called method stops at the shorter sequence, so configs without a matching
        // URL set are skipped, and so are URL sets without a config.
        var attachableConfigs = cloudCommonConfigs.Skip(1);
        var otherProxyServersUrls = proxyServersUrls.Skip(1);
        MergeConfigsInMainConfig(mergedConfig, attachableConfigs, otherProxyServersUrls, cloudUserName);
        return mergedConfig;
    }

    public ConfigReceiveResult MergePeerWithCloudConfig(CommonConfig peerConfig, CommonConfig cloudConfig, CloudUserConnectionInformation connectionInformation)
    {
        var warnings = CloudConfigReceivingWarnings.None;
        try
        {
            // The protocol taken from the connection URL picks which of the main server's URL sets
            // is used for every peer server.
            NetworkProtocol protocol = UrlHelper.GetNetworkProtocolFromUrl(connectionInformation.ServerUrl);
            var peerServerUrls = peerConfig.GetServer(connectionInformation.MainServerConnectionInformation.SystemServerInformation.ServerGuid).GetServerUrls(protocol);
            foreach (var server in peerConfig.Servers)
            {
                ServerUrlsStorage.SetServerUrls(peerServerUrls, server.Id);
            }
            this._proxyUrlRegistry.AddUrls(peerServerUrls);

            var peerToPeerUser = peerConfig.CloudSettings.PeerToPeerSettings.PeerToPeerUser;
            peerConfig.AddUser(peerToPeerUser);
            // Runs before MergeCameras, so the cloud channels reach the peer tree already grouped
            // under the Cloud folder.
            MoveCamerasToCloudFolder(cloudConfig);
            MergeServers(peerConfig, cloudConfig);
            // Runs before MergeCameras, so the check on the peer's cameras sees only the peer's
            // own channels and not the cloud ones.
            warnings = ApplyCloudConfigMergeChanges(peerConfig, cloudConfig);
            MergeCameras(peerConfig, cloudConfig);
        }
        catch (Exception e)
        {
            LoggerFactory.LogError(e, "Error on merge cloud config to peer config");
        }
        return new ConfigReceiveResult(peerConfig, warnings, "");
    }

    /// <summary>
    /// Each attached config is merged in its own try block, so one failure does not stop the rest.
    /// Steps done before the failure stay applied, and that config's URLs are then not stored or
    /// registered.
    /// </summary>
    private void MergeConfigsInMainConfig(CommonConfig mainConfig, IEnumerable<CommonConfig> attachableConfigs, IEnumerable<ServerUrls> otherProxyServersUrls, string cloudUserName)
    {
        // Only the first user of the main config is treated as the cloud user, here and in the
        // rights steps.
        mainConfig.Users.First().Name = cloudUserName;
        foreach (var item in attachableConfigs.Zip(otherProxyServersUrls, (config, urls) => new { config, urls }))
        {
            try
            {
                MergeServers(mainConfig, item.config);
                MergeCameras(mainConfig, item.config);
                MergeUserRights(mainConfig, item.config);
                MergeServerViews(mainConfig, item.config);
                MergePlans(mainConfig, item.config);
                MergeGis(mainConfig, item.config);
                foreach (var server in item.config.Servers)
                {
                    ServerUrlsStorage.SetServerUrls(item.urls, server.Id);
                }
                this._proxyUrlRegistry.AddUrls(item.urls);
            }
            catch (Exception e)
            {
                LoggerFactory.LogError(e, string.Format("Error on merge config from server {0}", item.urls));
            }
        }
        // Runs after all merges, so rights gained from attached groups cannot turn these flags
        // back on.
        ForbidCloudUserRights(mainConfig);
    }

    private void MergeUserRights(CommonConfig config, CommonConfig attachableConfig)
    {
        // Only the first user of each config counts; First() throws when a config has no users.
        var attachableUser = attachableConfig.Users.First();
        var mainUser = config.Users.First();
        this._userGroupRightsMerger.MergeRightsFromGroup(mainUser.Group, attachableUser.Group);
    }

    private static void ForbidCloudUserRights(CommonConfig config)
    {
        var user = config.Users.First();
        user.Group.MessengerCanSendMessages = false;
        user.Group.MessengerCanReceiveMessages = false;
        user.Group.CanConfigureVideowall = false;
        user.Group.CanBrowsingVideowall = false;
        user.Group.CanChangePassword = false;
        user.Group.CanConfigure = false;
    }

    private static void MergeServers(CommonConfig config, CommonConfig attachableConfig)
    {
        foreach (var server in attachableConfig.Servers)
        {
            var serverId = server.Id;
            // A server is added only when its Id is not present yet, so on a duplicate the main
            // config's entry is kept.
            if (!config.Servers.Any(existingServer => existingServer.Id == serverId))
            {
                config.AddServer(server);
            }
        }
    }

    private static void MergeCameras(CommonConfig config, CommonConfig attachableConfig)
    {
        // The attached channel tree is added under the main root. Its bindings are then copied by
        // key, so on a key conflict the attached binding replaces the main one.
        config.ChannelsConfig.AddChannelsConfig(config.ChannelsConfig.RootSecObject, attachableConfig.ChannelsConfig, attachableConfig.ChannelsBindings);
        foreach (var binding in attachableConfig.ChannelsBindings)
        {
            config.ChannelsBindings[binding.Key] = binding.Value;
        }
    }

    private static void MergeServerViews(CommonConfig config, CommonConfig attachableConfig)
    {
        var attachableUser = attachableConfig.Users.First();
        // Only maps reachable by the attached config's first user's group are copied.
        foreach (var map in attachableConfig.GetUsersGroupSecMaps(attachableUser.Group.Id))
        {
            config.AddMap(map);
        }
    }

    private static void MergePlans(CommonConfig config, CommonConfig attachableConfig)
    {
        var rootPlan = config.Plans.FirstOrDefault();
        var attachablePlans = attachableConfig.Plans;
        if (rootPlan == null)
        {
            // The attached plan list itself is assigned, so both configs then refer to the same
            // list.
            config.Plans = attachablePlans;
            return;
        }
        // A list with only one plan holds just the attached root, and that root is dropped, so
        // nothing is added.
        if (attachablePlans.Count < 2)
        {
            return;
        }
        // The attached root plan is skipped; its direct children are re-parented by adding them to
        // the main root's Children when their Parent equals the main root's or the attached root's Id.
        var attachableRootId = attachablePlans.First().Id;
        foreach (var plan in attachableConfig.Plans.Skip(1))
        {
            // Names are read again on every pass, so plans added earlier in this loop also count
            // when a unique name is made. The attached plan object is renamed in place.
            var existingNames = config.Plans.Select(p => p.Name);
            plan.Name = UniqueNameGenerator.GenerateUniqueName(plan.Name, existingNames, " {0}");
            // Plans whose parent is some other plan keep that parent Id, which points at a plan
            // also added by this loop.
            if (plan.Parent == rootPlan.Id || plan.Parent == attachableRootId)
            {
                plan.Parent = rootPlan.Id;
                rootPlan.Children.Add(plan.Id);
            }
            config.Plans.Add(plan);
        }
    }

    private static void MergeGis(CommonConfig config, CommonConfig attachableConfig)
    {
        var gisPlan = config.GisConfig.GisPlan;
        var attachableGisPlan = attachableConfig.GisConfig.GisPlan;
        // Union drops items that are equal by their default equality and keeps the main items
        // ahead of the new ones.
        gisPlan.Children = gisPlan.Children.Union(attachableGisPlan.Children).ToList();
        gisPlan.Objects = gisPlan.Objects.Union(attachableGisPlan.Objects).ToList();
    }

    private static void MoveCamerasToCloudFolder(CommonConfig config)
    {
        // The folder Id is fixed, so every call makes a folder with the same Id.
        var cloudFolder = new SecObject { Id = Guid.Parse("5F93E11D-AADA-4B57-A922-4F596AE1B9E8"), Name = "Cloud" };
        var rootObject = config.ChannelsConfig.RootSecObject;
        // Snapshots are taken with ToList before Clear, so the items moved into the folder survive
        // the clear. Afterwards the root holds only the Cloud folder.
        var childObjects = rootObject.childObjects.ToList();
        cloudFolder.childObjects.AddRange(childObjects);
        rootObject.childObjects.Clear();
        var channels = rootObject.channels.ToList();
        cloudFolder.channels.AddRange(channels);
        rootObject.channels.Clear();
        rootObject.childObjects.Add(cloudFolder);
    }

    private static CloudConfigReceivingWarnings ApplyCloudConfigMergeChanges(CommonConfig config, CommonConfig attachableConfig)
    {
        var warnings = CloudConfigReceivingWarnings.None;
        var cameras = config.ChannelsConfig.SecChannels.ToList();
        var attachableCameras = attachableConfig.ChannelsConfig.SecChannels.ToList();
        var relatedAnalystId = Guid.Parse("BB3B38A2-22D4-41B1-A577-32F2CF109F2B");
        var firstAnalystIds = new List<Guid> { Guid.Parse("74C3C7B3-21CC-440D-9AE4-8A041EADC240"), Guid.Parse("F5F3730A-715B-402D-A660-EAAE2832A613") };
        var secondAnalystIds = new List<Guid> { Guid.Parse("5E779E1C-6AC9-4561-A004-1F4B11760B31"), Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9") };

        // Modules are removed from cloud cameras only when a peer camera already uses one of the
        // first pair of module Ids. Then only enabled cloud cameras that use one of the pair lose
        // both Ids, but every cloud camera loses the related module Id.
        if (cameras.Any(camera => camera.AttachedAnalysts.Intersect(firstAnalystIds).Any()))
        {
            var enabledCameras = attachableCameras.Where(camera => !camera.IsDisabled && camera.AttachedAnalysts.Intersect(firstAnalystIds).Any()).ToList();
            if (enabledCameras.Any())
            {
                foreach (var analystId in firstAnalystIds)
                {
                    DisableCamerasModule(analystId, enabledCameras);
                }
                DisableCamerasModule(relatedAnalystId, attachableCameras);
                warnings |= CloudConfigReceivingWarnings.FirstAnalystModulesDisabled;
            }
        }

        // The second pair follows the same rule without a related module. Each pair adds its own
        // warning flag, so both flags can be set.
        if (cameras.Any(camera => camera.AttachedAnalysts.Intersect(secondAnalystIds).Any()))
        {
            var enabledCameras = attachableCameras.Where(camera => !camera.IsDisabled && camera.AttachedAnalysts.Intersect(secondAnalystIds).Any()).ToList();
            if (enabledCameras.Any())
            {
                foreach (var analystId in secondAnalystIds)
                {
                    DisableCamerasModule(analystId, enabledCameras);
                }
                warnings |= CloudConfigReceivingWarnings.SecondAnalystModulesDisabled;
            }
        }
        return warnings;
    }

    private static void DisableCamerasModule(Guid analyticModule, List<SecChannel> cameras)
    {
        foreach (var camera in cameras)
        {
            DisableCameraModule(analyticModule, camera);
        }
    }

    /// <summary>
    /// Removes the module's settings entry and its Id from the attached list. A camera without the
    /// module is left as it was.
    /// </summary>
    private static void DisableCameraModule(Guid analyticModule, SecChannel camera)
    {
        if (camera.AnalystsSettings.ContainsKey(analyticModule))
        {
            camera.AnalystsSettings.Remove(analyticModule);
        }
        camera.AttachedAnalysts.Remove(analyticModule);
    }
}
