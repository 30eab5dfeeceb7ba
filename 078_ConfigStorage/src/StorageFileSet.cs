/// <summary>
/// Holds five path strings, assigned to the properties in constructor argument order. The private
/// constructor means only the two static sets exist. Default is built from the StoragePaths backup
/// entries and Fallback from the matching non-backup entries. ConfigService builds its
/// ConfigManager from Default.
/// </summary>
class StorageFileSet
{
    public static readonly StorageFileSet Default = new StorageFileSet(StoragePaths.ConfigStorageBackupPath, StoragePaths.BackupConfigFileName,
        StoragePaths.BackupPlansPath, StoragePaths.BackupStorageStatusPath, StoragePaths.BackupVideowallConfigPath);

    public static readonly StorageFileSet Fallback = new StorageFileSet(StoragePaths.ConfigStoragePath, StoragePaths.ConfigFileName,
        StoragePaths.PlansPath, StoragePaths.StorageStatusPath, StoragePaths.VideowallConfigPath);

    private StorageFileSet(string configFileName, string backupFileName, string tempFileName, string legacyFileName, string lockFileName)
    {
        ConfigFileName = configFileName;
        BackupFileName = backupFileName;
        TempFileName = tempFileName;
        LegacyFileName = legacyFileName;
       
        LockFileName = lockFileName;
    }

    public string ConfigFileName { get; }
    public string BackupFileName { get; }
    public string TempFileName { get; }
    public string LegacyFileName { get; }
   
    public string LockFileName { get; }
}
