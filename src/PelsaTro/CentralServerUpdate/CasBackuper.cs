/*
 * Creates a backup of the installed application before an update. PrepareWork requires an
 * installation path and a Common.dll of at least version 2.3, and deletes any earlier backup
 * folder. DoWork then creates the backup folder tree and saves binaries, configs, registry and
 * shortcuts in that order. AfterWork writes a batch file that relaunches this executable with
 * -serverrevert. _installedPath is set only in PrepareWork and read in DoWork, so DoWork needs
 * PrepareWork to have succeeded first; in both methods the first failure returns a nonzero code
 * and skips every later step.
 */
using PelsaTro.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace PelsaTro.CentralServerUpdate
{
    internal class CasBackuper : CasWorker
    {
        /// <summary>
        /// Installation path read once in PrepareWork, so every backuper in DoWork works from the
        /// same value.
        /// </summary>
        private string _installedPath;

        public CasBackuper(UpdaterCommon.IProcessService processService, IAppKiller appKiller) : base(processService, appKiller)
        {
            UpdaterCommon.Logger.WriteToLog("Запущен процесс бэкапа.");
        }

        protected override int PrepareWork()
        {
            // An empty or whitespace path means no installed program was found, so 15 is returned
            // and nothing is backed up.
            if (string.IsNullOrWhiteSpace(SysPaths.InstallationPath))
            {
                UpdaterCommon.Logger.WriteToLog("Не найдено установленной программы. Бэкап не будет создан.");
                return 15;
            }

            _installedPath = SysPaths.InstallationPath;

            //2.3
            if (!CheckBinariesVersion(_installedPath))
            {
                // CheckBinariesVersion also returns false when Common.dll is missing or its
                // version cannot be read, so those cases return 10 as well.
                UpdaterCommon.Logger.WriteToLog("Версия установленых бинарников меньше 2.3. Бэкап не будет создан.");
                return 10;
            }

            //2.3
            if (Directory.Exists(BackupFolderName))
            {
                // The earlier backup is deleted recursively so the new one never mixes with stale
                // files; if it cannot be removed, 16 is returned and no backup is made.
                try
                {
                    Directory.Delete(BackupFolderName, true);
                }
                catch (Exception e)
                {
                    UpdaterCommon.Logger.LogError(e, "Ошибка при попытке удалить старый бэкап.");
                    return 16;
                }
            }

            return 0;
        }

        protected override int DoWork()
        {
            UpdaterCommon.Logger.WriteToLog("Сейчас будет производиться бэкап.");
            try
            {
                UpdaterCommon.Logger.WriteToLog("Создаем папки для бэкапа");
                // The root folder is created before its subfolders; any failure here returns 10
                // before anything is copied.
                Directory.CreateDirectory(BackupFolderName); //2.3
                Directory.CreateDirectory(BackupBinariesFolderName); //2.3
                Directory.CreateDirectory(BackupRegistryFolderName); //2.3
                Directory.CreateDirectory(BackupShortcutsFolderName); //2.3
                Directory.CreateDirectory(BackupConfigsFolderName); //2.3
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Не удалось создать папки для бэкапа.");
                return 10;
            }

            var binariesBackuper = new BinariesBackuper(_installedPath);
            try
            {
                UpdaterCommon.Logger.WriteToLog("Бэкапим бинарники");
                var backupedFiles = binariesBackuper.BackupBinaries(BackupBinariesFolderName);
                UpdaterCommon.Logger.WriteToLog($"Забэкапленные файлы:{Environment.NewLine}{backupedFiles}");
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при создании бэкапа бинарников.");
                return 10;
            }

            var configsBackuper = new ConfigsBackuper();
            try
            {
                UpdaterCommon.Logger.WriteToLog("Бэкапим конфиги");
                var backupedFiles = configsBackuper.BackupConfigs(BackupConfigsFolderName);
                UpdaterCommon.Logger.WriteToLog($"Забэкапленные файлы:{Environment.NewLine}{backupedFiles}");
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при создании бэкапа конфигов.");
                return 10;
            }

            // The registry backuper gets ProcessService and returns no listing, so only a failure
            // is logged for this step.
            var registryBackuper = new RegistryBackuper(ProcessService);
            try
            {
                UpdaterCommon.Logger.WriteToLog("Бэкапим реестр");
                registryBackuper.BackupRegistry(BackupRegistryFolderName);
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при создании бэкапа реестра.");
                return 10;
            }

            var shortcutsBackuper = new ShortcutsBackuper();
            try
            {
                UpdaterCommon.Logger.WriteToLog("Бэкапим ярлыки");
                var backupedFiles = shortcutsBackuper.BackupShortcuts(BackupShortcutsFolderName);
                UpdaterCommon.Logger.WriteToLog($"Забэкапленные ярлыки:{Environment.NewLine}{backupedFiles}");
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при создании бэкапа ярлыков.");
                return 10;
            }

            UpdaterCommon.Logger.WriteToLog($"Бэкап создан по пути - {BackupFolderName}");

            return 0;
        }

        protected override void AfterWork(int workExitCode)
        {
            // Only a zero exit code writes the revert launcher, so a failed backup offers no
            // RunRevert.bat.
            if (workExitCode != 0)
            {
                return;
            }

            var path = Path.Combine(SysPaths.ExecutablePath, "RunRevert.bat");
            try
            {
                UpdaterCommon.Logger.WriteToLog($"Пробуем создать ярлычок для отката, по пути {path}.");
                if (File.Exists(path))
                {
                    UpdaterCommon.Logger.WriteToLog("Найден старый ярлык, пробуем удалить.");
                    File.Delete(path);
                }
                // The batch file first switches to its own folder, drive included, so the bare
                // application name resolves there, then calls it with -serverrevert.
                using (var sw = File.CreateText(path))
                {
                    sw.WriteLine(@"cd /d %~dp0");
                    //2.3
                    sw.WriteLine($@"call {SysPaths.AppName} -serverrevert");
                }
                // The existence check only logs the outcome; write errors are caught below and
                // logged, and AfterWork returns nothing.
                if (File.Exists(path))
                {
                    UpdaterCommon.Logger.WriteToLog("Ярлычок успешно создан.");
                }
                else
                {
                    UpdaterCommon.Logger.LogError("Файл не создан по неизвестной причине.");
                }
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Не удалось создать ярлычок для отката.");
            }
        }

        //2.3
        private static bool CheckBinariesVersion(string installedPath)
        {
            // Reads the file version of Common.dll in the install folder. A missing file is turned
            // into an exception so it is logged like a read error, and both give false. For
            // example, 2.3 and 3.0 pass, while 2.2 and 1.9 fail.
            UpdaterCommon.Logger.WriteToLog(
                $"Сейчас будет производится проверка версии установленых бинарников по пути {installedPath}.");
            try
            {
                string pathToCommonDll = Path.Combine(installedPath, "Common.dll");
                if (!File.Exists(pathToCommonDll))
                {
                    throw new Exception("Не найдена dll Common по пути установки приложения. Не удалось определить версию.");
                }
                var fvi = FileVersionInfo.GetVersionInfo(pathToCommonDll);
                UpdaterCommon.Logger.WriteToLog($"Версия установленных бинарников {fvi.FileVersion}");
                return (fvi.FileMajorPart == 2 && fvi.FileMinorPart >= 3) || fvi.FileMajorPart > 2;
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Произошла ошибка при проверке версии установленных бинарников.");
                return false;
            }
        }
    }
}
