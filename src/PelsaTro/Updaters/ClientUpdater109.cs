/*
 * Runs the update for the older client line. The constructor may relaunch the process. Update
 * removes an old client on Windows XP, checks .NET 4.6.1 and runs the player installer, then shows
 * a WPF window hosting OldVersionSaveUpdater for the found client installer. Failures of the .NET
 * check and the player install are logged and do not stop the flow, and Update blocks until that
 * window is closed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using PelsaTro.Utils;
using UpdaterCommon;
using UpdaterCommon.Updaters;

namespace PelsaTro.Updaters
{
    class ClientUpdater109 : CommonUpdater
    {
        private const string ClientAppIdx64 = "BrirarelClient(x64)";
        private const string ClientAppIdx86 = "BrirarelClient";

        public ClientUpdater109(string[] args, Mutex mutex, IProcessService processService)
            : base(args, processService)
        {
            // When the check reports no window, RestartWithWindow ends this process, so in that
            // case the constructor never returns.
            var runningWithoutWindow = IsRunningWithoutWindow();
            if (!runningWithoutWindow)
            {
                return;
            }
            RestartWithWindow(args, mutex);
        }

        private static void RestartWithWindow(string[] args, Mutex mutex)
        {
            var location = Assembly.GetEntryAssembly().CodeBase;
            // Arguments containing a space are wrapped in quotes so they survive the join. For
            // example, -path and C:\My Dir become -path "C:\My Dir".
            var argsWithSpaces = args.Select(s => s.Contains(' ') ? "\"" + s + "\"" : s);
            string argsString = string.Join(" ", argsWithSpaces);
            // The mutex is released before the new process is started and this one exits with code
            // 0.
            mutex.ReleaseMutex();
            Process.Start(location, argsString);
            Environment.Exit(0);
        }

        private static bool IsRunningWithoutWindow()
        {
            return Process.GetCurrentProcess().StartInfo.CreateNoWindow;
        }

        public override void Update()
        {
            var osVersion = Environment.OSVersion;
            // Major 5 with minor 1 is Windows XP, the only case where an old client is
            // uninstalled. The x86 id is tried first, and the x64 id only if that attempt returns
            // false.
            var isWinXp = osVersion.Version.Major == 5 && osVersion.Version.Minor == 1;

            if (isWinXp)
            {
                if (!TryRemoveClient(ClientAppIdx86))
                {
                    TryRemoveClient(ClientAppIdx64);
                }
            }

            WriteToLog("Проверяем установку Net 4.6.1.");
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

            try
            {
                StartPlayerInstaller();
            }
            catch (Exception exception)
            {
                WriteToLog("Ошибка при обновлении плеера" + exception);
            }

            // Application.Run blocks until the window closes. Only one Application may be created
            // per AppDomain, so a second call to Update in the same process would throw here.
            var app = new Application();
            var clientInstallerName = GetInstallerFilePath("*client *installer*.exe");
            var window = new Window
            {
                Title = Localization.Localization.ClientUpdateName,
                Content = new OldVersionSaveUpdater(clientInstallerName),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
            };

            app.Run(window);
        }

        private bool TryRemoveClient(string clientAppId)
        {
            WriteToLog("On WinXp trying to remove 1.9 Client");
            // The key looks like ...\Uninstall\BrirarelClient_is1. HKLM is read first, and HKCU
            // only when HKLM gives null or empty.
            var registryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + clientAppId + "_is1";
            var unistallClientPath = WinRegistryHelper.ReadRegHklmValue(registryPath, "UninstallString");
            if (string.IsNullOrEmpty(unistallClientPath))
            {
                WriteToLog("Couldn't get unistall path from HKLM/" + registryPath);
                unistallClientPath = WinRegistryHelper.ReadHkcuValue(registryPath, "UninstallString");
            }
            if (string.IsNullOrEmpty(unistallClientPath))
            {
                WriteToLog("Couldn't get unistall path from HKCU/" + registryPath);
                return false;
            }
            try
            {
                // The whole UninstallString is passed as the file to start. True means the process
                // started, not that the removal finished.
                Process.Start(unistallClientPath);
                return true;
            }
            catch (Exception e)
            {
                WriteToLog("Couldn't start uninstall process " + unistallClientPath + e);
                return false;
            }
        }
    }
}
