/*
 * Service contract with two merges: cloud configs plus proxy server URLs and a cloud user name
 * become one CommonConfig, and a peer config combined with a cloud config yields a
 * ConfigReceiveResult.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.Config;

internal interface ICloudConfigMerger : IService
{
    #region Public Methods and Operators

    CommonConfig MergeCloudConfigs(
        List<CommonConfig> cloudCommonConfigs,
        List<ServerUrls> proxyServersUrls,
        string cloudUserName);

    ConfigReceiveResult MergePeerWithCloudConfig(
        CommonConfig peerConfig,
        CommonConfig cloudConfig,
        CloudUserConnectionInformation connectionInformation);

    #endregion
}
