using PelsaTro;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace PelsaTro.Utils
{
    using UpdaterCommon;
    static public class NetInstaller
    {
        /// <summary>
        /// Does nothing if 4.6.1 or later is already present. Otherwise it needs exactly one copy
        /// of the offline installer directly in appPath and throws if it is not there.
        /// </summary>
        public static void CheckAndInstallNet461(IProcessService processService, string appPath)
        {
            if (IsNet461Installeed())
                return;

            var files = Directory.GetFiles(appPath, @"NDP461-KB3102436-x86-x64-AllOS-ENU.exe");
            if (files.Length != 1)
            {
                Logger.WriteToLog($"Файл не найден NDP461-KB3102436-x86-x64-AllOS-ENU.exe");
                throw new Exception("Файл не найден NDP461-KB3102436-x86-x64-AllOS-ENU.exe");
            }

            var path = files[0];

            Logger.WriteToLog("Запускаем инсталлятор.");

            // Runs the installer passively with no reboot and waits up to one hour (3600 * 1000
            // ms). Any non-zero exit code throws, including codes that only ask for a restart.
            var ret = processService.LaunchProgram(path, @" /passive /norestart", true, 3600 * 1000);
            if (ret == 0)
            {
                Logger.WriteToLog("Net инсталлятор успешно отработал.");
                // The launched process can exit while child processes with KB3102436 in their name
                // are still running, so we poll for up to 60 minutes.
                WaitUntilProcessEnded("KB3102436", 60);
                Logger.WriteToLog($"Net инсталлятор - дождались выхода.");
            }
            else
                throw new Exception($"Net инсталлятор не отработал. Exit code = {ret}. {path}");
            
        }

        public static bool IsRequiredInstallNet461()
        {
            return !IsNet461Installeed();
        }
        /// <summary>
        /// Returns false if the Release value is missing or not a number, which makes the caller
        /// try to install.
        /// </summary>
        private static bool IsNet461Installeed()
        {
            uint netVersion;
            try
            {
                var netVerionStr = WinRegistryHelper.ReadRegHklmValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\", "Release");
                netVersion = uint.Parse(netVerionStr);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Ошибка при определении установленной версии Net " + ex);
                return false;
            }

            //https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed

            //Minimum value 378389	Install the .NET Framework 4.5
            //Minimum value 378675	Install the .NET Framework 4.5.1 installed with Windows 8.1
            //Minimum value 378758	Install the .NET Framework 4.5.1 installed on Windows 8, Windows 7 SP1, or Windows Vista SP2
            //Minimum value 379893	Install .NET Framework 4.5.2
            //Minimum value 381029	Install the .NET Framework 4.6 installed with Windows 10
            //Minimum value 381029	.NET Framework 4.6 Install the .NET Framework 4.6 on all other Windows operating systems
            //Minimum value 393295 Install the .NET Framework 4.6.1 on Windows 10
            //Minimum value 393297 Install the .NET Framework 4.6.1 on all other Windows operating systems
            //Minimum value 394254 Install the .NET Framework 4.6.2 on Windows 10 November 2016 release
            //Minimum value 394271 Install the .NET Framework 4.6.2 on all other Windows operating systems
            //Minimum value 394802 Install the .NET Framework 4.7 on Windows 10 Anniversary Update
            //Minimum value 394806 Install the .NET Framework 4.7 on all other Windows operating systems
            //Minimum value 460798 Install the .NET Framework 4.7.1 on Windows 10 April 2017 (Creators Update) and Windows 10 Fall Creators Update.
            //Minimum value 460805 Install the .NET Framework 4.7.1 on all other Windows operating systems, including Windows Server 2016.

            // Проверяем наличие хотя бы 4.6.1
            return netVersion >= 393295;
        }

        private static void WaitUntilProcessEnded(string name, int maxMinutes)
        {
            var whenOut = DateTime.Now + TimeSpan.FromMinutes(maxMinutes);
            // Checks every 10 seconds. If the process list cannot be read, it stops waiting and
            // returns as if the process had ended.
            while(DateTime.Now < whenOut)
            {
                bool res;
                try
                {
                    res = System.Diagnostics.Process.GetProcesses().Any(process => process.ProcessName.ToUpper().Contains(name.ToUpper()));
                }
                catch(Exception ex)
                {
                    Logger.WriteToLog("Ошибка при поиске процессов " + ex);
                    break;
                }

                if (!res)
                    return;
                Thread.Sleep(10000);
            }

        }
    }
}
