/*
 * Declares write operations on the stored configuration: whole-config saves, attaching another
 * system's config on behalf of an executing user, and per-server updates keyed by server id for
 * license, address, name, state, network and platform data, plus server removal, deletion and
 * storage deactivation.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;

internal interface IConfigSaver
{
  void SaveServerLicense(LicParams param, Guid serverId);

  void AttachSystemAndSaveConfig(CommonConfig attachableConfig, User executingUser);

  void RemoveServerConfig(Guid serverId);

  void DeactivateStorage();

  void DeleteServer(Guid serverId);

  void SaveServerAddress(Guid serverId, string address);

  void SaveServerState(Guid serverId, Gardalor.ClientServer.PortSettings portSettings);

  void SaveServerNetworkInfo(Guid changedServerId, ServerNetworkInfo serverNetworkInfo);

  void SaveServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation);

  void SaveConfig(CommonConfig newConfig);

  void SaveServerBytes(byte[] bytes, Guid serverId);

  void SaveVideowallConfig(VideowallConfig videowallConfig);

  void SaveServerName(string name, Guid serverId);

  void SaveUserServerAddress(AuthInfo authInfo, string address);
}
