/*
 * Writes a timestamped backup of a list of files, one additional directory and a list of settings
 * files under a root folder, after thinning out older backups. BackUp drives the sequence: it
 * ensures the root exists, prunes old backups, creates <root>/<timestamp>/<server guid>, copies
 * files and the additional directory into its Files subfolder, then copies settings into its
 * Settings subfolder. Pruning keeps the newest backups that open a month, open a day, or follow
 * within the same day, and deletes the rest. Per-file errors are logged and skipped, and an error
 * that escapes a step is caught in BackUp and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

class SnapshotArchiver
{
    /// <summary>
    /// Retention limits used by CleanOldBackupFiles: it keeps the newest 36 month-opening backups,
    /// the newest 45 day-opening backups and the newest 24 further same-day backups.
    /// </summary>
    private const int MaxMonthlyBackUps = 36;
    private const int MaxDailyBackUps = 45;
    private const int MaxIntradayBackUps = 24;
    /// <summary>
    /// Top-level backup folder names are written with DateTimeFormat; CleanOldBackupFiles also
    /// accepts names in ShortDateTimeFormat, which has no milliseconds.
    /// </summary>
    private const string DateTimeFormat = "yyyy-MM-dd HH.mm.ss.fff";
    private const string ShortDateTimeFormat = "yyyy-MM-dd HH.mm.ss";

    private readonly DateTime backUpTime;
    private readonly Guid serverGuid;
    private readonly string rootBackUpDirectoryPath;
    private readonly List<string> backUpFiles;
    private readonly List<string> settingsFiles;
    private readonly string additionalDirectoryPath;

    public SnapshotArchiver(DateTime backUpTime, string rootBackUpDirectoryPath, Guid serverGuid, List<string> backUpFiles, List<string> settingsFiles, string additionalDirectoryPath)
    {
        this.backUpTime = backUpTime;
        this.serverGuid = serverGuid;
        this.rootBackUpDirectoryPath = rootBackUpDirectoryPath;
        this.backUpFiles = backUpFiles;
        this.settingsFiles = settingsFiles;
        this.additionalDirectoryPath = additionalDirectoryPath;
    }

    /// <summary>
    /// Резервное копирование
    /// </summary>
    public void BackUp()
    {
        try
        {
            if (!Directory.Exists(rootBackUpDirectoryPath))
            {
                Directory.CreateDirectory(rootBackUpDirectoryPath);
            }
            if (Directory.Exists(rootBackUpDirectoryPath))
            {
                // Pruning runs before the new version directory is created, so the backup being
                // made is never counted or deleted.
                CleanOldBackupFiles();
                // CreateVersionDirectory throws if the directory already exists; the catch below
                // then logs the error, and nothing is copied in this run.
                var versionsDirectory = CreateVersionDirectory();
                var filesDirectory = CreateFilesDirectory(versionsDirectory);
                if (Directory.Exists(filesDirectory))
                {
                    SaveBackUpFiles(filesDirectory);
                    SaveAdditionalDirectory(filesDirectory);
                }
                if (Directory.Exists(versionsDirectory))
                {
                    SaveSettings(versionsDirectory);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "При резервном копировании произошла ошибка");
        }
    }

    private string CreateFilesDirectory(string versionsDirectory)
    {
        var filesDirectory = Path.Combine(versionsDirectory, "Files");
        if (!Directory.Exists(filesDirectory))
        {
            Directory.CreateDirectory(filesDirectory);
        }
        return filesDirectory;
    }

    private string CreateVersionDirectory()
    {
        var versionsDirectory = Path.Combine(Path.Combine(rootBackUpDirectoryPath, backUpTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture)), serverGuid.ToString("N"));
        if (Directory.Exists(versionsDirectory))
        {
            throw new Exception("Каталог резервной копии уже существует");
        }
        Directory.CreateDirectory(versionsDirectory);
        return versionsDirectory;
    }

    private void SaveSettings(string versionsDirectory)
    {
        // index is the settings file's position in the list and is appended to its copy's name, so
        // same-named files from different folders do not clash: two app.config entries become
        // app0.config and app1.config. The index advances even when a file fails.
        int index = 0;
        foreach (var settingsFile in settingsFiles)
        {
            try
            {
                var settingsDirectory = Path.Combine(versionsDirectory, "Settings");
                if (!Directory.Exists(settingsDirectory))
                {
                    Directory.CreateDirectory(settingsDirectory);
                }
                if (Directory.Exists(settingsDirectory))
                {
                    if (FileOps.Exists(settingsFile))
                    {
                        FileOps.Copy(settingsFile, Path.Combine(settingsDirectory, Path.GetFileNameWithoutExtension(settingsFile) + index.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(settingsFile)));
                    }
                    // The .source file holds the original path in UTF-8 and is written even when
                    // the settings file itself does not exist.
                    File.WriteAllText(Path.Combine(settingsDirectory, Path.GetFileNameWithoutExtension(settingsFile) + index.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(settingsFile) + ".source"), settingsFile, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "При сохранении файла резервной копии произошла ошибка");
            }
            index++;
        }
    }

    /// <summary>
    /// Copies each existing file flat into Files by file name only, so same-named files from
    /// different folders map to the same target path. A failure on one file is logged, and the rest
    /// continue.
    /// </summary>
    private void SaveBackUpFiles(string filesDirectory)
    {
        foreach (var backUpFile in backUpFiles)
        {
            try
            {
                var fileName = Path.GetFileName(backUpFile);
                if (FileOps.Exists(backUpFile) && fileName != null)
                {
                    FileOps.Copy(backUpFile, Path.Combine(filesDirectory, fileName));
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "При сохранении файла резервной копии произошла ошибка");
            }
        }
    }

    /// <summary>
    /// The contents of the additional directory are merged into Files itself, next to the backup
    /// files, not into a subfolder. A missing directory is skipped without logging.
    /// </summary>
    private void SaveAdditionalDirectory(string filesDirectory)
    {
        if (!Directory.Exists(additionalDirectoryPath))
        {
            return;
        }
        try
        {
            var source = new DirectoryInfo(additionalDirectoryPath);
            var target = new DirectoryInfo(filesDirectory);
            CopyDirectory(source, target);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, string.Format("При копировании каталога \"{0}\" произошла ошибка", additionalDirectoryPath));
        }
    }

    /// <summary>
    /// Recursive copy with no per-file handling: the first exception stops the rest of the copy and
    /// reaches the caller's catch.
    /// </summary>
    private static void CopyDirectory(DirectoryInfo source, DirectoryInfo target)
    {
        Directory.CreateDirectory(target.FullName);
        foreach (var file in source.GetFiles())
        {
            var destinationFilePath = Path.Combine(target.FullName, file.Name);
            FileOps.Copy(file.FullName, destinationFilePath);
        }
        foreach (var sourceSubDir in source.GetDirectories())
        {
            var nextTargetSubDir = target.CreateSubdirectory(sourceSubDir.Name);
            CopyDirectory(sourceSubDir, nextTargetSubDir);
        }
    }

    /// <summary>
    /// Pruning is skipped while the root holds fewer than 10 entries. A subdirectory whose name
    /// does not parse as a timestamp joins no queue and is therefore deleted in the second pass.
    /// </summary>
    private void CleanOldBackupFiles()
    {
        var directories = Directory.GetDirectories(rootBackUpDirectoryPath);
        if (directories.Length < 10)
        {
            return;
        }

        // Sorting by name with the zero-padded timestamp format puts older backups first, so each
        // queue fills oldest first and Dequeue drops the oldest.
        var orderedDirectories = directories.OrderBy(d => d);
        var monthlyBackUps = new Queue<string>();
        var dailyBackUps = new Queue<string>();
        var intradayBackUps = new Queue<string>();
        int lastMonth = -1;
        int lastDay = -1;

        foreach (var directory in orderedDirectories)
        {
            try
            {
                DateTime date;
                // AssumeUniversal with AdjustToUniversal reads the name as UTC and keeps it as
                // UTC, so no local time shift moves a backup into another day or month.
                if (DateTime.TryParseExact(new DirectoryInfo(directory).Name, new[] { DateTimeFormat, ShortDateTimeFormat }, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                {
                    // Each backup is classified by how it differs from the previous one. For
                    // example, month 1 day 1 at 10:00, month 1 day 1 at 12:00, month 1 day 2 at
                    // 09:00 and month 2 day 1 at 08:00 go to the monthly, intraday, daily and
                    // monthly queues. A monthly entry also resets lastDay.
                    if (date.Month != lastMonth)
                    {
                        lastMonth = date.Month;
                        lastDay = date.Day;
                        monthlyBackUps.Enqueue(directory);
                        while (monthlyBackUps.Count > MaxMonthlyBackUps)
                        {
                            monthlyBackUps.Dequeue();
                        }
                    }
                    else if (date.Day != lastDay)
                    {
                        lastDay = date.Day;
                        dailyBackUps.Enqueue(directory);
                        while (dailyBackUps.Count > MaxDailyBackUps)
                        {
                            dailyBackUps.Dequeue();
                        }
                    }
                    else
                    {
                        intradayBackUps.Enqueue(directory);
                        while (intradayBackUps.Count > MaxIntradayBackUps)
                        {
                            intradayBackUps.Dequeue();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "При разборе даты резервной копии произошла ошибка");
            }
        }

        // In the second pass, a backup is kept only if it is still in one of the three queues; a
        // delete failure is logged, and the next directory is tried.
        foreach (var directory in orderedDirectories)
        {
            if (!(monthlyBackUps.Contains(directory) || dailyBackUps.Contains(directory) || intradayBackUps.Contains(directory)))
            {
                try
                {
                    DeleteDirectory(directory);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogException(ex, "При удалении устаревшей резервной копии произошла ошибка");
                }
            }
        }
    }

    /// <summary>
    /// Deletes files one by one and recurses into subdirectories, logging each failure. It then
    /// removes the directory non-recursively, so if anything is left, that delete fails and is
    /// logged, and the partial contents remain. Errors from listing a directory propagate to the
    /// caller.
    /// </summary>
    private static void DeleteDirectory(string directoryPath)
    {
        var files = Directory.GetFiles(directoryPath);
        var subDirectories = Directory.GetDirectories(directoryPath);
        foreach (var file in files)
        {
            try
            {
                FileOps.Delete(file);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, string.Format("При удалении файла \"{0}\" произошла ошибка", file));
            }
        }
        foreach (var subDirectory in subDirectories)
        {
            DeleteDirectory(subDirectory);
        }
        try
        {
            Directory.Delete(directoryPath, false);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, string.Format("При удалении каталога \"{0}\" произошла ошибка", directoryPath));
        }
    }
}
