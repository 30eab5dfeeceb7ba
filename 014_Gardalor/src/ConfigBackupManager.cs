/*
 * Writes snapshot archives of server configuration into a root backup folder and into folders on
 * suitable archive drives. The public method runs under a lock and checks its inputs. It then
 * gathers the eight backup folder names, an archive file name source and the per-drive config
 * paths. Finally it builds one SnapshotArchiver per target folder and calls BackUp on each, all
 * with the same timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Config;

internal class ConfigBackupManager
{
    /// <summary>
    /// Serializes backup runs made through this instance.
    /// </summary>
    private readonly object _syncRoot = new object();

    public void SaveBackupsInProgramDataAndInLogicDrives(Guid serverId, ServerSettings serverSettings)
    {
        lock (_syncRoot)
        {
            try
            {
                // Null settings, an empty server id or a null drive list end the call with nothing
                // written; the drive-list check matters because both helpers enumerate that list.
                if (serverSettings == null) return;
                if (serverId == Guid.Empty) return;
                if (serverSettings.archiveDrivesList == null) return;

                // Taken once before the loop so every archiver in this run records the same time.
                var backupTime = DateTime.Now;
                var backupFolderNames = GetBackupFolderNames();

                var archiveFileNameSource = GetArchiveFileNameSource();

                var logicDrivesConfigs = GetServerLogicDrivesConfigsList(serverSettings);

                foreach (var backupFolder in GetBackupsFolders(serverSettings))
                {

                    SnapshotArchiver archiver = new SnapshotArchiver(backupTime,
                        backupFolder,
                        serverId,
                        backupFolderNames,
                        logicDrivesConfigs,
                        archiveFileNameSource);
                    archiver.BackUp();



                }
            }
            catch (Exception ex)
            {
                // An exception from any archiver stops the remaining folders and is only logged.
                ErrorLogger.LogException(ex, Module.ac<string>(1879119261u));
            }

        }
    }


    private IEnumerable<string> GetBackupsFolders(ServerSettings srvSettings)
    {
        // The root backup folder is always the first target, even when no archive drive qualifies.
        List<string> backupFolders = new List<string> { AppPaths.GetRootBackupFolder() };

        foreach (ArchiveDriveSettings driveSettings in srvSettings.archiveDrivesList)
        {
            try
            {
                var configFolder
                    = Path.Combine(Path.Combine(driveSettings.DriveName, driveSettings.Path),
                        Module.y<string>(110028026u));

                // A drive becomes a target only when the built path is valid, the drive is Alive
                // and it is a fixed drive.
                if (FileOps.IsValidPath(configFolder)
                    && driveSettings.DriveStatus == ArchiveDriveStatus.Alive 
                    && driveSettings.DriveType == DriveType.Fixed)
                {
                    backupFolders.Add(Path.Combine(Path.Combine(driveSettings.DriveName, driveSettings.Path),
                       Module.ab<string>(2126280221u)));
                }
            }
            catch (Exception ex)
            {
                // A failure on one drive is logged and the loop moves on to the next drive.
                ErrorLogger.LogException(ex,
                    Module.aa<string>(1237239278u));
            }
        }

        return backupFolders;
    }

    private List<string> GetServerLogicDrivesConfigsList(ServerSettings srvSettings)
    {
        var configsList = new List<string>();

        foreach (ArchiveDriveSettings driveSettings in srvSettings.archiveDrivesList)
        {
            try
            {
                var drv = Path.Combine(Path.Combine(driveSettings.DriveName, driveSettings.Path),
                    Module.aa<string>(4232033802u));
                // Unlike backup targets, config sources do not require a fixed drive; only path
                // validity and Alive status are checked.
                if (FileOps.IsValidPath(drv) && driveSettings.DriveStatus == ArchiveDriveStatus.Alive)
                {
                    configsList.Add(drv);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex,
                    Module.aa<string>(1237239278u));
            }
        }

        return configsList;
    }

    private List<string> GetBackupFolderNames()
    {
        return new List<string>
                {
                AppPaths.GetBackupFolderName1(), 
                AppPaths.GetBackupFolderName2(), 
                AppPaths.GetBackupFolderName3(), 
                AppPaths.GetBackupFolderName4(), 
                AppPaths.GetBackupFolderName5(), 
                AppPaths.GetBackupFolderName6(), 
                AppPaths.GetBackupFolderName7(), 
                AppPaths.GetBackupFolderName8()
                };
    }

    private string GetArchiveFileNameSource()
    {
        return AppPaths.GetArchiveFileNameSource();
    }
}
