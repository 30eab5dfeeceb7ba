/*
 * Updates the installed client in place. It stops everything running from the client folder,
 * checks that no file is locked and backs the folder up, then checks .NET 4.6.1 and runs the
 * client installer into the same folder, followed by the player installer. An installer failure
 * restores the backup and rethrows, and any failure marks the run unsuccessful. The finally block
 * launches the client with the saved server and user settings either way, adding
 * -unsuccessfullUpdate after a failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UpdaterCommon.Updaters;
using Microsoft.Win32;
using PelsaTro.Utils;

namespace PelsaTro.Updaters
{
    using UpdaterCommon;
    public class ClientUpdater110 : CommonUpdater
    {
        /// <summary>
        /// CreateBackup and RestoreBackup both combine this with AppPath, so both resolve to the
        /// same folder outside ClientPath.
        /// </summary>
        private const string BackupFolderName = "BrirarelClientUpdaterBackup";

        public ClientUpdater110(string[] args, IProcessService processService)
            : base(args, processService)
        {

        }

        /// <summary>
        /// Copies the client folder into AppPath\BrirarelClientUpdaterBackup. Existing backup
        /// contents are not cleared first.
        /// </summary>
        private void CreateBackup()
        {
            var backupFolderPath = Path.Combine(AppPath, BackupFolderName);
            Directory.CreateDirectory(backupFolderPath);
            FileSystem.CopyFiles(ClientPath, backupFolderPath);
        }

        private void RestoreBackup()
        {
            var backupFolderPath = Path.Combine(AppPath, BackupFolderName);
            // This is the reverse of CreateBackup: the backup folder is the source and ClientPath
            // the target.
            FileSystem.CopyFiles(backupFolderPath, ClientPath);
        }

        private void StartClientInstaller()
        {
            // With ClientPath C:\Client this yields /DIR="C:\Client", pointing the installer at
            // the existing client folder.
            var installerArgs = string.Format(" /DIR=\"{0}\"", ClientPath);
            StartInstaller("*client *installer*.exe", installerArgs);
        }

        private void StartClient(bool unsuccessfullUpdate)
        {
            // ClientPath is overwritten with the executable path, so after this call it no longer
            // names the folder. This method must stay the last step that uses ClientPath.
            ClientPath = Path.Combine(ClientPath, ClientProcessName);
            if (!File.Exists(ClientPath))
            {
                throw new FileNotFoundException("Не существует исполняемого файла клиента: " + ClientPath);
            }

            string par = string.Format("-server {0} -port {1} -user \"{2}\" -ph {3} -usertype {4} -noautoupdate {5}",
                ServerIp, Port, Username, PassHash, UserType, unsuccessfullUpdate ? "-unsuccessfullUpdate" : "");
            WriteToLog("Пытаемся запустить клиента с параметрами: " + string.Format("-server {0} -port {1} -user \"{2}\" -ph {3} -usertype {4} -noautoupdate {5}",
                ServerIp, Port, Username, "***", UserType, unsuccessfullUpdate ? "-unsuccessfullUpdate" : ""));
            // The client is started without waiting, and a false result is turned into an
            // exception.
            if (!ProcessService.LaunchManagedProgram(ClientPath, par, false))
            {
                throw new Exception("Ошибка. Не удалось запустить клиента.");
            }
        }

        public override void Update()
        {
            // This is set only in the outer catch. It does not restore anything itself; it only
            // feeds the -unsuccessfullUpdate flag given to the launched client.
            var needRestoreBackup = false;

            try
            {
                WriteToLog("Начинаем убийство процессов, запущенных из папки или подпапок клиента. Версия апдейтера.");
                KillProcesses();
                WriteToLog("Акт убийства процессов успешно завершен.");

                // Waits two seconds between killing the processes and checking that the folder's
                // files are unlocked.
                Thread.Sleep(2000);
                WriteToLog("Начинаем проверку файлов на блокировку.");
                // Throwing here happens before the backup, so nothing is copied. The outer catch
                // and the finally block still run, and the client starts flagged as unsuccessful.
                if (FileUtils.IsFolderContainsLockedFiles(ClientPath))
                    throw new Exception("Файлы текущей версии программы заблокированы. Завершаем обновление.");
                else
                {
                    WriteToLog("Файлы текущей версии программы не заблокированы.");
                }
                WriteToLog("Создаем бэкап.");
                // The backup is taken after processes are gone and files are unlocked, and before
                // the installer changes the folder, so RestoreBackup brings back the pre-update
                // files.
                CreateBackup();
                WriteToLog("Бэкап успешно создан.");

                WriteToLog("Проверяем установку Net 4.6.1.");
                // A failure here is only logged and the update continues.
                try
                {
                    NetInstaller.CheckAndInstallNet461(ProcessService, AppPath);
                    WriteToLog("Проверка установки Net успешно завершена.");
                }
                catch (Exception e)
                {
                    WriteToLog(e.ToString());
                    WriteToLog("Продолжаем процесс обновления все равно." +
                                      " Инсталятор .net может вернуть exit код != 0, если .net уже была установлена.");
                }

                WriteToLog("Стартуем инсталлятор.");
                try
                {
                    StartClientInstaller();
                    WriteToLog("Инсталлятор успешно отработал.");
                }
                catch (Exception)
                {
                    // The backup is restored before the rethrow. A failed restore is only logged,
                    // and the installer's exception is what propagates.
                    WriteToLog("Инсталлятор не отработал. См. ошибку в логе ниже.");
                    WriteToLog("Восстанавливаем бэкап.");
                    try
                    {
                        RestoreBackup();
                        WriteToLog("Бэкап успешно восстановлен.");
                    }
                    catch (Exception ex)
                    {
                        WriteToLog(
                    "Произошла ошибка при восстановлении бэкапа, клиент возможно не запустится. Необходима переустановка программы." +
                    Environment.NewLine + ex);
                    }
                    throw;
                }

                try
                {
                    // A failed player install is logged only and does not mark the update
                    // unsuccessful.
                    WriteToLog("Запускаем инсталятор плеера.");
                    StartPlayerInstaller();
                }
                catch (Exception exception)
                {
                    WriteToLog("Не удалось установить плеер." + exception);
                }
            }
            catch (Exception ex)
            {
                WriteToLog(ex.ToString());
                needRestoreBackup = true;
                // Rethrown after logging, so callers see the failure even though the finally block
                // still starts the client.
                throw;
            }
            finally
            {
                WriteToLog("Стартуем клиента.");
                StartClient(needRestoreBackup);
                WriteToLog("Успешно запустили клиента.");
            }
        }

        private void KillProcesses()
        {
            // Matches processes whose executable lies in ClientPath or any of its subfolders.
            var procs = GetProcessesForCustomFolder(ClientPath);

            if (procs.Length == 0)
            {
                WriteToLog("Ни один процесс не запущен из папки клиента.");
                return;
            }

            var procsStr = "";
            Array.ForEach(procs, p => { procsStr += p.ProcessName + "; "; });
            WriteToLog("Получили список всех процессов запущенных из папки установки клиента: " + procsStr);

            try
            {
                // Kills in order and stops at the first failure, rethrowing it, so later processes
                // are not killed. Each kill waits up to 60 seconds for the exit, and the result of
                // that wait is not checked.
                foreach (var p in procs)
                {
                    var pname = p.ProcessName;
                    try
                    {
                        p.Kill();
                        p.WaitForExit(60 * 1000);
                        WriteToLog("Убили " + pname);
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Ошибка. Не удалось убить процесс " + pname + "." + Environment.NewLine + ex.Message);
                        throw;
                    }
                }
            }
            finally
            {
                // Every returned process is disposed here, whether or not the loop finished.
                Array.ForEach(procs, p => p.Dispose());
            }
        }

        private static bool IsInFolder(string procFolder, string checkFolder)
        {
            // Trailing separators are trimmed and both sides lowercased. For example, procFolder
            // C:\App\Bin and checkFolder c:\app\ become c:\app\bin and c:\app, and the first
            // starts with c:\app\, so it matches.
            var folder = procFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToLowerInvariant();
            var check = checkFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToLowerInvariant();
            return folder == check || folder.StartsWith(check + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        /// <summary>
        /// The match is a case-insensitive test that the process folder is checkFolder or one of
        /// its subfolders, so "C:\App" does not match "C:\App2".
        /// Processes that do not match are disposed; the matches are returned undisposed and belong
        /// to the caller.
        /// </summary>
        private static Process[] GetProcessesForCustomFolder(string checkFolder)
        {
            var filteredProcesses = new List<Process>();

            try
            {
                Process[] procs = Process.GetProcesses();

                if (procs.Length != 0)
                {
                    foreach (Process proc in procs)
                    {
                        try
                        {
                            // Reading MainModule throws for processes that cannot be inspected.
                            // Those fall into the catch, where they are logged and disposed.
                            var procFolder = Path.GetDirectoryName(proc.MainModule.FileName);
                            if (procFolder != null && IsInFolder(procFolder, checkFolder))
                            {
                                filteredProcesses.Add(proc);
                            }
                            else
                            {
                                proc.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteToLog("Ошибка при обработке процесса: " + proc.ProcessName + ". " + ex.Message);
                            proc.Dispose();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // This is reached if listing the processes fails; the error is logged and an empty
                // array is returned.
                Logger.WriteToLog("Ошибка при получении всех процессов, запущенных в папке. uh4e78e48iaw " + exception.Message);
            }

            return filteredProcesses.ToArray();
        }

    }

}
