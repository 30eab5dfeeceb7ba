/*
 * Moves legacy data folders from AppPaths.AdditionalSoftComponentsDirectoryPath to the directory
 * returned by AppPaths.GetAdditionalSoftUpdatesDirectoryPath. For each fixed folder name, the
 * folder is copied first, and the source is deleted only once the destination exists, so a failed
 * copy leaves the source in place. After that loop, the screen recovery folder is moved file by
 * file, unless the driver file already exists at its new path. Failures are logged and swallowed
 * per folder or file, so one bad item does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;

class LegacyFolderMigrator
{
    private static readonly Gardalor.IMcLogger Log = ErrorLogger.GetLogger("LegacyFolderMigrator");

    /// <summary>
    /// Переносит каталоги данных из прежнего расположения в новое
    /// </summary>
    public static void RemoveAdditionalSoftComponents()
    {
        // The source is deleted whenever the destination exists, including when the destination
        // was already there and the copy was skipped.
        foreach (var updatesDirectory in GetSubdirectoryNames())
        {
            var sourceUpdatesDirectory = Path.Combine(AppPaths.AdditionalSoftComponentsDirectoryPath, updatesDirectory);
            var destinationUpdateDirectory = Path.Combine(AppPaths.GetAdditionalSoftUpdatesDirectoryPath(), updatesDirectory);
            CopySourceUpdate(sourceUpdatesDirectory, destinationUpdateDirectory, Log);
            RemoveSourceUpdate(sourceUpdatesDirectory, destinationUpdateDirectory);
        }
        RemoveScreenRecoveryDeviceDriver();
    }

    private static void RemoveScreenRecoveryDeviceDriver()
    {
        // An existing driver file at the new path marks this move as already done, so the whole
        // step is skipped.
        if (!File.Exists(AppPaths.GetScreenRecoveryDeviceDriverFilePath()))
        {
            var sourceScreenRecoveryDeviceDirectoryPath = Path.Combine(AppPaths.AdditionalSoftComponentsDirectoryPath, "MssScreenRecovery");
            // Path.Combine over a one-element array returns that element, so the folder's contents
            // land directly in the updates directory rather than in a subfolder of it.
            var destinationScreenRecoveryDriverDirectoryPath = Path.Combine(new[] { AppPaths.GetAdditionalSoftUpdatesDirectoryPath() });
            var sourceScreenRecoveryDeviceDirectoryInfo = new DirectoryInfo(sourceScreenRecoveryDeviceDirectoryPath);
            var destinationScreenRecoveryDriverDirectoryInfo = new DirectoryInfo(destinationScreenRecoveryDriverDirectoryPath);

            if (Directory.Exists(sourceScreenRecoveryDeviceDirectoryPath))
            {
                try
                {
                    RemoveScreenRecoveryDeviceDriverFiles(sourceScreenRecoveryDeviceDirectoryInfo, destinationScreenRecoveryDriverDirectoryInfo);
                    // Recursive delete runs after the move loop. It runs only when no file is left
                    // in the source, so files whose move failed stay where they were.
                    if (Directory.GetFiles(sourceScreenRecoveryDeviceDirectoryPath, "*", SearchOption.AllDirectories).Length == 0)
                        Directory.Delete(sourceScreenRecoveryDeviceDirectoryPath, true);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogException(ex, string.Format("При переносе {0} произошла ошибка. ", "данных") + string.Format("Каталог: \"{0}\"", sourceScreenRecoveryDeviceDirectoryPath));
                }
            }
        }
    }

    /// <summary>
    /// Moves the files of source into target, then recurses into each subdirectory, mirroring it
    /// under target. A file whose move throws is logged and left in source, and the loop goes on
    /// with the next file. Every source subdirectory is created under target, even an empty one.
    /// </summary>
    private static void RemoveScreenRecoveryDeviceDriverFiles(DirectoryInfo source, DirectoryInfo target)
    {
        if (!Directory.Exists(target.FullName))
        {
            var directoryInfo = Directory.CreateDirectory(target.FullName);
        }

        foreach (var file in source.GetFiles())
        {
            try
            {
                file.MoveTo(Path.Combine(target.ToString(), file.Name));
            }
            catch (Exception ex)
            {
                Log.LogException(ex, string.Format("При перемещении {0} произошла ошибка. ", "файла") + string.Format("Файл: \"{0}\". ", file.FullName) + string.Format("Каталог: \"{0}\"", target));
            }
        }

        foreach (var sourceSubDir in source.GetDirectories())
        {
            DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(sourceSubDir.Name);
            RemoveScreenRecoveryDeviceDriverFiles(sourceSubDir, nextTargetSubDir);
        }
    }

    /// <summary>
    /// Fixed names of the folders moved one by one; there are eleven entries, each handled
    /// independently of the others.
    /// </summary>
    private static List<string> GetSubdirectoryNames()
    {
        return new List<string>(new[]
        {
            "Folder01",
            "Folder02",
            "Folder03",
            "Folder04",
            "Folder05",
            "Folder06",
            "Folder07",
            "Folder08",
            "Folder09",
            "Folder10",
            "Folder11"
        });
    }

    /// <summary>
    /// Copies only when source exists and destination does not, so a rerun does not overwrite data
    /// already moved. Exceptions are logged, not rethrown.
    /// </summary>
    private static void CopySourceUpdate(string source, string destination, Gardalor.IMcLogger log)
    {
        try
        {
            if (!FileOps.Exists(source))
                return;
            if (FileOps.Exists(destination))
                return;

            log.LogInfo(string.Format("Перенос \"{0}\" в \"{1}\"", source, destination));
            FileOps.Copy(source, destination);
        }
        catch (Exception ex)
        {
            log.LogException(ex, string.Format("При переносе {0} произошла ошибка. ", "данных") + string.Format("Источник: \"{0}\". ", source) + string.Format("Назначение: \"{0}\"", destination));
        }
    }

    /// <summary>
    /// Deletes source only if destination exists by now; a missing destination means the copy did
    /// not happen, so the source is kept.
    /// </summary>
    private static void RemoveSourceUpdate(string source, string destination)
    {
        try
        {
            if (!FileOps.Exists(destination))
                return;

            FileOps.Delete(source);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, string.Format("При удалении {0} произошла ошибка. ", "данных") + string.Format("Источник: \"{0}\"", source));
        }
    }
}
