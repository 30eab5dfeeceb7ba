/// <summary>
/// Builds the storage directory layout once, as static paths under the directory from
/// DllDirectories.GetStorageDirectory(). A ConfigStorage tree and a ConfigStorageBackup tree each
/// hold Plans, VideowallConfig and StorageStatus entries, and two bare file names name the main and
/// backup config files.
/// </summary>
public class StoragePaths
{
	public static readonly string StorageInfoName = "StorageInfo";

	/// <summary>
	/// StorageInfoName is the last path segment here, so the path ends in ServerConfigs followed by
	/// StorageInfo.
	/// </summary>
	public static readonly string ServerConfigsPath = System.IO.Path.Combine(DllDirectories.GetStorageDirectory(), "ServerConfigs", StorageInfoName);

	/// <summary>
	/// Static readonly fields initialize in textual order, so each name must stay above the paths
	/// that combine it; moved below, it would still be null and Path.Combine would throw.
	/// </summary>
	public static readonly string BackupRootPath = System.IO.Path.Combine(DllDirectories.GetStorageDirectory(), "ConfigStorageBackup");
	public static readonly string BackupPlansPath = System.IO.Path.Combine(BackupRootPath, "Plans");
	public static readonly string BackupVideowallConfigPath = System.IO.Path.Combine(BackupRootPath, "VideowallConfig");
	/// <summary>
	/// This is a bare file name, not a path; it has to be combined with a directory before use,
	/// like ConfigFileName below.
	/// </summary>
	public static readonly string ClientConfigFilenameBackup = "BackupConfig.CmnConf";
	public static readonly string BackupStorageStatusPath = System.IO.Path.Combine(BackupRootPath, "StorageStatus");

	public static readonly string StorageConfigDirName = "ConfigStorage";
	public static readonly string ConfigStoragePath = System.IO.Path.Combine(DllDirectories.GetStorageDirectory(), StorageConfigDirName);
	public static readonly string PlansPath = System.IO.Path.Combine(ConfigStoragePath, "Plans");
	public static readonly string ClientVideowallConfigsDir = System.IO.Path.Combine(ConfigStoragePath, "VideowallConfig");
	public static readonly string ConfigFileName = "Config.CmnConf";
	public static readonly string StorageStatusName = "StorageStatus";
	/// <summary>
	/// Despite its name, this is ConfigStoragePath combined with StorageStatus, the same last
	/// segment as BackupStorageStatusPath.
	/// </summary>
	public static readonly string RemoteClientsInform = System.IO.Path.Combine(ConfigStoragePath, StorageStatusName);
}
