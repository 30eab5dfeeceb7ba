/// <summary>
/// Builds the file-system locations of the config store, its backup copy and the storage-info file,
/// all under the directory AppDataLocator.GetAppDataPath returns. The root paths are properties
/// that call it again on every access, while the Plans, VideowallConfig and status paths are static
/// readonly fields computed once, when the type is first used.
/// </summary>
public class ConfigStoragePaths
{
	public static readonly string StorageInfoFileName = "StorageInfo";

	/// <summary>
	/// The backup paths use the same subfolder names as the live store, but under
	/// ConfigStorageBackup instead of ConfigStorage.
	/// </summary>
	public static readonly string BackupPlansPath = System.IO.Path.Combine(BackupRootPath, "Plans");

	public static readonly string BackupVideowallConfigPath = System.IO.Path.Combine(BackupRootPath, "VideowallConfig");

	public static readonly string BackupConfigFileName = "BackupConfig.CmnConf";

	public static readonly string BackupStorageStatusPath = System.IO.Path.Combine(BackupRootPath, "StorageStatus");

	public static readonly string ConfigStorageFolderName = "ConfigStorage";

	public static readonly string PlansPath = System.IO.Path.Combine(ConfigStorageRootPath, "Plans");

	public static readonly string VideowallConfigPath = System.IO.Path.Combine(ConfigStorageRootPath, "VideowallConfig");

	public static readonly string ConfigFileName = "Config.CmnConf";

	public static readonly string StorageStatusFileName = "StorageStatus";

	/// <summary>
	/// StorageStatusFileName must stay declared above this field, because static initializers run
	/// in textual order and a later declaration would not yet be set here.
	/// </summary>
	public static readonly string StorageStatusPath = System.IO.Path.Combine(ConfigStorageRootPath, StorageStatusFileName);

	public static string StorageInfoFilePath
	{
		get
		{
			return System.IO.Path.Combine(AppDataLocator.GetAppDataPath(), "ServerConfigs", StorageInfoFileName);
		}
	}

	public static string BackupRootPath
	{
		get
		{
			return System.IO.Path.Combine(AppDataLocator.GetAppDataPath(), "ConfigStorageBackup");
		}
	}

	public static string ConfigStorageRootPath
	{
		get
		{
			return System.IO.Path.Combine(AppDataLocator.GetAppDataPath(), ConfigStorageFolderName);
		}
	}
}
