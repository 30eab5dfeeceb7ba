/*
 * Pushes the list of servers in a cloud-connected system to the cloud API.
 * UpdateSystemInformationAsync treats the first configured server as the main one and asks it over
 * local HTTP for its storage id and full config, stopping if the ids differ. If the cloud was
 * manually disconnected since the previous settings, it first calls the cloud client with the old
 * credentials and system id. While still connected, it resends the server list every ten seconds
 * until the cloud answers OK or the token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.Config;
using Gardalor.ConfigProviding.Requests;
using Gardalor.Util;
using ConfigProviderRequestSender = Gardalor.ConfigProviding.ConfigProvider;


// ReSharper disable once CheckNamespace
internal class SystemInformationUpdater : Gardalor.IService, CloudSystemInformationUpdater
{
    private readonly CloudApiClient cloudApiClient;

    public SystemInformationUpdater(CloudApiClient cloudApiClient)
    {
        this.cloudApiClient = cloudApiClient;
    }


    public async Task UpdateSystemInformationAsync(CommonConfig singleServerConfig,
        CloudSettings previousCloudSettings,
        CancellationToken token)
    {
        IEnumerable<SecServer> servers = singleServerConfig.Servers;
        // First() throws if Servers is empty.
        SecServer mainServer = servers.First();
        CommonConfig commonConfig = await TryGetFullConfigAsync(mainServer, singleServerConfig);
        if (commonConfig == null)
            return;
        CloudSettings cloudSettings = singleServerConfig.CloudSettings;
        // This runs only on a change from connected to manually disconnected, so it uses the
        // previous settings' credentials and system id.
        if (!cloudSettings.IsConnected && previousCloudSettings.IsConnected && cloudSettings.IsCloudManuallyDisconnected)
            await DisableCloudSystemAsync(previousCloudSettings);
        if (!cloudSettings.IsConnected)
            return;
        while (!token.IsCancellationRequested)
        {
            // Credentials come from the fetched full config, while the connection checks above
            // read singleServerConfig.
            CloudAccountCredentials cloudAccountCredentials = commonConfig.CloudSettings.CloudAccountCredentials;
            SystemInformation systemInformation = GetSystemInformation(mainServer, commonConfig);
            bool success = await SendSystemInformationAsync(cloudAccountCredentials, systemInformation);
            if (success)
                break;
            // Passing the token makes Task.Delay throw on cancellation instead of waiting out the
            // ten seconds.
            await Task.Delay(TimeSpan.FromSeconds(10), token);
        }
    }

    //Disables cloud system
    private async Task DisableCloudSystemAsync(CloudSettings previousCloudSettings)
    {
        CloudAccountCredentials cloudAccountCredentials = previousCloudSettings.CloudAccountCredentials;
        // CancellationToken.None means the caller's token cannot cancel this request.
        await cloudApiClient.SystemByIdAsync(cloudAccountCredentials, previousCloudSettings.PeerToPeerSettings.SystemId, CancellationToken.None);
    }

    private static async Task<CommonConfig> TryGetFullConfigAsync(SecServer currentServer, CommonConfig singleServerConfig)
    {
        ConfigProviderRequestSender configProviderRequestSender;
        {
            ServerUrls urlsDefault = currentServer.GetServerUrls(Gardalor.Network.NetworkProtocol.Http);
            string superUser = singleServerConfig.SuperUser;
            string superPass = singleServerConfig.SuperPass;
            AuthInfo superAdmin = AuthInfo.CreateFromStrings(superUser, superPass);
            // The sender talks to the main server's local HTTP URL with the super user credentials
            // from the single-server config.
            configProviderRequestSender = new ConfigProviderRequestSender(urlsDefault.LocalUrl, superAdmin, 15000);
        }
        Guid actualGuidOfServer = await Gardalor.Util.TaskUtility.TaskLauncher.RunLongRunningTaskAsync(configProviderRequestSender.GetStorageId);
        Guid targetGuidOfServer = currentServer.Id;
        // If the id the running server reports differs from the configured id, null is returned
        // and the caller skips all cloud work.
        bool serverIsNotDeleted = targetGuidOfServer.Equals(actualGuidOfServer);
        if (!serverIsNotDeleted)
            return null;
        CommonConfig fullConfig = await Gardalor.Util.TaskUtility.TaskLauncher.RunLongRunningTaskAsync(configProviderRequestSender.GetSingleUserConfig);
        return fullConfig;
    }

    private async Task<bool> SendSystemInformationAsync(CloudAccountCredentials credentials, SystemInformation systemInformation)
    {
        CloudResponseBase cloudResponse = await cloudApiClient.SaveSystemServersAsync(credentials, systemInformation);
        // Any status other than 200, including other 2xx codes, counts as failure and makes the
        // caller retry.
        if (cloudResponse.StatusCode == HttpStatusCode.OK)
        {
            Loggers.PeerToPeerLogger.LogInfo("Sending system information process done successfully");
            return true;
        }

        Loggers.PeerToPeerLogger.LogError("Error during sending update system information");
        return false;
    }

    private static SystemInformation GetSystemInformation(SecServer mainServer, CommonConfig commonConfig)
    {
        // Only servers whose id equals the main server's id are flagged main; with servers A
        // (main) and B, A gets true and B false.
        List<SystemServerInformation> systemServerInformations = commonConfig.Servers.Select(s => new SystemServerInformation
        {
            Name = s.Name,
            ServerGuid = s.Id,
            IsMainServer = s.Id == mainServer.Id
        }).ToList();
        return new SystemInformation
        {
            SystemId = commonConfig.CloudSettings.PeerToPeerSettings.SystemId,
            ServersInformation = systemServerInformations
        };
    }
}
