/*
 * Finds local drives and maps or unmaps network drives by running net.exe use as a hidden child
 * process. ShareOneNetworkFolder unmaps the target letter, pauses 200 ms, checks credentials, then
 * tries AttachNetworkDrive up to five times 2 s apart. Attach and detach each build a command
 * line, wait with a timeout and log non-zero exit codes with standard error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using Gardalor.Config;

internal class PlatformDependentLocalDrivesProvider : FileStore
{
    public DriveInfo CreateDriveInfo(string path)
    {
        return new DriveInfo(path);
    }

    public DriveInfo FindSystemDrive()
    {
        var systemdir = Path.GetPathRoot(Environment.SystemDirectory);
        try
        {
            var result = CreateDriveInfo(systemdir);
            // A system drive that fails the 60 s probe is not returned; control falls through to
            // the scan below.
            if (DriveChecker.ProbeForAvailability(result, 60000))
                return result;
        }
        catch (Exception ex)
        {
            // Only these two types are logged, but any exception leads to the same fallback scan.
            if (ex is DriveNotFoundException || ex is ArgumentException)
            {
                AppLog.LogException(ex, "Не удалось найти диск: " + systemdir);
            }
        }
        
        // Returns the first drive in GetDrives order that passes the check, or null if none does.
        return DriveInfo.GetDrives().FirstOrDefault((DriveInfo drive) => DriveChecker.IsAvailable(drive, 60000));
    }

    public IEnumerable<DriveInfo> GetAllDrives()
    {
        return DriveInfo.GetDrives();
    }

    public void ForceRefresh()
    {
        FirebirdRemoteFileOpenConfigurator.RunConfigurationFixInThread();
    }

    public string ResolveDrivePath(string driveNetworkPath)
    {
        return NetDriveDomainProvider.LocateNBackupUtility(driveNetworkPath);
    }

    /// <summary>
    /// Detach waits 5 s and each attach try 60 s; with five tries and a 2 s pause after each
    /// failure, attaching can block about 5 × 60 + 5 × 2 = 310 s.
    /// </summary>
    private const int DetachConnectionTimeout = 5 * 1000;
    private const int AttachConnectionTimeout = 1 * 60 * 1000;
    private const int AttachRetryCount = 5;
    private const int AttachRetryTimeoutMs = 2000;

    public bool ShareOneNetworkFolder(NetworkDriveSettings ds, bool isServerRunNotAsSystem)
    {
        bool result = true;
        // Unmapping runs before any check, so an existing mapping is removed even if the method
        // then returns false; its result is ignored.
        DetachNetworkDrive(ds);

        try
        {
            Thread.Sleep(200);
            // A missing username or password fails only when the server does not run as system,
            // before any attach attempt.
            if (isServerRunNotAsSystem)
            {
                if (string.IsNullOrEmpty(ds.Password) || string.IsNullOrEmpty(ds.Username))
                {
                    result = false;
                    return result;
                }
            }

            bool attachedSucceed = false;
            for (int i = 0; i < AttachRetryCount; i++)
            {

                if (AttachNetworkDrive(ds))
                {
                    attachedSucceed = true;
                    break;
                }

                Thread.Sleep(AttachRetryTimeoutMs);
            }

            if (!attachedSucceed)
                result = false;
        }
        catch (Exception e)
        {
            AppLog.LogException(e, "");
            result = false;
        }

        return result;
    }


    private static bool AttachNetworkDrive(NetworkDriveSettings ds)
    {
        bool result = true;

        try
        {
            using (var process = new Process())
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = false;
                process.StartInfo.CreateNoWindow = true;

                process.StartInfo.FileName = "net.exe";

                var commandLine = new StringBuilder();
                commandLine.Append(" use");

                // Arguments go in the order letter, share, password, /USER:name, /y, with empty
                // fields left out; only the first two letter characters are used, so Z:\ becomes
                // Z:.
                if (!string.IsNullOrEmpty(ds.DriveLetter) && ds.DriveLetter.Length >= 2)
                    commandLine.Append($" {QuoteArgument(ds.DriveLetter.Substring(0, 2))}");

                if (!string.IsNullOrEmpty(ds.SharedPath))
                    commandLine.Append($" {QuoteArgument(ds.SharedPath)}");

                if (!string.IsNullOrEmpty(ds.Password))
                    commandLine.Append($" {QuoteArgument(ds.Password)}");

                if (!string.IsNullOrEmpty(ds.Username))
                    commandLine.Append($" {QuoteArgument("/USER:" + ds.Username)}");

                commandLine.Append(" /y");
                process.StartInfo.Arguments = commandLine.ToString();
                process.Start();

                // The killed process is awaited so ExitCode can be read below.
                if (!process.WaitForExit(AttachConnectionTimeout))
                {
                    process.Kill();
                    process.WaitForExit();
                    AppLog.Log("Не удалось дождаться ответа от команды расшаривания сетевого диска. (" + ds.SharedPath + ")");
                    result = false;
                }

                if (process.ExitCode != 0)
                {
                    AppLog.Log("Команда расшаривания сетевого диска вернула ошибку " +
                        $"({ds.DriveLetter}, {ds.SharedPath}): " +
                        $"exit code = {process.ExitCode}, error message = {process.StandardError.ReadToEnd()}");
                    result = false;
                }

            }
        }
        catch (Exception e)
        {
            result = false;
            AppLog.LogException(e,"eiwrumgnvxcmfyh");
        }
        
        return result;
    }

    /// <summary>
    /// Backslashes stay literal unless they precede a quote, where they are doubled and the quote
    /// gets one more; input a\"b becomes "a\\\"b" with three backslashes before the quote.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        var builder = new StringBuilder("\"");
        var backslashes = 0;
        foreach (var ch in value)
        {
            if (ch == '\\')
            {
                backslashes++;
                continue;
            }

            builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
            builder.Append(ch);
            backslashes = 0;
        }

        // Trailing backslashes are doubled so the closing quote is not escaped: C:\dir\ becomes
        // "C:\dir\\".
        builder.Append('\\', backslashes * 2);
        builder.Append('"');
        return builder.ToString();
    }
    
    public bool DetachNetworkDrive(NetworkDriveSettings networkDriveSettings)
    {
        if (string.IsNullOrEmpty(networkDriveSettings.DriveLetter) || networkDriveSettings.DriveLetter.Length < 2)
        {
            AppLog.Log("Невозможно удалить сетевой диск: не задана буква сетевого диска.");
            return false;
        }

        bool result = true;

        try
        {
            using (var process = new Process())
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = false;
                process.StartInfo.CreateNoWindow = true;

                process.StartInfo.FileName = "net.exe";
                var driveLetter = networkDriveSettings.DriveLetter.Substring(0, 2);
                process.StartInfo.Arguments = $" use {driveLetter} /delete /y";
                process.Start();

                // Neither a timeout nor a non-zero exit code changes the result; only an exception
                // caught below makes this return false.
                if (!process.WaitForExit(DetachConnectionTimeout))
                {
                    process.Kill();
                    AppLog.Log($"Не удалось дождаться ответа от команды удаления сетевого диска ({driveLetter})");
                }

                if (process.ExitCode != 0)
                {
                    AppLog.Log($"Команда удаления сетевого диска вернула ошибку s({driveLetter}: " +
                                 $"exit code = {process.ExitCode}, error = ({process.StandardError.ReadToEnd()})");
                }

            }
        }
        catch (Exception ex)
        {
            AppLog.Log(
                $"Ошибка при удалении сетевого диска ({networkDriveSettings.DriveLetter}): {ex.Message}");
            result = false;
        }

        return result;
    }

    public void EnsureDirectory(string path)
    {
        // Creates missing parent folders and does nothing if the folder exists.
        Directory.CreateDirectory(path);
    }
}
