/*
 * Windows implementation of IProcessService. It finds running processes by executable folder or by
 * name substring, and launches programs through the shell with a hidden window. LaunchProgram
 * holds the launch logic, and both LaunchManagedProgram overloads count an exit code of 0 as
 * success. The folder search and LaunchProgram log errors and return an empty array or -1 instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PelsaTro.Updaters
{
    using UpdaterCommon;
    public class ProcessServiceWindows : IProcessService
    {
        public Process[] GetProcessesByPath(string searchPath)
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
                            var procFolder = Path.GetDirectoryName(proc.MainModule.FileName);
                            // Matches only the exact folder, case-insensitively, and not its
                            // subfolders. searchPath needs no trailing separator, since
                            // GetDirectoryName of C:\App\x.exe is C:\App.
                            if (procFolder != null && string.Equals(procFolder, searchPath, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Matching processes are returned undisposed and belong to the
                                // caller.
                                filteredProcesses.Add(proc);
                            }
                            else
                            {
                                proc.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Processes that throw here are disposed.
                            proc.Dispose();
                            Logger.WriteToLog("Ошибка при обработке процесса: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.WriteToLog("Ошибка при обработке процессов: " + exception.Message);
            }

            return filteredProcesses.ToArray();
        }

        public bool LaunchManagedProgram(string pname, string pargs, bool waitExit)
        {
            return LaunchManagedProgram(pname, pargs, waitExit, /* 1 минута */ 60000);
        }

        public bool LaunchManagedProgram(string pname, string pargs, bool waitExit, int timeOut)
        {
            // With waitExit false a still-running program counts as success, because LaunchProgram
            // returns 0 for it.
            return LaunchProgram(pname, pargs, waitExit, timeOut) == 0;
        }

        public int LaunchProgram(string pname, string pargs, bool waitExit, int timeOut)
        {
            try
            {
                using (var process = new Process())
                {
                    process.StartInfo.FileName = pname;
                    process.StartInfo.Arguments = pargs;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.CreateNoWindow = true;
                    // UseShellExecute true lets the shell resolve pname, so it need not be a full
                    // executable path.
                    process.StartInfo.UseShellExecute = true;
                    process.Start();

                    if (waitExit)
                    {
                        // On timeout the process is killed and given up to another 60 seconds.
                        // ExitCode is then read, and if it is still unavailable, the exception
                        // lands in the catch and -1 is returned.
                        if (!process.WaitForExit(timeOut))
                        {
                            process.Kill();
                            process.WaitForExit(/* 1 минута */ 60000);
                        }

                        return process.ExitCode;
                    }
                    else
                    {
                        // When not waiting, a program that already exited reports its real code,
                        // and otherwise the result is 0. Disposing the Process object does not
                        // stop the program.
                        return process.HasExited ? process.ExitCode : 0;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.WriteToLog(string.Format("Ошибка при запуске программы ({0} {1}): {2}", pname, pargs, exception.Message));
                // -1 covers start failures and any other exception, and cannot be told apart from
                // a program that exits with -1.
                return -1;
            }
        }

        public Process[] GetProcessesByNameTemplate(string nameTemplate, string excludeProcessNameTemplate)
        {
            var processes = Process.GetProcesses();
            var currentProcessName = Process.GetCurrentProcess().ProcessName;
            return processes.Where(process =>
            {
                string processName;
                try
                {
                    processName = process.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    // процесс уже завершился (Mono отдаёт в списке и завершившиеся дочерние процессы)
                    return false;
                }

                // Contains is ordinal and case-sensitive. The current process is dropped by name,
                // so any other process with the same name is dropped too.
                return processName.Contains(nameTemplate) &&
                       processName != currentProcessName &&
                       !processName.Contains(excludeProcessNameTemplate);
            }).ToArray();
        }
    }
}
