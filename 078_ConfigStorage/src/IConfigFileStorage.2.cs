/*
 * Declares a service that stores the common and videowall configs in files, reads them back,
 * returns one server's config bytes by id and backs up configs.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;

internal interface IConfigFileStorage : IService
{
  void SaveVideowallConfig(VideowallConfig videowallConfig);

  void SaveFileBytes(string fileName, byte[] bytes);

  CommonConfig GetConfig();

  CommonConfig GetConfigFromFile();

  VideowallConfig GetVideowallConfig();

  byte[] GetServerConfigBytes(Guid serverId);

  void MakeBackup(CommonConfig newConfig);
}
