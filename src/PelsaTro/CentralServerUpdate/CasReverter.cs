/*
 * Restores a saved backup of the application. PrepareWork calls AppKiller.KillAll and clears the
 * current installation folder. DoWork restores registry, shortcuts, binaries and configs from the
 * backup folders. On a zero code, AfterWork starts the restored application and removes older
 * versioned revert folders. The registry goes first because SysPaths.InstallationPath, read
 * afterwards to clear the folder, place the binaries and launch the program, follows it. Unlike
 * the backup, every restore step is attempted even after an earlier one fails.
 */
using PelsaTro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace PelsaTro.CentralServerUpdate
{
    internal class CasReverter : CasWorker
    {
        /// <summary>
        /// True when started from the common installer; a failed kill then returns 17 instead of
        /// calling RebootMachine.
        /// </summary>
        private readonly bool _isRunFromCommonInstaller;

        public CasReverter(UpdaterCommon.IProcessService processService, IAppKiller appKiller, bool isRunFromCommonInstaller) : base(processService, appKiller)
        {
            _isRunFromCommonInstaller = isRunFromCommonInstaller;
        }

        protected override int PrepareWork()
        {
            UpdaterCommon.Logger.WriteToLog("Убиваем макроскопы.");
            if (!AppKiller.KillAll())
            {
                // From the common installer the revert stops with 17; otherwise RebootMachine is
                // called with this process's own command line.
                if (_isRunFromCommonInstaller)
                {
                    return 17;
                }
                AppKiller.RebootMachine(Environment.CommandLine);
            }

            // Clears the folder named before the restore; DoWork clears again after the registry
            // restore, which covers a restored path that differs from this one.
            TryClearInstallationFolder();

            return 0;
        }

        protected override int DoWork()
        {
            UpdaterCommon.Logger.WriteToLog("Сейчас будет производиться восстановление бэкапа.");

            // Stays 0 unless the binaries or configs step fails, which sets it to 16; registry and
            // shortcut failures are only logged, so the later steps still run.
            int resultCode = 0;

            var registryBackuper = new RegistryBackuper(ProcessService);
            try
            {
                UpdaterCommon.Logger.WriteToLog("Пытаемся восстановить реестр из бэкапа");
                // Registry goes first, because InstallationPath used below and in RunBrirarel is
                // read after it has been restored.
                registryBackuper.RestoreRegistryFromBackup(BackupRegistryFolderName);
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при восстановлении бэкапа реестра.");
            }
            // Logs the registry branches even if the restore threw, so the log shows the state
            // actually in place.
            LogRegistry();

            TryClearInstallationFolder();

            var shortcutsBackuper = new ShortcutsBackuper();
            try
            {
                UpdaterCommon.Logger.WriteToLog("Пытаемся восстановить ярлыки из бэкапа");
                var restoredFiles = shortcutsBackuper.RestoreBackupShortcuts(BackupShortcutsFolderName);
                UpdaterCommon.Logger.WriteToLog($"Восстановленные ярлыки:{Environment.NewLine}{restoredFiles}");
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при восстановлении бэкапа ярлыков.");
            }

            //Убиваем программу перед восстановлением бинарников.
            AppKiller.KillAll();

            // Created after the registry restore, so it targets the restored installation path;
            // the result of the KillAll call just above is ignored.
            var binariesBackuper = new BinariesBackuper(SysPaths.InstallationPath);
            try
            {
                UpdaterCommon.Logger.WriteToLog("Пытаемся восстановить бинарники из бэкапа");
                var restoredFiles = binariesBackuper.RestoreBackupBinaries(BackupBinariesFolderName);
                UpdaterCommon.Logger.WriteToLog($"Восстановленные файлы:{Environment.NewLine}{restoredFiles}");
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при восстановлении бэкапа бинарников.");
                resultCode = 16;
            }

            var configsBackuper = new ConfigsBackuper();
            try
            {
                UpdaterCommon.Logger.WriteToLog("Пытаемся восстановить конфиги из бэкапа");
                var restoredFiles = configsBackuper.RestoreConfigsFromBackup(BackupConfigsFolderName);
                UpdaterCommon.Logger.WriteToLog($"Восстановленные файлы:{Environment.NewLine}{restoredFiles}");
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка при восстановлении бэкапа конфигов.");
                resultCode = 16;
            }

            return resultCode;
        }

        protected override void AfterWork(int workExitCode)
        {
            // A nonzero code skips both the launch and the folder cleanup.
            if (workExitCode != 0)
            {
                return;
            }

            // Launch and cleanup are caught separately, so a failed launch still lets older
            // folders be removed.
            try
            {
                RunBrirarel();
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Произошла ошибка при попытке запустить приложение.");
            }
            
            try
            {
                RemoveOlderFoldersIfNeed();
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Произошла ошибка при попытке удалить более старые папки после отката.");
            }
        }

        //2.3
        //удаляем старые папки в конце, после успешного восстановления.
        private void RemoveOlderFoldersIfNeed()
        {
            // Collects subdirectories of RevertVersionInstallerPath that pass the versioned-folder
            // check and are older than the folder this executable runs from, logs them all, then
            // deletes each recursively. A missing parent folder, or a current folder that fails
            // the check, throws before anything is deleted. A failed delete throws too and leaves
            // the remaining folders in place.
            UpdaterCommon.Logger.WriteToLog("Пробуем удалить старые версионные папки отката.");
            string checkPath = SysPaths.RevertVersionInstallerPath;
            if (string.IsNullOrWhiteSpace(checkPath) || !Directory.Exists(checkPath))
            {
                throw new Exception("Не найдена папочка с версионными папками откатов.");
            }

            string currentPathToExe = SysPaths.ExecutablePath;
            
            //Учитываем, что сейчас мы можем запуститься из -serverrevert режима, где нижний реестр не пишется.
            if (!IsVersionedRevertFolderInternal(currentPathToExe))
            {
                throw new Exception("Текущая исполняемая папка не является версионной папкой отката.");
            }

            UpdaterCommon.Logger.WriteToLog($"Текущая версионная папка {currentPathToExe}.");

            var subdirectories = Directory.GetDirectories(checkPath);
            var toDelete = new List<string>();
            foreach (var subdirectory in subdirectories)
            {
                if (IsVersionedRevertFolderInternal(subdirectory) && IsVersionedFolderOlderInternal(subdirectory, currentPathToExe))
                {
                    toDelete.Add(subdirectory);
                }
            }

            if (toDelete.Count < 1)
            {
                UpdaterCommon.Logger.WriteToLog("Старых папок не найдено.");
                return;
            }

            UpdaterCommon.Logger.WriteToLog("Найдены следующие старые папки:");
            foreach (var dir in toDelete)
            {
                UpdaterCommon.Logger.WriteToLog(dir);
            }

            UpdaterCommon.Logger.WriteToLog("Пробуем удалить.");
            foreach (var dir in toDelete)
            {
                Directory.Delete(dir, true);
            }

            UpdaterCommon.Logger.WriteToLog("Удаление прошло успешно.");
        }

        private void RunBrirarel()
        {
            // Up to five attempts, with a 10-second pause after each of the first four failures,
            // for at most 40 seconds of waiting; after the fifth failure it logs and returns
            // without throwing.
            for (int i = 0; i < 5; i++)
            {
                UpdaterCommon.Logger.WriteToLog($"Пробуем запустить приложение. Попытка номер {i + 1}.");
                // The path is read on every attempt. An empty path throws outside the inner try,
                // so it leaves the loop at once with no retry and is caught by AfterWork.
                string installPath = SysPaths.InstallationPath;
                if (string.IsNullOrWhiteSpace(installPath))
                {
                    throw new Exception($"Не найдена папка установки в реестре, для запуска приложения.");
                }
                string serverStatus = Path.Combine(installPath, "BrirarelStatusInfo.exe");
                string standaloneStatus = Path.Combine(installPath, "Brirarel.exe");
                // Brirarel.exe is tried first, so when both files exist only it is launched.
                // Otherwise the GalsaVel service is started through sc and BrirarelStatusInfo.exe
                // is launched after it. A nonzero LaunchProgram result or a false from
                // LaunchManagedProgram counts as a failed attempt.
                try
                {
                    //2.3 запускаем standalone, если это в реверте Standalone, и server, если реверт в Server
                    if (File.Exists(standaloneStatus))
                    {
                        if (ProcessService.LaunchProgram(standaloneStatus, string.Empty, false, 60000) != 0)
                        {
                            throw new Exception("Не удалось запустить стэндэлон.");
                        }
                    }
                    else if (File.Exists(serverStatus))
                    {
                        // 2.3 при ресверте с REG сервер перестает быть запущенным.
                        if (!ProcessService.LaunchManagedProgram("sc", " start GalsaVel", true))
                        {
                            throw new Exception("Не удалось запустить службу.");
                        }

                        if (ProcessService.LaunchProgram(serverStatus, string.Empty, false, 60000) != 0)
                        {
                            throw new Exception("Не удалось запустить сервер.");
                        }
                    }
                    else
                    {
                        throw new Exception("Не найдено приложение для запуска после реверта.");
                    }
                }
                catch (Exception e)
                {
                    UpdaterCommon.Logger.LogError(e, "Попытка запустить приложение - Неудача. Причина:");
                    // i runs from 0 to 4, so every failure except the last one waits.
                    if (i < 4)
                    {
                        UpdaterCommon.Logger.WriteToLog("Ожидаем 10 секунд.");
                        Thread.Sleep(10000);
                    }
                    else
                    {
                        UpdaterCommon.Logger.LogError("Превышено кол-во попыток запуска приложения.");
                    }
                    continue;
                }
                // Reached only when no exception was thrown, so the first success ends the
                // retries.
                break;
            }
        }

        /// <summary>
        /// Errors while clearing are logged and swallowed, so neither PrepareWork nor DoWork stops
        /// on a folder that cannot be cleared.
        /// </summary>
        private void TryClearInstallationFolder()
        {
            if (string.IsNullOrWhiteSpace(SysPaths.InstallationPath))
            {
                UpdaterCommon.Logger.WriteToLog("Папка установки не найдена. Чистить нечего.");
                return;
            }
            try
            {
                UpdaterCommon.Logger.WriteToLog($"Чистим папку {SysPaths.InstallationPath}.");
                FileSystem.ClearDirectory(SysPaths.InstallationPath);
            }
            catch (Exception e)
            {
                UpdaterCommon.Logger.LogError(e, "Ошибка во время чистки прошлой папки установки.");
            }
        }

        /// <summary>
        /// Used only for the log: it writes the application's HKCU and HKLM branches, the Run and
        /// Uninstall keys and the GalsaVel service entry.
        /// </summary>
        private void LogRegistry()
        {
            UpdaterCommon.Logger.WriteToLog("Логируем восстановленные ветки реестра.");
            var regHelper = new RegistryLogger();
            //2.3
            regHelper.LogRegistryHKCUBranch(@"SOFTWARE\Brirarel");

            regHelper.LogRegistryHKLMBranch(@"SOFTWARE\Brirarel");
            //2.3
            regHelper.LogRegistryHKLMBranch(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            regHelper.LogRegistryHKLMBranch(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            regHelper.LogRegistryHKLMBranch(@"SYSTEM\CurrentControlSet\Services\GalsaVel");
        }
    }
}
