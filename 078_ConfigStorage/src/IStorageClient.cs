/*
 * Client contract for a config storage: the void methods push licenses, attachments, removals,
 * status, names, videowall config and server data to it, and the Receive methods fetch config,
 * storage status, server data, config info, videowall and single-server config, attachment status
 * and the date-time label.
 */
using Gardalor.Config;
using System;
using Gardalor.ClientServer.Videowall;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;

internal interface IStorageClient
{
    void SaveServerLicense(LicParams param, Guid serverId);
    void SendAttachSystemToStorage(CommonConfig attachableConfig);
    void RequestConfigUpdate();
    void RemoveServer(Guid serverId);
    void SetServerStatus(Guid serverId, int status);
    void SendVideowallConfig(VideowallConfig config);
    void SaveServerData(byte[] data, Guid serverId);
    CommonConfig ReceiveConfig();
    StorageStatus ReceiveStorageStatus();
    byte[] ReceiveServerData(Guid serverId);
    CommonConfigInfo ReceiveStorageCommonConfigInfo();
    VideowallConfig ReceiveVideowallConfig();
    SingleServerConfig ReceiveSingleServerConfig(Guid serverId);
    ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId);
    DateTimeLabel ReceiveDateTimeLabel();
    /// <summary>
    /// Unlike IConfigUpdater, the name comes before the Guid here.
    /// </summary>
    void SetServerName(string name, Guid serverId);
}
