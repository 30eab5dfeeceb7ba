/*
 * Holds fixed names and paths under the application config directory. Two parallel trees exist,
 * ConfigStorage and ConfigStorageBackup, each with Plans, VideowallConfig and StorageStatus
 * entries. The two config file names are bare names, not combined with any folder here. All values
 * are computed once at type initialization.
 */
using System.IO;
using Gardalor;

public class StoragePaths
{
    public StoragePaths()
    {
    }
    /// <summary>
    /// Static initializers run in textual order, so each name must stay above the paths built from
    /// it; moved below, it would still be null and Path.Combine would throw.
    /// </summary>
    public static readonly string StorageInfoFileName = "StorageInfo";
    /// <summary>
    /// Ends in the StorageInfo file name, so this is a file path inside ServerConfigs, not a
    /// folder.
    /// </summary>
    public static readonly string ServerConfigsPath = Path.Combine(AppDataPaths.GetConfigDirectory(), "ServerConfigs", StorageInfoFileName);
    public static readonly string ConfigStorageBackupPath = Path.Combine(AppDataPaths.GetConfigDirectory(), "ConfigStorageBackup");
    public static readonly string BackupPlansPath = Path.Combine(ConfigStorageBackupPath, "Plans");
    public static readonly string BackupVideowallConfigPath = Path.Combine(ConfigStorageBackupPath, "VideowallConfig");
    public static readonly string BackupConfigFileName = "BackupConfig.CmnConf";
    public static readonly string BackupStorageStatusPath = Path.Combine(ConfigStorageBackupPath, "StorageStatus");
    public static readonly string ConfigStorageFolderName = "ConfigStorage";
    public static readonly string ConfigStoragePath = Path.Combine(AppDataPaths.GetConfigDirectory(), ConfigStorageFolderName);
    public static readonly string PlansPath = Path.Combine(ConfigStoragePath, "Plans");
    public static readonly string VideowallConfigPath = Path.Combine(ConfigStoragePath, "VideowallConfig");
    public static readonly string ConfigFileName = "Config.CmnConf";
    public static readonly string StorageStatusFileName = "StorageStatus";
    public static readonly string StorageStatusPath = Path.Combine(ConfigStoragePath, StorageStatusFileName);
}
