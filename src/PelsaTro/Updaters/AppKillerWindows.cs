/*
 * Stops the brand's Windows service with sc, then repeatedly kills processes whose names match the
 * brand but not Installer, until none remain or the pass limit runs out, and reports whether any
 * survived. RebootMachine registers this executable with the given arguments under RunOnce so it
 * starts again after restart, then launches a forced immediate restart.
 */
using PelsaTro.CentralServerUpdate;
using PelsaTro.Utils;
using System;
using System.Linq;
using System.Threading;

namespace PelsaTro.Updaters
{
    using UpdaterCommon;
    internal class AppKillerWindows :IAppKiller
    {
        private readonly IProcessService _processService;
        /// <summary>
        /// Used as a pass count, not a timer: each pass waits about one second after killing, so
        /// the default of 180 gives roughly three minutes plus the time the kills and queries take.
        /// </summary>
        public int SecondsForKillingProcesses { get; set; } = 180;

        public AppKillerWindows(IProcessService processService)
        {
            _processService = processService;
        }

        public bool KillAll()
        {
            // Остановка основной службы
            // Она запускает основной процесс
            var svcName = $"{SysPaths.Brand}Server";
            Logger.WriteToLog($"Стопаем службу {svcName}");
            _processService.LaunchManagedProgram("sc", $"stop {svcName}", true);


            //ищем все процессы, которые содержат название бренда в своем названии
            //но игнорируем процессы установщика (так как он выполняет обновление и его нельзя завершать)
            return KillAllProcessesByNameTemplate(SysPaths.Brand, @"Installer");
        }

        
        public void RebootMachine(string cmdArgs)
        {
            Logger.WriteToLog("Перезагружаем машину.");

            // Путь к этому исполняемому файлу в реестре для перезагрузке после обновления
            // его и нужно будет запустить после перезагрузке для продолжения обновления
            var path = $"{SysPaths.ExecutablePathWithName} {cmdArgs}";
            // Written to the 32-bit view of HKLM; Windows runs a RunOnce entry once at the next
            // logon and then removes it.
            WinRegistryHelper.WriteHklm32RegKeyValue(@"Software\Microsoft\Windows\CurrentVersion\RunOnce", "PelsaTro", path);
            Logger.WriteToLog($"RunOnceData = '{path}'");

            // -r restarts, -t 0 removes the delay and -f closes running applications without
            // asking; the launch is given up to one minute.
            _processService.LaunchProgram("shutdown", $"-r -t 0 -f", true, (int)TimeSpan.FromMinutes(1).TotalMilliseconds);

            // Holds this thread so the caller does not carry on before the shutdown takes hold.
            Thread.Sleep(5000);
        }


        private bool KillAllProcessesByNameTemplate(string processNameTemplate, string noKillProcessNameTemplate)
        {
            int i = 0;
            // The loop breaks only when i exceeds maxcount, so with 180 it can run 181 passes.
            int maxcount = SecondsForKillingProcesses;

            var processes = _processService.GetProcessesByNameTemplate(processNameTemplate, noKillProcessNameTemplate);
            while (null != processes && processes.Length > 0)
            {
                if (processes.Length > 0)
                {
                    foreach (var process in processes)
                    {
                        Logger.WriteToLog($"Обнаружено работающее приложение ({process.ProcessName} Id - {process.Id}). Производим ожидание 1 секунду.");
                        try
                        {
                            // A process may exit or refuse access between the query and Kill; such
                            // errors are swallowed, the next query lists it again if it is still
                            // alive, and each Process object is disposed either way.
                            if (!process.HasExited)
                                process.Kill();
                        }
                        catch (Exception)
                        {
                            // не обрабатываем исключения - если процесс не доступен
                        }
                        finally
                        {
                            process.Dispose();
                        }
                    }
                    
                    // Four 250 ms sleeps add up to the one-second wait the log message announces.
                    Thread.Sleep(250);
                    Thread.Sleep(250);
                    Thread.Sleep(250);
                    Thread.Sleep(250);
                }

                processes = _processService.GetProcessesByNameTemplate(processNameTemplate, noKillProcessNameTemplate);
                i++;

                if (i > maxcount)
                    break;
            }

            // A fresh query decides the result, so processes that outlived the last pass or
            // started after it make the method return false.
            return !_processService.GetProcessesByNameTemplate(processNameTemplate, noKillProcessNameTemplate).Any();
        }
    }
}
