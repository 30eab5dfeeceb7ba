/*
 * Implements IConfigProvider on top of a ConfigFileStorage tied to the backup log source and
 * logger, so backups are written to and read back from files.
 */
using System;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;

internal class ConfigStorageAdapter : IConfigProvider
{
  private readonly ConfigFileStorage _fileStorage;

  public ConfigStorageAdapter()
  {
    _fileStorage = new ConfigFileStorage(ApplicationLogSource.Backup, LoggerProvider.BackupLogger);
  }

  public void SaveConfig(CommonConfig config)
  {
    _fileStorage.WriteConfig(config);
  }

  public void SaveFileData(string fileName, byte[] data)
  {
    _fileStorage.WriteFileData(fileName, data);
  }

  public void SaveVideowallConfig(VideowallConfig videowallConfig)
  {
    _fileStorage.WriteVideowallConfig(videowallConfig);
  }

  public byte[] GetFileData(Guid fileId)
  {
    return _fileStorage.ReadFileData(fileId);
  }

  public CommonConfig GetSingleUserConfig(Gardalor.AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId)
  {
    // A fresh copy is read from file for each call. That same object is passed to
    // ConvertToSingleUserConfig for the given user and connected server, then returned.
    var config = GetConfig();
    ConfigExtensions.ConvertToSingleUserConfig(config, authInfo, connectedServerUrl, connectedServerId);

    return config;
  }

  public VideowallConfig GetVideowallConfig()
  {
    return _fileStorage.ReadVideowallConfig();
  }

  public CommonConfig GetConfig()
  {
    return _fileStorage.ReadConfig();
  }
}
