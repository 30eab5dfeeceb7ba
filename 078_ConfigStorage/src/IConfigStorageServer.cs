/// <summary>
/// Declares the operations sent to the storage: saving licenses, videowall configs, server data and
/// addresses, attaching a system, removing servers, updating status and resetting. It also declares
/// reads of the common config, storage status, per-server config, attachment status and a date-time
/// label.
/// </summary>
internal interface IConfigStorageServer
{
	void SaveServerLicense(Gardalor.Config.LicParams param, System.Guid serverId);
	void SendAttachSystemToStorage(Gardalor.Config.CommonConfig attachableConfig);
	void ResetStorage();

	void RemoveServer(System.Guid serverId);
	void UpdateServerStatus(System.Guid serverId, int blockedChanneles);
	void SaveVideowallConfig(Gardalor.ClientServer.Videowall.VideowallConfig videowallConfig);
    void SaveServerData(byte[] remoteControlConfiguration, System.Guid batchId);
	Gardalor.Config.CommonConfig ReceiveConfig();

	Gardalor.ConfigProviding.StorageStatus ReceiveStorageStatus();
    /// <summary>
    /// Server data is keyed by batch id, the same key that SaveServerData takes.
    /// </summary>
    byte[] ReceiveServerData(System.Guid batchId);
    Gardalor.ConfigProviding.CommonConfigInfo ReceiveStorageCommonConfigInfo();
    Gardalor.ClientServer.Videowall.VideowallConfig ReceiveVideowallConfig();
    Gardalor.ConfigProviding.SingleServerConfig ReceiveSingleServerConfig(System.Guid serverId);
    ConfigStorage.Common.ServerAttachmentStatus GetServerAttachmentStatus(System.Guid serverId);
    ConfigStorage.Common.DateTimeLabel ReceiveDateTimeLabel();
	void SaveServerAddress(string machineName, System.Guid clientId);
}
