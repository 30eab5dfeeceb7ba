using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Gardalor;

namespace Gardalor.PlatformDependent.DriveHardware
{
    /// <summary>The drives of the server's computer with their health, and the format of one (DriveHardwareRequestProcessor).</summary>
    public interface IDiskDriveService
    {
        List<DriveHardwareSmartInfo> GetData();

        void FormatDrive(string driveName, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The computer's fixed drives, each with its S.M.A.R.T. health as DriveHardwareReader reads it; a drive is
    /// formatted with the system's "format" command, which only Windows has: elsewhere formatting is not supported.
    /// </summary>
    public class DiskDriveService : IDiskDriveService
    {
        private readonly DriveHardwareReader _reader = new DriveHardwareReader();

        public List<DriveHardwareSmartInfo> GetData()
        {
            var drives = new List<DriveHardwareSmartInfo>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType != DriveType.Fixed)
                    continue;
                var info = _reader.Read(drive.Name);
                if (info != null)
                    drives.Add(info);
            }
            return drives;
        }

        public void FormatDrive(string driveName, CancellationToken cancellationToken)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                throw new PlatformNotSupportedException("Formatting a drive is not supported on this platform");
            var drive = driveName.TrimEnd('\\', '/');
            using (var process = Process.Start(new ProcessStartInfo("format", drive + " /FS:NTFS /Q /Y") { UseShellExecute = false, CreateNoWindow = true }))
            {
                while (!process.WaitForExit(500))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        process.Kill();
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                if (process.ExitCode != 0)
                    throw new IOException("format " + drive + " ended with code " + process.ExitCode);
            }
        }
    }
}
