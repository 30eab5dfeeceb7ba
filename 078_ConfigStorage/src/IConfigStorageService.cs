/*
 * Declares a service that saves and returns the common and videowall configs and server files,
 * builds a config for one user's auth and connected server, and makes backups.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;

public interface IConfigStorageService : IService
{
	void SaveConfig(CommonConfig config);

	void SaveVideowallConfig(VideowallConfig config);

	void SaveServerBytes(string path, byte[] data);

	CommonConfig GetConfig();

	CommonConfig GetSingleUserConfig(AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId);

	VideowallConfig GetVideowallConfig();

	byte[] GetServerFile(Guid serverId);

	void MakeBackup(CommonConfig newConfig);
}
