/*
 * Declares the public channel to a server, split into Send and Receive members. The Receive
 * members match ICommonConfigProvider one for one, for example ReceiveConfig for GetConfig.
 * Several Send members match IConfigWriter operations and keep the same argument order.
 * SendLicenseData and SendServerAddress take the server id last. SendServerState and
 * SendServerPlatformInformation take it first.
 */
using System;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.ClientServer.RemoteClientControl;
using ConfigStorage.Common;

public interface IServerConnection
{
    void SaveServerLicense(LicParams param, Guid serverId);

    void RemoveServer(Guid serverId);

    void SendServerState(Guid serverId, IServerStateUpdate stateUpdate);

    void SendServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation);

    void SendLicenseData(byte[] licenseData, Guid serverId);

    CommonConfig ReceiveConfig();

    StorageStatus ReceiveStorageStatus();

    byte[] ReceiveLicenseData(Guid serverId);

    CommonConfigInfo ReceiveStorageCommonConfigInfo();

    VideowallConfig ReceiveVideowallConfig();

    ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId);

    DateTimeLabel ReceiveDateTimeLabel();

    void SendServerAddress(string address, Guid serverId);

    /// <summary>
    /// Takes no server id, unlike ReceiveLicenseData, and matches GetRawLicense in the provider.
    /// </summary>
    byte[] ReceiveLicenseBytes();

    SystemRemoteClientsInfo ReceiveRemoteClientsInfo();
}
