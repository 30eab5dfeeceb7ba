/*
 * Signs a client in through a cloud account and gathers the configuration it should use. The entry
 * method asks the cloud API for the user's connection information and turns failed responses into
 * exceptions or a result value. On success it rewrites the credentials and publishes the
 * connection information. It then chooses from two facts, whether any systems are listed and
 * whether a main server connection is given, among no config, cloud config, peer config or both.
 * Cloud config is fetched in parallel from each listed system, merged, and followed by plan image
 * loading. Each received config is also recorded in the system info registry, and the credentials
 * object is changed in place along the way.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Gardalor;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.Common;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Util;
using Gardalor.Util.TaskUtility;

/// <summary>
/// Every field is readonly and set only by the constructor, so the service keeps no mutable state
/// of its own; all state changes go to the injected collaborators or to the credentials passed in.
/// </summary>
internal class CloudConnectionService : IConfigRegistry, IService
{
    private readonly CloudApiClient _cloudApiClient;

    private readonly ICloudConfigMerger _configMerger;

    private readonly ICloudUserConnectionSync _userConnectionSync;

    private readonly _c2LOhU6kivL6KaEp1mT5LipyCwI _configProviderFactory;

    private readonly ICloudUrlProvider _cloudUrlProvider;

    private readonly IMapRegistry _mapRegistry;

    private readonly SystemInfoRegistry _systemInfoRegistry;

    public CloudConnectionService(CloudApiClient cloudApiClient, ICloudConfigMerger configMerger, ICloudUserConnectionSync userConnectionSync, _c2LOhU6kivL6KaEp1mT5LipyCwI configProviderFactory, ICloudUrlProvider cloudUrlProvider, IMapRegistry mapRegistry, SystemInfoRegistry systemInfoRegistry)
        {
            _cloudApiClient = cloudApiClient;
            _configMerger = configMerger;
            _userConnectionSync = userConnectionSync;
            _configProviderFactory = configProviderFactory;
            _cloudUrlProvider = cloudUrlProvider;
            _mapRegistry = mapRegistry;
            _systemInfoRegistry = systemInfoRegistry;
        }

        /// <summary>
        /// Throws on an unauthorized response, on status 460 outside Cloud mode, and on any other
        /// failure in Cloud mode. A non-Cloud failure instead returns a result value. On success,
        /// callers should expect the credentials' auth info and, in some branches, the host and
        /// port fields to have been overwritten.
        /// </summary>
        public ConfigReceiveResult _PsmWjox9YsVfMGoG9DQqWFoPIlG(ClientCredentials credentials)
        {            
            bool isCloudMode = credentials._pyTGcNdHSrGovJ4cJuJScwnSFDf() == AuthenticationMode.Cloud;
            
            if (!isCloudMode)
            {
                // Outside Cloud mode the address is built from the credentials' host and port
                // fields and handed to the URL provider before the cloud request is made.
                string serverAddress = ClientSession._5CjJPv4vrpT9dxRHShirss4jax(credentials._JBUvArHhJ9M0a8xAZ2whqDLZbDDA, credentials._VupgLmUec1KnKbOhH0Dw512Adpk, credentials._h69Zhg9MPMHlrH7vfx3KcL7NeRA());
                _cloudUrlProvider._aVXMBvvYNxbbTQrWQowMhgIaKeG(serverAddress);
            }

            CloudResponse<CloudUserConnectionInformation> response = GetUserConnectionInformation(credentials);
            // A 401 also makes isFailed true, and a 460 does too, so the order of the checks below
            // decides which outcome wins.
            bool isUnauthorized = ((CloudResponseBase)response)._xbG8ES33SlFMtVXrW17IdUL6qJA() == System.Net.HttpStatusCode.Unauthorized;
            bool isFailed = ((CloudResponseBase)response)._xbG8ES33SlFMtVXrW17IdUL6qJA() != System.Net.HttpStatusCode.OK;
            // Status 460 gets special handling only when not in Cloud mode; in Cloud mode it falls
            // through to the generic failure exception.
            bool isUnionLicenseError = ((CloudResponseBase)response)._xbG8ES33SlFMtVXrW17IdUL6qJA() == (System.Net.HttpStatusCode)460 && !isCloudMode;

            if (isUnauthorized || isFailed || isUnionLicenseError)
            {
                // Runs once for any failure, before the branches below throw or return.
                _cloudUrlProvider._TTUTZPoo3NVqXPDBVWN6Cm7Btsv();
            }

            // Must come first: unauthorized is also failed, and testing isFailed earlier would
            // hide this exception.
            if (isUnauthorized)
            {
                throw new ServerNotAuthentificatedException(string.Empty);
            }

            if (isUnionLicenseError)
            {
                throw new UnionLicenseException(Localization.Strings.ClientLib.UnionLicenseError);
            }

            if (isFailed && isCloudMode)
            {
                throw new _hqWXND8CXhAXMA1lURLIRW0HR4I("Error during get user connection information. " + $"Status code: {((CloudResponseBase)response)._xbG8ES33SlFMtVXrW17IdUL6qJA()}");
            }
            
            // Reached only outside Cloud mode with a non-OK status other than 401 or 460.
            if (isFailed)
            {
                return ConfigReceiveResult._tE6LbUBEmXPjNcvt2lv34tQgp7N;
            }

            CloudUserConnectionInformation cloudInfo = response.Data;
            // Example: a user who typed alice gets display name alice, while user name and
            // password become the cloud's ServerLogin and PasswordHash. Later calls that read this
            // auth info see the replaced values.
            if (!isCloudMode)
            {
                credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh().UserDisplayName = credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh().UserName;
                credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh().UserName = cloudInfo.ServerLogin;
                credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh().Password = cloudInfo.PasswordHash;
            }
            credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh().UserType = UserType.Cloud;

            _yHoMzH4EVbEdBAkFsBx44MtKtgA._093IDLcCvaAudhZtbWFJAt4bxuT(AuthenticationMode.Cloud);
            _userConnectionSync.PublishUserConnection(cloudInfo);

            CloudConfigIntent intent = GetConfigIntent(cloudInfo);

            switch (intent)
            {
                case CloudConfigIntent.None:
                    return ConfigReceiveResult._ppj3i4YAuNDOethq38jreacki1I;
                case CloudConfigIntent.Cloud:
                    // The config is received before the address is overwritten, so an exception
                    // here leaves the host and port unchanged.
                    ConfigReceiveResult cloudReceiveDto = ReceiveCloudConfig(cloudInfo.SystemsInformation, credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh());

                    if (isCloudMode)
                    {
                        SetServerAddress(credentials, cloudInfo.ServerUrl);
                    }
                    return cloudReceiveDto;
                case CloudConfigIntent.Peer:
                    // The peer config comes from the server given by the credentials, not from the
                    // cloud list.
                    CommonConfig peerCommonConfig = ReceiveCommonConfig(credentials._lHblMITrWPlxepoErl8CqPrC3fH(), credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh());
                    ConfigReceiveResult peerConfig = new ConfigReceiveResult(peerCommonConfig);
                    return peerConfig;
                case CloudConfigIntent.PeerAndCloud:
                    ConfigReceiveResult withBothConfigsDto = ReceivePeerAndCloudConfig(credentials, cloudInfo);
                    return withBothConfigsDto;
                default:
                    throw new ArgumentOutOfRangeException($"Not supported intent ${intent}");
            }
        }

        /// <summary>
        /// Example: two systems and a main server give PeerAndCloud; two systems and no main server
        /// give Cloud; no systems with a main server give Peer; neither gives None.
        /// </summary>
        private CloudConfigIntent GetConfigIntent(CloudUserConnectionInformation connectionInformation)
        {
            bool hasSystems = connectionInformation.SystemsInformation.Any();
            bool hasMainServer = connectionInformation.MainServerConnectionInformation != null;
            if (hasMainServer && hasSystems)
            {
                return CloudConfigIntent.PeerAndCloud;
            }
            
            if (hasSystems)
            {
                return CloudConfigIntent.Cloud;
            }
            
            if (hasMainServer)
            {
                return CloudConfigIntent.Peer;
            }
            
            return CloudConfigIntent.None;
        }

        /// <summary>
        /// Both fetches are always attempted, and neither can throw because each catches its own
        /// errors. The server address is overwritten only when the cloud fetch alone succeeded;
        /// when the peer fetch succeeded, the credentials keep pointing at the peer server.
        /// </summary>
        private ConfigReceiveResult ReceivePeerAndCloudConfig(ClientCredentials credentials, CloudUserConnectionInformation connectionInformation)
        {
            bool cloudReceived = TryReceiveCloudCommonConfig(credentials, connectionInformation, out CommonConfig commonConfig);
            bool peerReceived = TryReceivePeerCommonConfig(credentials, out CommonConfig peerCommonConfig);

            if (cloudReceived && peerReceived)
            {
                // When both fetches succeed, the configs are merged together with the connection
                // information instead of one being preferred.
                return _configMerger.MergePeerWithCloudConfig(peerCommonConfig, commonConfig, connectionInformation);
            }
            
            if (cloudReceived)
            {
                ConfigReceiveResult result = new ConfigReceiveResult(commonConfig, CloudConfigReceivingWarnings.PeerServerCommonConfigReceiveError, "");
                SetServerAddress(credentials, connectionInformation.ServerUrl);
                return result;
            }
            
            if (peerReceived)
            {
                return new ConfigReceiveResult(peerCommonConfig);
            }
            
            return ConfigReceiveResult._sSoevKlTZ8BLFMVQDiTEp9g7r4p;
        }

        /// <summary>
        /// Catches any exception, logs it and returns false with the out value left null; warnings
        /// from the cloud result are dropped and only its CommonConfig is kept.
        /// </summary>
        private bool TryReceiveCloudCommonConfig(ClientCredentials credentials, CloudUserConnectionInformation cloudUserConnectionInformation, out CommonConfig cloudCommonConfig)
        {
            cloudCommonConfig = null;
            try
            {
                ConfigReceiveResult cloudReceiveDto = ReceiveCloudConfig(cloudUserConnectionInformation.SystemsInformation, credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh());
                cloudCommonConfig = cloudReceiveDto.CommonConfig;
                return true;
            }
            catch (Exception exception)
            {
                LoggerFactory._xgnvdTzQ7ieuWibiKg4oIQjYXih(exception, "Error on receive cloud CommonConfig");
                return false;
            }
        }

        /// <summary>
        /// On success the peer config is also registered under its own Name, just as cloud systems
        /// are registered in ReceiveCloudConfig.
        /// </summary>
        private bool TryReceivePeerCommonConfig(ClientCredentials credentials, out CommonConfig peerCommonConfig)
        {
            peerCommonConfig = null;
            try
            {
                peerCommonConfig = ReceiveCommonConfig(credentials._lHblMITrWPlxepoErl8CqPrC3fH(), credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh());
                _systemInfoRegistry.AddSystemInfo(peerCommonConfig.Name, peerCommonConfig);
                return true;
            }
            catch (Exception exception)
            {
                LoggerFactory._xgnvdTzQ7ieuWibiKg4oIQjYXih(exception, "Error on receive peer CommonConfig");
                return false;
            }
        }

        private CommonConfig ReceiveCommonConfig(string serverUrl, AuthInfo authInfo)
        {
            ServerUrls serverUrls = new ServerUrls(serverUrl);
            // ForceGetFromServer is passed on every call, both for peer and for each cloud system.
            return _configProviderFactory.CreateSingleUserConfigProvider(serverUrls, authInfo).GetSingleUserConfig(ClientsConfigPriority.ForceGetFromServer);
        }

        private ConfigReceiveResult ReceiveCloudConfig(IEnumerable<CloudSystemInfo> systemsInformation, AuthInfo authInfo)
        {
            // Tasks add results concurrently, so thread-safe bags collect both the results and the
            // URLs that failed.
            ConcurrentBag<Tuple<ServerUrls, CommonConfig>> cloudServersUrlsAndCommonConfigs = new ConcurrentBag<Tuple<ServerUrls, CommonConfig>>();

            TaskAggregator taskAggregator = new TaskAggregator();

            ServerInfoEx pIpBeforeLogin = null;
            var sameServers = new ConcurrentBag<string>();

            foreach (CloudSystemInfo item in systemsInformation)
            {
                // Copied into per-iteration locals so each task's lambda captures its own system
                // rather than a shared loop variable.
                CloudSystemInfo clusterServers = item;
                string serverUrl = item.ServerUrl;
                taskAggregator.StartNew($"ReceiveCommonConfig from {serverUrl} task", () =>
                {
                    try
                    {
                        CommonConfig commonConfig = ReceiveCommonConfig(serverUrl, authInfo);
                        // When the system gives no connection server id, the id of the first
                        // server in the received config is used instead.
                        Guid connectionServerId = clusterServers.ConnectionServerId != Guid.Empty
                            ? clusterServers.ConnectionServerId
                            : commonConfig.Servers.First().Id;

                        var serveUrl = new ServerUrls(serverUrl, connectionServerId);
                        cloudServersUrlsAndCommonConfigs.Add(Tuple.Create(serveUrl, commonConfig));

                        string systemName = clusterServers.Name;
                        _systemInfoRegistry.AddSystemInfo(systemName, commonConfig);
                    }
                    catch (ConfigProviderException)
                    {
                        sameServers.Add(serverUrl);
                    }
                });
            }

            // Blocks the caller until every per-system task has finished, so the bags are complete
            // before they are read.
            taskAggregator.WhenAll().GetAwaiter().GetResult();

            ClientSession._SmNMdApm3ZpCRNxO32BqdaXpjzq = pIpBeforeLogin?.ClientIp;
            
            List<ServerUrls> list = cloudServersUrlsAndCommonConfigs.Select((Tuple<ServerUrls, CommonConfig> x) => x.Item1).ToList();
            List<CommonConfig> commonConfigs = cloudServersUrlsAndCommonConfigs.Select((Tuple<ServerUrls, CommonConfig> x) => x.Item2).ToList();
            
            // Thrown only when every system failed; partial failure turns into a warning instead.
            if (!commonConfigs.Any())
            {
                throw new ConfigProviderException(Localization.Strings.ConfigStorage.Errors.ErrorGetConfig);
            }

            // The merge receives the successful configs, their URLs and the user name; systems
            // that failed are absent from all of them.
            CommonConfig commonConfig2 = _configMerger.MergeCloudConfigs(commonConfigs, list, authInfo.UserName);
            LoadPlanImages(cloudServersUrlsAndCommonConfigs, commonConfig2, authInfo);
            
            CloudConfigReceivingWarnings warnings = CloudConfigReceivingWarnings.None;
            string warningMessage = string.Empty;
            // Example: two skipped URLs produce the localized text followed by each URL on its own
            // line, and the SameServersDisabled flag is set.
            if (sameServers.Any())
            {
                warningMessage = Localization.Strings.ClientLib.SameServersDisabled;
                foreach (var server in sameServers)
                {
                    warningMessage += Environment.NewLine + server;
                }

                warnings |= CloudConfigReceivingWarnings.SameServersDisabled;
            }
            
            ConfigReceiveResult cloudReceiveDto = new ConfigReceiveResult(commonConfig2, warnings, warningMessage);
            return cloudReceiveDto;
        }

        /// <summary>
        /// Images are loaded per server using its local URL under the merged config's Id. Stale
        /// ones are removed only afterwards, against the merged plan list.
        /// </summary>
        private void LoadPlanImages(IEnumerable<Tuple<ServerUrls, CommonConfig>> serversUrlsAndCommonConfigs, CommonConfig cloudCommonConfig, AuthInfo authInfo)
        {
            foreach (Tuple<ServerUrls, CommonConfig> item in serversUrlsAndCommonConfigs)
            {
                string serverUrl = item.Item1.LocalUrl;
                CommonConfig commonConfig = item.Item2;
                _mapRegistry.LoadPlanImages(commonConfig.Plans, cloudCommonConfig.Id, serverUrl, authInfo);
            }
            _mapRegistry.RemoveNonActualPlanImages(cloudCommonConfig.Plans, cloudCommonConfig.Id);
        }

        /// <summary>
        /// The stored user name is sent as the cloud account email. In non-Cloud mode it is called
        /// before the credentials are rewritten, so it still holds what the user entered.
        /// </summary>
        private CloudResponse<CloudUserConnectionInformation> GetUserConnectionInformation(ClientCredentials credentials)
        {
            CloudAccountCredentials credential =
                new CloudAccountCredentials
                {
                    UserEmail = credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh().UserName,
                    Password = credentials._OhQ7vfDqTAWF8lgAtF8hoM07Reh().Password
                };

            // The asynchronous API call is run synchronously, so the entry method blocks until the
            // cloud answers.
            return TaskLauncher.RunTaskSynchronously(() => _cloudApiClient._XC2VvdzB5gBfacDfr8dMbOuZL7O(credential));
        }

        /// <summary>
        /// Overwrites the same host and port fields that the entry method reads to build the server
        /// address outside Cloud mode.
        /// </summary>
        private void SetServerAddress(ClientCredentials credentials, string serverUrl)
        {
            credentials._JBUvArHhJ9M0a8xAZ2whqDLZbDDA = UrlHelper.GetHostFromUrl(serverUrl);
            credentials._VupgLmUec1KnKbOhH0Dw512Adpk = UrlHelper.GetPortFromUrl(serverUrl, 8080);
        }
    }
