/*
 * Declares read access to the stored configuration on top of ICommonConfigSource. It returns the
 * whole config or one prepared for configuring under given auth info, storage and attachment
 * status, per-server config bytes, and videowall and remote clients data, and it filters a list of
 * server ids.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;

internal interface IServerConfigProvider : ICommonConfigSource
{
  CommonConfig GetConfig();

  TimedServersConnectionsInfo GetTimedServersConnectionsInfo();

  StorageStatus GetStorageStatus();

  byte[] GetServerConfigBytes(Guid serverId);

  List<Guid> FilterServerIds(List<Guid> serverIds);

  CommonConfigInfo GetCommonConfigInfo();

  VideowallConfig GetVideowallConfig();

  ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId);

  DateTimeLabel GetDateTimeLabel();

  SystemRemoteClientsInfo GetRemoteClientsInfo();

  byte[] GetSerializedConfig();

  CommonConfig GetConfigForConfigure(AuthInfo authInfo);
}
