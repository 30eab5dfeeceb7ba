/*
 * Reads fixed-disk hardware through WMI, wipes and reformats a disk by sending a diskpart script
 * to its standard input, and hands SMART queries to a smartctl runner. GetFixedDrives walks each
 * Win32_DiskDrive instance, follows its associations to partitions and then to logical disks, and
 * logs and skips whatever throws, so the list may be partial but no exception escapes it.
 * FormatDisk first finds the WMI Index and size of the disk whose Name matches its argument, then
 * builds the diskpart commands from those two values. The class keeps no state besides its static
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using Gardalor;
using Gardalor.PlatformDependent.HardwareDiskDrive.Exceptions;
using DriveInfoPartitions = System.Collections.Generic.List<Gardalor.DrivePartition>;
using DriveList = System.Collections.Generic.List<Gardalor.DriveHardware>;

/// <summary>
/// A class that manages disk drive information,
/// containing information about controller type, total size,
/// number of cylinders, media type, interface type, 
/// number of partitions, device ID, and so on.
/// </summary>
internal class DriveHardwareCollector : HardwareProviderBase
{
    /// <summary>
    /// Shared by every instance; each failure this class catches and swallows is written here.
    /// </summary>
    static readonly IMcLogger _log = AppLog.GetLogger("DriveInfo");

    /// <summary>
    /// Method for getting a list of hard disks
    /// </summary>
    /// <returns></returns>
    public DriveList GetFixedDrives()
    {
        // Filled as drives succeed; it is still returned when the WMI query itself fails, in which
        // case it is empty.
        var res = new DriveList();
        try
        {
            var dsk = new ManagementClass("Win32_Diskdrive");

            foreach (ManagementObject drive in dsk.GetInstances())
            {
                var dh = new DriveHardware();
                // Per-drive guard: res.Add runs at the end of this block, so an error on one drive
                // drops only that drive.
                try
                {
                    // Only exact 'Fixed hard disk media' matches are kept; a null MediaType fails
                    // the comparison and the drive is skipped.
                    if ((string)drive.GetPropertyValue("MediaType") == "Fixed hard disk media")
                    {
                        // A property that WMI reports as null becomes an empty string. Index and
                        // Size are unboxed to uint and ulong, so a value of any other type throws
                        // and the drive is skipped.
                        dh.Id = drive.GetPropertyValue("Index") == null ? "" : ((uint)drive.GetPropertyValue("Index")).ToString();
                        dh.Name = drive.GetPropertyValue("Name") == null ? "" : (string)drive.GetPropertyValue("Name");
                        dh.Size = drive.GetPropertyValue("Size") == null ? "" : ((ulong)drive.GetPropertyValue("Size")).ToString();
                        dh.Description = drive.GetPropertyValue("Model") == null ? "" : (string)drive.GetPropertyValue("Model");
                        dh.InterfaceType = drive.GetPropertyValue("InterfaceType") == null ? "" : (string)drive.GetPropertyValue("InterfaceType");

                        // Associators query from the disk to its partitions; a disk with no
                        // partitions runs no iterations and leaves Partitions unassigned here.
                        foreach (ManagementObject partition in drive.GetRelated("Win32_DiskPartition"))
                        {
                            var dp = new DrivePartition();

                            dp.Name = partition.GetPropertyValue("Name") == null ? "" : (string)partition.GetPropertyValue("Name");
                            dp.Size = partition.GetPropertyValue("Size") == null ? "" : ((ulong)partition.GetPropertyValue("Size")).ToString();
                            // A null BootPartition is read as not bootable.
                            dp.IsBoot = partition.GetPropertyValue("BootPartition") == null ? false : (bool)partition.GetPropertyValue("BootPartition");


                            // Logical-disk lookup failures are logged, but the partition is still
                            // added with whatever Filesystem, Mountpoint and Uuid it has so far.
                            try
                            {
                                if (partition.GetRelated("Win32_LogicalDisk") != null)
                                {
                                    // When a partition maps to several logical disks, each pass
                                    // overwrites the same fields, so the last one enumerated wins.
                                    foreach (var disk in partition.GetRelated("Win32_LogicalDisk"))
                                    {
                                        try
                                        {
                                            dp.Filesystem = disk.GetPropertyValue("FileSystem") == null ? "" : (string)disk.GetPropertyValue("FileSystem");
                                            dp.Mountpoint = disk.GetPropertyValue("Name") == null ? "" : (string)disk.GetPropertyValue("Name");
                                            dp.Uuid = disk.GetPropertyValue("VolumeSerialNumber") == null ? "" : (string)disk.GetPropertyValue("VolumeSerialNumber");
                                        }
                                        catch (Exception ex)
                                        {
                                            _log.LogException(ex, string.Empty);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.LogException(ex, string.Empty);
                            }
                            // The list is created on the first partition.
                            if (dh.Partitions == null)
                            {
                                dh.Partitions = new DriveInfoPartitions();
                            }
                            dh.Partitions.Add(dp);
                        }
                        res.Add(dh);
                    }
                }
                catch (Exception ex)
                {
                    _log.LogException(ex, string.Empty);
                }
            }
        }
        catch (Exception ex)
        {
            // A failure of the class lookup or of the enumeration ends the scan; drives already
            // added are still returned.
            _log.LogException(ex, string.Empty);
        }
        return res;
    }

    /// <summary>
    /// Takes the name of the hard disk and begins a full format
    /// </summary>
    /// <param name="letter"></param>
    public void FormatDisk(string letter, CancellationToken token)
    {
        // -1 means no disk matched. WMI indices are unsigned, so any match makes this value
        // non-negative.
        long diskIndex = -1;
        // When true, the diskpart script converts the disk to GPT; only the size check below sets
        // it.
        bool returnResult = false;
        try
        {
            // Получаем индекс нужного диска
            var dsk = new ManagementClass("Win32_Diskdrive");
            foreach (var drive in dsk.GetInstances())
            {
                try
                {
                    // Cancelling before a match leaves diskIndex at -1, so the method throws below
                    // instead of returning.
                    if (token.IsCancellationRequested)
                        break;

                    // The argument is compared with each disk's WMI Name, and both Name and Index
                    // must be present. The loop does not break on a match, so when names repeat
                    // the last disk wins.
                    if (drive.GetPropertyValue("Name") != null && drive.GetPropertyValue("Index") != null && letter == (string)drive.GetPropertyValue("Name"))
                    {
                        diskIndex = (uint)drive.GetPropertyValue("Index");
                        // Проверяем размер диска (если <2Гб то возвращаем)
                        try
                        {
                            ulong diskSizeInBytes = 0;
                            ulong diskSizeInGB = 0;
                            // Получаем размер диска в байтах
                            diskSizeInBytes = (ulong)drive.GetPropertyValue("Size");

                            // Переводим в гигабайты
                            if (diskSizeInBytes > 0)
                            {
                                // Integer division truncates to whole GiB: 2,147,483,648 bytes
                                // gives 2, while 2,000,000,000 bytes gives 1, so the 1.9 test that
                                // follows passes only from 2 GiB up. GPT also requires an OS major
                                // version above 5 and a 64-bit OS.
                                diskSizeInGB = diskSizeInBytes / 1024 / 1024 / 1024;
                            }
                            
                            // Если диск больше 2 гб и система x64, то конвертируем в GPT
                            if (diskSizeInGB > 1.9 && System.Environment.OSVersion.Version.Major > 5 && System.Environment.Is64BitOperatingSystem)
                                returnResult = true;

                        }
                        catch (Exception ex)
                        {
                            // If the size read fails, returnResult stays false, and the disk is
                            // still formatted, only without GPT conversion.
                            _log.LogException(ex, "Disk Size - давай досвиданья");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.LogException(ex, string.Empty);
                }
            }

            // Reached when no disk matched or cancellation came first; the outer catch wraps this
            // plain Exception into HardwareDiskDriveFormatException.
            if (diskIndex < 0)
                throw new Exception("Не могу получить индекс диска.");

            // Last cancellation point: after diskpart starts, the token is not checked again.
            if (token.IsCancellationRequested)
                return;

            // Формируем и запускаем скрипт партиционирования для diskpart.exe
            using (var p = new Process())
            {
                // Run diskpart
                p.StartInfo.FileName = "diskpart.exe";
                // Shell execute must be off for the streams to be redirected.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.Verb = "runas";
                p.Start();
                // Output and error are read asynchronously so that full pipe buffers cannot stall
                // diskpart; no handlers are attached, so the text is dropped.
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();

                // Write commands to diskpart
                using (var sw = p.StandardInput)
                {
                    sw.AutoFlush = true;
                    // The order matters: select the disk, bring it online, erase it, optionally
                    // convert it to GPT, create one primary partition, quick-format it as NTFS and
                    // assign a letter. The exit command ends the session so that WaitForExit can
                    // return.
                    sw.WriteLine("select disk={0}", diskIndex);
                    sw.WriteLine("online disk");
                    sw.WriteLine("clean");

                    if (returnResult)
                        sw.WriteLine("convert gpt");

                    sw.WriteLine("create partition primary");
                    sw.WriteLine("format fs=ntfs quick");
                    sw.WriteLine("assign");
                    sw.WriteLine("exit");
                }

                // Wait for exit
                if (!p.WaitForExit(60000)) // 60 sec
                {
                    // On timeout the process is killed and given another 60 seconds before the
                    // failure is reported.
                    p.Kill();
                    p.WaitForExit(60000); // 60 sec
                    throw new HardwareDiskDriveFormatException("Не дождались завершения процесса форматирования диска");
                }

                // Check exit code
                if (p.ExitCode != 0)
                    throw new HardwareDiskDriveFormatException(string.Format("Процесс форматирования диска завершился с ошибкой, код: {0}", p.ExitCode));
            }
        }
        catch (HardwareDiskDriveFormatException)
        {
            // This class's own format exceptions pass through unchanged; any other exception is
            // wrapped with the disk argument in its message.
            throw;
        }
        catch (Exception ex)
        {
            throw new HardwareDiskDriveFormatException(string.Format("Не удалось отформатировать диск: {0}", letter), ex);
        }
    }

    public DriveHardwareSmartInfo GetSmartInfo(string physicalDriveName)
    {
        // Each call makes a new runner pointing at smartctl.exe in the application folder, and
        // parsing of the named drive is left to it.
        var parser = new SmartctlRunner(Path.Combine(AppPaths.GetCurrentAppFolder(), "smartctl.exe"));
        return parser.Parse(physicalDriveName);
    }

    public void Reset()
    {

    }
}
