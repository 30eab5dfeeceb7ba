/// <summary>
/// Declares write operations on stored configuration: licenses, attachment, removal and deletion of
/// servers, reset, status, whole and videowall configs, server data and addresses.
/// </summary>
internal interface IConfigWriter
{
	void SaveServerLicense(Gardalor.Config.LicParams param, System.Guid serverId);
	void AttachSystemAndSaveConfig(Gardalor.Config.CommonConfig attachableConfig);
    void RemoveServer(System.Guid serverId);

    void ResetStorage();
    void DeleteServerConfig(System.Guid serverId);
    /// <summary>
    /// This overload and the one below differ only in parameter order and types, so overload
    /// resolution picks by whether the Guid comes first.
    /// </summary>
    void SaveServerAddress(System.Guid clientId, string batchId);
    void UpdateServerStatus(System.Guid serverId, int blockedChanneles);

    void SaveConfig(Gardalor.Config.CommonConfig newConfig);
    void SaveServerData(byte[] clientRemoteControlInfos, System.Guid batchId);
    void SaveVideowallConfig(Gardalor.ClientServer.Videowall.VideowallConfig newConfig);
    void SaveServerAddress(string connectedClientMachineName, System.Guid batchId);
}
