/*
 * Declares read access to the config store, on top of ICommonConfigSource: the common config and
 * its info, the videowall config, each server's config, file and attachment status, the storage
 * status, timed connection info, a date-time label, remote clients info, and a filter over a list
 * of server ids.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;
using Gardalor.ClientServer.RemoteClientControl;

internal interface IConfigStorageReader : ICommonConfigSource
{
	CommonConfig GetConfig();

	TimedServersConnectionsInfo GetTimedServersConnectionsInfo();

	StorageStatus GetStorageStatus();

	byte[] GetServerFile(Guid serverId);

	List<Guid> FilterServerIds(List<Guid> serverIds);

	CommonConfigInfo GetCommonConfigInfo();

	VideowallConfig GetVideowallConfig();

	SingleServerConfig GetSingleServerConfig(Guid serverId);

	ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId);

	DateTimeLabel GetDateTimeLabel();

	SystemRemoteClientsInfo GetRemoteClientsInfo();
}
