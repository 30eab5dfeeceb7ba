/*
 * Declares the client side of a configuration storage. Send and Save methods push per-server data,
 * keyed by server id, such as license, state, platform details, raw config bytes and URL. Receive
 * methods fetch the common config, storage status, per-server bytes, videowall config, attachment
 * status, a date-time label, serialized config and remote clients info.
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

  void SaveServerState(Guid serverId, Gardalor.ClientServer.PortSettings portSettings);

  void SendServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation);

  void SendServerBytes(byte[] bytes, Guid serverId);

  CommonConfig ReceiveConfig();

  StorageStatus ReceiveStorageStatus();

  byte[] ReceiveServerConfigBytes(Guid serverId);

  CommonConfigInfo ReceiveStorageCommonConfigInfo();

  VideowallConfig ReceiveVideowallConfig();

  ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId);

  DateTimeLabel ReceiveDateTimeLabel();

  void SendServerUrl(string url, Guid serverId);

  byte[] ReceiveSerializedConfig();

  SystemRemoteClientsInfo ReceiveRemoteClientsInfo();
}
