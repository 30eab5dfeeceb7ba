/*
 * Declares queries over the stored configuration: the common config and its info, the video wall
 * config, server files and attachment status, connection times, storage status, remote clients, a
 * date-time label and a backup as raw bytes. Only GetConfigForConfigure takes caller credentials,
 * and FilterServerIds maps one list of server ids to another.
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

internal interface IConfigInfoProvider
{
    CommonConfig GetConfig();
    TimedServersConnectionsInfo GetTimedServersConnectionsInfo();
    StorageStatus GetStorageStatus();
    byte[] GetServerFile(Guid serverId);
    List<Guid> FilterServerIds(List<Guid> serversIds);
    CommonConfigInfo GetCommonConfigInfo();
    VideowallConfig GetVideowallConfig();
    ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId);
    DateTimeLabel GetDateTimeLabel();
    SystemRemoteClientsInfo GetRemoteClientsInfo();
    byte[] GetConfigBackup();
    CommonConfig GetConfigForConfigure(AuthInfo authInfo);
}
