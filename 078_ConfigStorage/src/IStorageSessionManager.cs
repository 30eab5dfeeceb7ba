/// <summary>
/// Reports storage availability, reads and saves storage info, and hands out a config storage
/// server, optionally bound to auth info and to a machine name.
/// </summary>
internal interface IStorageSessionManager
{
	bool IsAvailable();
	ConfigStorage.StorageProviding.StorageInfo GetStorageInfo();
	void SaveStorageInfo(Gardalor.AuthInfo oldAuthInfo, ConfigStorage.StorageProviding.StorageInfo newSystemStorageInfo);

	IConfigStorageServer GetConfigStorageServer();
	IConfigStorageServer GetConfigStorageServer(Gardalor.AuthInfo clientId);
	IConfigStorageServer GetConfigStorageServer(Gardalor.AuthInfo clientId, string machineName);

}
