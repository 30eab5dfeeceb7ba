/*
 * Provides two fixed sets of storage locations as static instances, each holding five paths taken
 * from ConfigStoragePaths; ConfigService builds its ConfigStorage2 on ProductionPaths. The
 * constructor stores its arguments by position, and the properties return them unchanged.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer.Videowall;
using Gardalor.VideoPlaying;

using Newtonsoft.Json;


partial class StoragePaths
{
    // имена файлов

    public static readonly StoragePaths ProductionPaths =
        new StoragePaths(
            ConfigStoragePaths.BackupRootPath,
            ConfigStoragePaths.BackupConfigFileName,
            ConfigStoragePaths.BackupPlansPath,
            ConfigStoragePaths.BackupStorageStatusPath,
            ConfigStoragePaths.BackupVideowallConfigPath);

    /// <summary>
    /// Uses the non-backup ConfigStoragePaths constants in the same argument order that
    /// ProductionPaths uses for its Backup ones.
    /// </summary>
    public static readonly StoragePaths AlternatePaths =
        new StoragePaths(
            ConfigStoragePaths.ConfigStorageRootPath,
            ConfigStoragePaths.ConfigFileName,
            ConfigStoragePaths.PlansPath,
            ConfigStoragePaths.StorageStatusPath,
            ConfigStoragePaths.VideowallConfigPath);

    private readonly string _configRoot;
    private readonly string _configFileName;
    private readonly string _backupRoot;
    private readonly string _backupFileName;
    private readonly string _logFileName;

    /// <summary>
    /// Arguments map by position alone. For ProductionPaths, BackupRoot returns BackupPlansPath,
    /// BackupFileName returns BackupStorageStatusPath and LogFileName returns
    /// BackupVideowallConfigPath.
    /// </summary>
    private StoragePaths(string configRoot, string configFileName, string backupRoot, string backupFileName, string logFileName)
    {
        _configRoot = configRoot;
        _configFileName = configFileName;
        _backupRoot = backupRoot;
        _backupFileName = backupFileName;
        _logFileName = logFileName;
    }

    public string ConfigRoot
    {
        get { return _configRoot; }
    }

    public string ConfigFileNameInRoot
    {
        get { return _configFileName; }
    }

    public string BackupRoot
    {
        get { return _backupRoot; }
    }

    public string BackupFileName
    {
        get { return _backupFileName; }
    }

    public string LogFileName
    {
        get { return _logFileName; }
    }
}
