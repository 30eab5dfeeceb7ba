/*
 * Declares a file storage service that reads the common and video wall configs, saves the video
 * wall config, writes files, returns per-server files and makes backups.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;

internal interface IConfigFileStorage : IService
{
    void SaveVideowallConfig(VideowallConfig videowallConfig);
    void WriteFile(string fileName, byte[] data);
    CommonConfig GetConfig();
    CommonConfig GetConfigFromFile();
    VideowallConfig GetVideowallConfig();
    byte[] GetServerFile(Guid serverId);
    void MakeBackup(CommonConfig newConfig);
}
