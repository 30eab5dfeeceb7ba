/*
 * Declares the calls made against a config store. The Save, Send, Reset, Delete and Set methods
 * push licenses, an attachable system, videowall config, server files, paths and statuses. The
 * Receive methods fetch the common config and its info, storage status, server files, each
 * server's config and attachment status, a date-time label and remote clients info, with the same
 * return types as the matching Get methods of IConfigStorageReader.
 */
using System;
using Gardalor.Config;
using Gardalor.ClientServer.Videowall;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;
using Gardalor.ClientServer.RemoteClientControl;

public interface IConfigStorageReceiver
{
	void SaveServerLicense(LicParams param, Guid serverId);

	void SendAttachSystemToStorage(CommonConfig attachableConfig);

	void ResetAttachments();

	void DeleteServerConfig(Guid serverId);

	void SetServerStatus(Guid serverId, int status);

	void SaveVideowallConfig(VideowallConfig config);

	void SaveServerFile(byte[] file, Guid serverId);

	CommonConfig ReceiveConfig();

	StorageStatus ReceiveStorageStatus();

	byte[] ReceiveServerFile(Guid serverId);

	CommonConfigInfo ReceiveStorageCommonConfigInfo();

	VideowallConfig ReceiveVideowallConfig();

	SingleServerConfig ReceiveSingleServerConfig(Guid serverId);

	ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId);

	DateTimeLabel ReceiveDateTimeLabel();

	void SaveServerPath(string path, Guid serverId);

	SystemRemoteClientsInfo ReceiveRemoteClientsInfo();
}
