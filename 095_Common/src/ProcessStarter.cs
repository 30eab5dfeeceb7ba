/*
 * Starts a process and finds running processes by name, optionally keeping only those whose
 * executable lies directly in a given folder. FindProcesses returns the matching Process objects
 * without disposing them, so the caller owns them, while each process that is not kept is disposed
 * in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

class ProcessStarter : ProcessLauncherBase
{
    public override void StartProcess(ProcessStartInfo startInfo)
    {
        if ( startInfo == null )
        {
            throw new ArgumentNullException("startInfo");
        }

        // The returned Process is disposed at once because nothing else uses it, and a using block
        // also accepts a null result.
        using ( Process.Start(startInfo) ) {}
    }

    protected override Process[] FindProcesses(string filterPath, string processName, bool takeAnyFolder)
    {
        var processList = new List<Process>();

        foreach ( var process in Process.GetProcessesByName(processName) )
        {
            // Records whether ownership passed to the list; the finally block disposes the process
            // otherwise, including when continue or an exception leaves the loop body.
            bool added = false;
            try
            {
                if ( takeAnyFolder )
                {
                    processList.Add(process);
                    added = true;
                    continue;
                }

                string fullName;
                try
                {
                    // Reading MainModule can throw; such a process is logged and skipped, and the
                    // finally block then disposes it.
                    fullName = process.MainModule.FileName;
                }
                catch(Exception ex)
                {
                    AppLog.Exception(ex, "Не удалось получить путь к процессу");
                    continue;
                }

                var directoryName = Path.GetDirectoryName(fullName);
                // Only the exact containing folder matches, ignoring case; an executable in a
                // subfolder of filterPath does not, and GetDirectoryName returns the folder
                // without a trailing separator.
                if ( directoryName != null && String.Compare(filterPath, directoryName, StringComparison.OrdinalIgnoreCase) == 0 )
                {
                    processList.Add(process);
                    added = true;
                }
            }
            finally
            {
                if ( !added )
                {
                    process.Dispose();
                }
            }
        }

        return processList.ToArray();
    }
}
