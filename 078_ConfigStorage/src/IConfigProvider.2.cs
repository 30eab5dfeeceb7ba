/*
 * Read-only query contract returning the common config and its info, timed server connection info,
 * storage status, videowall config, date-time label and remote clients info, plus per-server data,
 * single-server config and attachment status looked up by server id. FilterServerIds takes a list
 * of ids and returns a list of ids.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer.Videowall;
using ConfigStorage.Common;
using Gardalor.ClientServer.RemoteClientControl;

internal interface IConfigProvider
{
    CommonConfig GetConfig();
    TimedServersConnectionsInfo GetTimedServersConnectionsInfo();
    StorageStatus GetStorageStatus();
    byte[] GetServerData(Guid serverId);
    List<Guid> FilterServerIds(List<Guid> serverIds);
    CommonConfigInfo GetCommonConfigInfo();
    VideowallConfig GetVideowallConfig();
    SingleServerConfig GetSingleServerConfig(Guid serverId);
    ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId);
    DateTimeLabel GetDateTimeLabel();
    SystemRemoteClientsInfo GetRemoteClientsInfo();
}
