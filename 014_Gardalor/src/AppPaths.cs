using System;
using System.IO;

/// <summary>
/// Folders the server keeps beside its program: the additional software components of the old install
/// layout and the folder updates of those components go to now; and the files of its data folder that
/// the configuration backups copy; the marker file that turns UPnP off and the machine's own data folder.
/// </summary>
internal static class AppPaths
{
    internal static string AdditionalSoftComponentsDirectoryPath
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdditionalSoftComponents"); }
    }

    /// <summary>A marker file beside the program: while it exists, the server opens no UPnP device.</summary>
    internal static string NoUpnpMarkerFile
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NoUpnp"); }
    }

    /// <summary>The machine's own data folder (common application data), shared by the programs of this host.</summary>
    internal static string GetHostIdentifier()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    }

    internal static string GetAdditionalSoftUpdatesDirectoryPath()
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdditionalSoftUpdates");
    }

    /// <summary>The screen recovery device driver once moved into the updates folder.</summary>
    internal static string GetScreenRecoveryDeviceDriverFilePath()
    {
        return Path.Combine(GetAdditionalSoftUpdatesDirectoryPath(), "MssScreenRecovery.inf");
    }

    /// <summary>The folder the dated configuration backups go to, in the server's data folder.</summary>
    internal static string GetRootBackupFolder()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "Backup");
    }

    /// <summary>The file with the server's counter of configuration revisions.</summary>
    internal static string RevisionFilePath
    {
        get { return Path.Combine(AppDataLocator.GetAppDataPath(), "Revision"); }
    }

    internal static string GetArchiveReplicationConfigFilePath()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "ArchiveReplicationConfig");
    }

    /// <summary>The archive's config (ArchiveConfig: its id, sizes, database) the server keeps in its data folder.</summary>
    /// <summary>The server's logs folder (LoggerFactory writes there).</summary>
    internal static string GetLogsDirectoryPath() { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"); }

    internal static string GetArchiveConfigPath()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "ArchiveConfig");
    }

    /// <summary>The file with the archive files' format version the server's archive was last opened with.</summary>
    internal static string GetArchiveVersionFilePath()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "ArchiveVersion");
    }

    // This server's own files in the ServerConfigs folder of its data folder (those the updater saves before an
    // update): the common configuration, the server's id, its settings.
    internal static string GetCommonConfigFilePath() { return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerConfigs", "Current.CmnConf"); }
    internal static string GetServerIdFilePath() { return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerConfigs", "ServerId"); }
    internal static string GetServerSettingsFilePath() { return Path.Combine(AppDataLocator.GetAppDataPath(), "ServerConfigs", "Server.SrvConf"); }

    internal static string GetLicenseFilePath()
    {
        return Path.Combine(AppDataLocator.GetAppDataPath(), "License");
    }

    // The files each configuration backup copies (a missing one is skipped): the storage info, the
    // config storage's own backup and its status, the replication config, the licence, the revision
    // counter, the service name file.
    internal static string GetBackupFolderName1() { return StoragePaths.ServerConfigsPath; }
    internal static string GetBackupFolderName2() { return Path.Combine(StoragePaths.ConfigStorageBackupPath, StoragePaths.BackupConfigFileName); }
    internal static string GetBackupFolderName3() { return StoragePaths.BackupStorageStatusPath; }
    internal static string GetBackupFolderName4() { return GetArchiveReplicationConfigFilePath(); }
    internal static string GetBackupFolderName5() { return GetLicenseFilePath(); }
    internal static string GetBackupFolderName6() { return RevisionFilePath; }
    internal static string GetBackupFolderName7() { return AppPaths2.ServerAddressFile; }
    internal static string GetBackupFolderName8() { return Path.Combine(StoragePaths.ConfigStoragePath, StoragePaths.StorageStatusFileName); }

    /// <summary>The folder the running server's program lies in.</summary>
    internal static string GetInstallFolder()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>The folder the product's helper programs (the JPEG decoder host) lie in: the program's folder.</summary>
    internal static string GetDataRootPath()
    {
        return GetInstallFolder();
    }

    /// <summary>The folder a downloaded server update is unpacked to and its scripts report their result in.</summary>
    internal static string GetUpdatesFolder()
    {
        return Path.Combine(GetInstallFolder(), "ServerUpdate");
    }

    /// <summary>The folder that holds the installed server versions, one folder each (the running one among them).</summary>
    internal static string GetBackupFolder()
    {
        return Path.GetDirectoryName(GetInstallFolder().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    }

    /// <summary>The folder each backup copies whole: the config storage (the common configuration, plans, video walls).</summary>
    internal static string GetArchiveFileNameSource()
    {
        return StoragePaths.ConfigStoragePath;
    }
}
