/*
 * Declares a service that persists configuration files and videowall settings, reads the config,
 * reads server license bytes, and keeps backups.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer.Videowall;

internal interface IConfigFileStore : IService
{
    void SaveVideowallConfig(VideowallConfig videowallConfig);

    void SaveConfigFile(string fileName, byte[] data);

    /// <summary>
    /// GetConfig and GetConfigFromFile are separate members, so callers choose between them
    /// explicitly.
    /// </summary>
    CommonConfig GetConfig();

    CommonConfig GetConfigFromFile();

    VideowallConfig GetVideowallConfig();

    byte[] GetServerLicenseData(Guid serverId);

    void MakeBackup(CommonConfig newConfig);
}
