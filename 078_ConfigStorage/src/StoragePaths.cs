/*
 * Builds the file-system locations of the config storage and its backup under the application data
 * folder. The three properties recompute their path from AppDataLocator on every read. The static
 * readonly paths are combined once at type initialisation. ServerConfigsPath ends in the
 * StorageInfo file name, not a folder.
 */
using System.IO;

public partial class StoragePaths
{
   public static string ServerConfigsPath
   {
      get
      {
         return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerConfigs", StorageInfoFileName);
      }
   }

   public static string ConfigStorageBackupPath
   {
      get { return Path.Combine(AppDataLocator.GetAppDataPath(), "ConfigStorageBackup"); }
   }

   public static string ConfigStoragePath
   {
      get
      {
         return Path.Combine(AppDataLocator.GetAppDataPath(), ConfigStorageFolderName);
      }
   }

   public static readonly string StorageInfoFileName = "StorageInfo";

   public static readonly string BackupPlansPath = Path.Combine(ConfigStorageBackupPath, "Plans");
   public static readonly string BackupVideowallConfigPath = Path.Combine(ConfigStorageBackupPath, "VideowallConfig");

   public static readonly string BackupConfigFileName = "BackupConfig.CmnConf";
   public static readonly string BackupStorageStatusPath = Path.Combine(ConfigStorageBackupPath, "StorageStatus");

   /// <summary>
   /// Declared above PlansPath and VideowallConfigPath because static initialisers run in text
   /// order. Those paths read this value through ConfigStoragePath, so placing it below them would
   /// hand Path.Combine a null.
   /// </summary>
   public static readonly string ConfigStorageFolderName = "ConfigStorage";
   public static readonly string PlansPath = Path.Combine(ConfigStoragePath, "Plans");
   public static readonly string VideowallConfigPath = Path.Combine(ConfigStoragePath, "VideowallConfig");

   public static readonly string ConfigFileName = "Config.CmnConf";
   public static readonly string StorageStatusFileName = "StorageStatus";
   public static readonly string StorageStatusPath = Path.Combine(ConfigStoragePath, StorageStatusFileName);
}
