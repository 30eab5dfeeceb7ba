/*
 * Write-side contract: saves licenses, configs, videowall config and per-server data, attaches
 * systems, removes or detaches servers, sets server name, status and alias, and requests a config
 * update. SetServerName takes the Guid first, but SetServerAlias takes it last.
 */
using System;
using Gardalor.Config;
using Gardalor.ClientServer.Videowall;

internal interface IConfigUpdater
{
    void SaveServerLicense(LicParams param, Guid serverId);
    void AttachSystemAndSaveConfig(CommonConfig attachableConfig);
    void RemoveServer(Guid serverId);
    void RequestConfigUpdate();
    void DetachServer(Guid serverId);
    void SetServerName(Guid serverId, string name);
    void SetServerStatus(Guid serverId, int status);
    void SaveConfig(CommonConfig newConfig);
    void SaveServerData(byte[] data, Guid serverId);
    void SaveVideowallConfig(VideowallConfig config);
    void SetServerAlias(string alias, Guid serverId);
}
