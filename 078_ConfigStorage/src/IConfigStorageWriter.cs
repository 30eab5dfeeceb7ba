/*
 * Declares write access to the config store: licenses, configs, videowall config, server files,
 * paths, names and statuses. It also covers attaching a system, activating the store for a server
 * id, deactivating it and detaching a server. Five of its methods share their signatures with
 * IConfigStorageReceiver.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NumericRange;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;

internal interface IConfigStorageWriter
{
	void SaveServerLicense(LicParams param, Guid serverId);

	void AttachSystemAndSaveConfig(CommonConfig attachableConfig);

	void ActivateStorage(Guid serverId);

	void DeactivateStorage();

	void DetachServer(Guid serverId);

	void SetServerName(Guid serverId, string name);

	void SetServerStatus(Guid serverId, int status);

	void SaveConfig(CommonConfig newConfig);

	void SaveServerFile(byte[] file, Guid serverId);

	void SaveVideowallConfig(VideowallConfig config);

	void SaveServerPath(string path, Guid serverId);
}
