using System;
using System.Diagnostics;

using Gardalor.PlatformDependent.SystemClock.Exceptions;
using Common.Windows;

public class SystemClockController : SystemClockControllerBase, ISystemTimeSetter
{
    /// <summary>
    /// The Win32 call reads the value as UTC and needs the system-time privilege. A false result is
    /// raised as SetSystemTimeException.
    /// </summary>
    public void SetSystemTime(DateTime dateTime)
    {
        TimeValue systemTime = TimeValue.FromDateTime(dateTime);

        if (!KernelNative.SetSystemTime(ref systemTime))
        {
            throw new SetSystemTimeException();
        }
    }

    public void SynchronizeTime(String computer)
    {
        try
        {
            // The name is put into the net command line, so only letters, digits, '.', '-' and '_'
            // are accepted.
            if (!psd_pvt_IsSafeComputerName(computer))
            {
                throw new SynchronizeSystemTimeException(string.Format("Недопустимое имя компьютера для синхронизации времени: {0}", computer));
            }

            using (Process exec = new Process())
            {
                exec.StartInfo.UseShellExecute = false;
                exec.StartInfo.CreateNoWindow = true;

                exec.StartInfo.FileName = "net";
                // "/yes" answers the confirmation prompt, so the hidden process does not sit
                // waiting for input.
                exec.StartInfo.Arguments = String.Format("time \\\\{0} /set /yes", computer);

                exec.Start();

                // Gives up after 5 seconds (5000 ms).
                if (!exec.WaitForExit((Int32)TimeSpan.FromSeconds(5).TotalMilliseconds))
                {
                    throw new SynchronizeSystemTimeException(string.Format("Не дождались завершения работы утилиты net при синхронизации времени с компьютером: {0}", computer));
                }

                if (exec.ExitCode != 0)
                {
                    throw new SynchronizeSystemTimeException(string.Format("Утилита net вернула код ошибки {0} при синхронизации времени с компьютером: {1}", exec.ExitCode, computer));
                }
            }
        }
        catch (SynchronizeSystemTimeException)
        {
            // Exceptions of this kind pass through unchanged. Anything else, such as a failed
            // start, is wrapped below.
            throw;
        }
        catch (Exception ex)
        {
            throw new SynchronizeSystemTimeException(string.Format("Неизвестная ошибка при синхронизации времени с компьютером: {0}", computer), ex);
        }
    }

    private static Boolean psd_pvt_IsSafeComputerName(String computer)
    {
        // A null or empty name passes the check.
        if (String.IsNullOrEmpty(computer))
        {
            return true;
        }

        foreach (Char c in computer)
        {
            if (!Char.IsLetterOrDigit(c) && c != '.' && c != '-' && c != '_')
            {
                return false;
            }
        }

        return true;
    }
}
