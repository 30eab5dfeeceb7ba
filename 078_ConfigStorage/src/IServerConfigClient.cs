/*
 * Declares a public client for a configuration server. Its Save and Send members push per-server
 * data such as license, availability, name, platform information and file bytes. Its Receive
 * members fetch the common config, storage status, video wall config, date-time label, remote
 * clients info and server files. IStorageInfoService returns this type from its
 * GetServerConnection overloads.
 */
using System;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;

public interface IServerConfigClient
{
    void SaveServerLicense(LicParams param, Guid serverId);
    void RemoveServerConfig(Guid serverId);
    void SaveServerAvailability(Guid serverId, ServerAvailabilityStatus status);
    void SaveServerName(Guid serverId, string name);
    void SendServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation);
    void SaveServerFileData(byte[] fileData, Guid serverId);
    CommonConfig ReceiveConfig();
    StorageStatus ReceiveStorageStatus();
    byte[] ReceiveServerFile(Guid serverId);
    CommonConfigInfo ReceiveStorageCommonConfigInfo();
    VideowallConfig ReceiveVideowallConfig();
    ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId);
    DateTimeLabel ReceiveDateTimeLabel();
    void ReceiveServerLabel(string label, Guid serverId);
    byte[] ReceiveServerData();
    SystemRemoteClientsInfo ReceiveRemoteClientsInfo();
}
