/// <summary>
/// Declares read operations on stored configuration: the common config and its info, the videowall
/// config, per-server configs and attachment status, storage status, timed connection info, server
/// clock and remote client data.
/// </summary>
internal interface IStorageConfigReader
{
	Gardalor.Config.CommonConfig GetConfig();
    Gardalor.ConfigProviding.TimedServersConnectionsInfo GetTimedServersConnectionsInfo();
    Gardalor.ConfigProviding.StorageStatus GetStorageStatus();
    /// <summary>
    /// The data is looked up by batch id.
    /// </summary>
    byte[] GetClientGuiRemoteControlInfo(System.Guid batchId);
    System.Collections.Generic.List<System.Guid> FilterServerIds(System.Collections.Generic.List<System.Guid> actualBatchIds);
	Gardalor.ConfigProviding.CommonConfigInfo GetCommonConfigInfo();
    Gardalor.ClientServer.Videowall.VideowallConfig GetVideowallConfig();
	Gardalor.ConfigProviding.SingleServerConfig GetSingleServerConfig(System.Guid serverId);
    ConfigStorage.Common.ServerAttachmentStatus GetServerAttachmentStatus(System.Guid serverId);
    ConfigStorage.Common.DateTimeLabel GetServerClock();
    Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfo GetSystemRemoteClientsInfo();
}
