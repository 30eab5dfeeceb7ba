/*
 * Supplies the Windows-specific steps of the NVR server update. These are an OS version gate,
 * installing .NET 4.6.1 and the player, recording the client update package folder and version
 * under one HKLM key through WinRegistryHelper, and rebooting. A flag set while checking .NET
 * decides whether PlatformSpecificRebootOsIfRequired restarts the machine.
 * RebootMachineAndReRunApp instead saves the command-line arguments to a file and adds a RunOnce
 * entry that starts the updater again with them at the next logon.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using Microsoft.Win32;
using PelsaTro.Utils;
using System.Windows.Forms;
using UpdaterCommon.Updaters;

namespace PelsaTro.Updaters
{
    using UpdaterCommon;
    public class NvrServerUpdaterWindows : NvrServerUpdater
    {
        /// <summary>
        /// Both values under this key are written here: Path holds the client update folder and
        /// Version the product version of Brirarel.exe.
        /// </summary>
        private const string RegirstryKeyPath = @"SOFTWARE\Brirarel\BrirarelClientUpdate";
        private const string ClientAutoUpdatePackagePathRegParameter = "Path";
        private const string ClientAutoUpdatePackageVersionRegParameter = "Version";
        private const string ClientUpdateSubFolderName = "BrirarelClientUpdate";
        
        /// <summary>
        /// Set before the install attempt whenever .NET 4.6.1 is reported missing, and left set
        /// even if the install then throws.
        /// </summary>
        private bool _rebootWindowsAfterNet461Install;

        public NvrServerUpdaterWindows(string[] args, IProcessService processServiceWindows)
            : base(args, processServiceWindows)
        {
            
        }

        protected override bool IsOsSupported()
        {
            if (!IsOsVersionWindows7Sp1OrAbove())
            {
                Logger.WriteToLog(
                    string.Format("Текущая версия ОС не поддерживается {0}", Environment.OSVersion.VersionString));
                return false;
            }
            Logger.WriteToLog("Запускаем обновление nvr");
            return true;
        }

        protected override void PlatformSpecificUpdate()
        {
            TryUpdateNetFramework();
            TryUpdateBrirarelPlayer();
        }

        protected override void RegisterClientUpdatePackages()
        {
            // The path is written first. A missing update folder throws there, so the version is
            // not written either.
            WriteClientUpdatePathToRegistry();
            WriteVersionToregistry();
        }

        protected override void PlatformSpecificRebootOsIfRequired()
        {
            if (_rebootWindowsAfterNet461Install)
            {
                // shutdown -f forces running applications closed, -r restarts and -t 5 waits five
                // seconds. cmd /C runs it in a hidden window, and Process.Start does not wait for
                // it.
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = "cmd",
                    Arguments = "/C shutdown -f -r -t 5",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                Logger.WriteToLog("Перезагрузка..." + Environment.NewLine);
                Process.Start(processStartInfo);
            }
        }

        private void TryUpdateNetFramework()
        {
            try
            {
                // Application here is the Windows Forms one, so this is the folder of the running
                // executable, which is handed to the .NET installer check.
                var appPath = Path.GetDirectoryName(Application.ExecutablePath);

                if (NetInstaller.IsRequiredInstallNet461())
                {
                    _rebootWindowsAfterNet461Install = true;

                    Logger.WriteToLog("Net 4.6 не установлен. По завершению процесса установки компьютер будет перезагружен." + Environment.NewLine);
                }

                NetInstaller.CheckAndInstallNet461(ProcessService, appPath);
            }
            catch (Exception e)
            {
                // Only the message is logged and the update continues, and the reboot flag may
                // already be set.
                Logger.WriteToLog("Ошибка при попытке обновления Net" + Environment.NewLine + e.Message);
            }
        }

        protected override int RebootMachineAndReRunApp()
        {
            var appFullName = Assembly.GetEntryAssembly().Location;
            var appPath = Path.GetDirectoryName(appFullName);

            // The args file sits next to the executable and holds one argument per line.
            var argsFilePath = Path.Combine(appPath, "externalArgsFile");
            // Each of the three steps logs and rethrows, so a failed step stops the later ones. A
            // failed registry write leaves the args file in place.
            try
            {
                File.WriteAllLines(argsFilePath, Args);
            }
            catch (Exception)
            {
                Logger.WriteToLog("Ошибка во время создания файла внешних аргументов cmd.");
                throw;
            }

            try
            {
                // RunOnce under HKCU runs the stored command once at this user's next logon and
                // then removes the value. OpenSubKey returns null when the key is absent, which is
                // handled below.
                using (var regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce",
                    RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.FullControl))
                {
                    if (regKey == null)
                    {
                        throw new Exception("Не удалось создать ключ в реестре. Причина неизвестна.");
                    }
                    // The value name "PelsaTro" overwrites any earlier pending entry with that name.
                    regKey.SetValue("PelsaTro", String.Format("\"{0}\" -externalargs \"{1}\"", appFullName, argsFilePath),
                        RegistryValueKind.String);
                }
            }
            catch (Exception)
            {
                Logger.WriteToLog("Ошибка во время работы с реестром Windows.");
                throw;
            }

            try
            {
                // Forces an immediate restart (-t 0 -f). The method returns 0 as soon as the
                // shutdown process has started, without waiting for it.
                Process.Start("shutdown.exe", "-r -t 0 -f");
            }
            catch (Exception)
            {
                Logger.WriteToLog("Не удалось запустить процесс ребута.");
                throw;
            }

            return 0;
        }

        private void TryUpdateBrirarelPlayer()
        {
            try
            {
                // Launched by relative name with /verysilent and waitExit false. Failures are
                // logged by message only and do not stop the update.
                ProcessService.LaunchProgram("BrirarelPlayer Installer.exe", "/verysilent", false, 60000);
            }
            catch (Exception e)
            {
                Logger.WriteToLog("Ошибка при попытке обновления Brirarel Player" + Environment.NewLine + e.Message);
            }
        }

        /// <summary>
        /// Skipped without error if Brirarel.exe is missing, so no version is recorded.
        /// </summary>
        private void WriteVersionToregistry()
        {
            var mainAppPath = Path.Combine(Destinationfolder, "Brirarel.exe");
            if (!File.Exists(mainAppPath))
            {
                return;
            }
            var clientVersion = FileVersionInfo.GetVersionInfo(mainAppPath).ProductVersion;
            WinRegistryHelper.WriteHklm32RegKeyValue(RegirstryKeyPath, ClientAutoUpdatePackageVersionRegParameter, clientVersion);
        }

        private void WriteClientUpdatePathToRegistry()
        {
            var clientUpdatePath = Path.Combine(Destinationfolder, ClientUpdateSubFolderName);
            // Unlike the version step, a missing folder is an error here and propagates to the
            // caller.
            if (!Directory.Exists(clientUpdatePath))
            {
                throw new DirectoryNotFoundException("No client update folder found");
            }
            WinRegistryHelper.WriteHklm32RegKeyValue(RegirstryKeyPath, ClientAutoUpdatePackagePathRegParameter, clientUpdatePath);
        }

        private static bool IsOsVersionWindows7Sp1OrAbove()
        {
            var currentVersion = Environment.OSVersion.Version;
            // System.Version compares component by component: 6.1.7600 is below this value, while
            // 6.1.7601 and 6.2.9200 pass.
            var fromVersion = new System.Version("6.1.7601.0"); // Windows 7 SP1 and above
            if (currentVersion < fromVersion)
            {
                Logger.WriteToLog(string.Format("{0} < 6.1.7601.0", currentVersion));
                return false;
            }
            else if (currentVersion >= fromVersion)
            {
                Logger.WriteToLog(string.Format("{0} >= 6.1.7601.0", currentVersion));
                return true;
            }
            else
            {
                Logger.WriteToLog(string.Format("Версия ОС Windows {0}", Environment.OSVersion.VersionString));
                return false;
            }
        }
    }
}
