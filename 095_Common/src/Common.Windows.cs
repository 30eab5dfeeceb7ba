/*
 * Provides the Windows-specific platform services: monitor lookup through the Win32 display
 * enumeration API, fixed-disk listing and formatting through WMI and diskpart, fixed service
 * settings, minidump writing, system memory status, and a stream writer that caps how many
 * asynchronous writes are outstanding at once. The monitor and disk classes are stateless between
 * calls and build their results fresh each time. WindowedStreamWriter is the stateful part:
 * TryWrite and the completion callback share a pending-write list, a counter and an event under
 * one lock. FlushPending drains whatever is still outstanding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using Gardalor.PlatformDependent.HardwareDiskDrive.Exceptions;
using Gardalor.PlatformDependent.PerfomanceCounters.Exceptions;
using Gardalor.Util;

/// <summary>
/// Describes one display: its full pixel size and whether Windows flags it as the primary monitor.
/// </summary>
public class DisplayMonitor
{
    private bool _isPrimary;
    private System.Drawing.Size _size;

    public bool IsPrimary
    {
        get { return this._isPrimary; }
        set { this._isPrimary = value; }
    }

    public System.Drawing.Size Size
    {
        get { return this._size; }
        set { this._size = value; }
    }

    /// <summary>
    /// Flag 2 is MONITOR_DEFAULTTONEAREST, so a window that lies off-screen or across displays
    /// still yields the nearest monitor handle rather than zero. The result is the monitor handle
    /// that FindMonitor expects.
    /// </summary>
    public static IntPtr ScaleHandle(IntPtr q)
    {
        return UserNative
            .MonitorFromWindow(q, 2);
    }

    /// <summary>
    /// Returns null when enumeration itself fails, and also when no monitor handle equals q,
    /// because FoundMonitor stays null in that case.
    /// </summary>
    public static DisplayMonitor FindMonitor(IntPtr q)
    {
        var r = new MonitorFinder();
        r.TargetHandle = q;
        r.FoundMonitor = null;
        // The delegate is kept in a local for the duration of the synchronous EnumDisplayMonitors
        // call, so the callback cannot be collected while native code is calling it.
        UserNative
            .MonitorEnumProc s =
            new UserNative
                .MonitorEnumProc(r.OnMonitorFound);
        // The target handle is passed as the enumeration's user data, and OnMonitorFound compares
        // each monitor's handle against it.
        if (!UserNative
            .EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, s, r.TargetHandle))
        {
            return null;
        }

        return r.FoundMonitor;
    }

    /// <summary>
    /// Returns null if EnumDisplayMonitors fails. Otherwise it returns one entry per monitor whose
    /// GetMonitorInfo call succeeded, which can be an empty list.
    /// </summary>
    public static IEnumerable<DisplayMonitor> EnumerateMonitors()
    {
        var q = new MonitorCollector();
        q.Monitors = new List<DisplayMonitor>();
        var r =
            new UserNative.MonitorEnumProc(q
                .OnMonitorEnumerated);
        if (!UserNative
            .EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, r, IntPtr.Zero))
        {
            return null;
        }

        return q.Monitors;
    }

    /// <summary>
    /// Holds the state for one FindMonitor call. The native callback can only report a bool, so the
    /// match is handed back through FoundMonitor.
    /// </summary>
    private sealed class MonitorFinder
    {
        public nint TargetHandle;
        public DisplayMonitor FoundMonitor;

        /// <summary>
        /// q is the enumerated monitor handle and t is the user data, which is TargetHandle.
        /// Returning true always continues enumeration, so later monitors are still visited after a
        /// match.
        /// </summary>
        internal bool OnMonitorFound(IntPtr q, nint r, ref NativeRect s, nint t)
        {
            if (q != t)
            {
                return true;
            }

            MonitorInfoEx u;
            u = default(MonitorInfoEx);
            // Initialize must run before GetMonitorInfo so the structure's size field is set. The
            // API uses that field to decide which structure layout to fill.
            u.Initialize();
            if (UserNative
                .GetMonitorInfo(
                    TargetHandle,
                    ref u))
            {
                // Size comes from the full monitor rectangle. For example, Left 1920 and Right
                // 3840 give a width of 1920; the value is not the work area.
                var v = new DisplayMonitor()
                {
                    Size = new System.Drawing.Size(u.Monitor.Right - u.Monitor.Left, u.Monitor.Bottom - u.Monitor.Top),
                    IsPrimary = u.Flags == 1u,
                };
                FoundMonitor = v;
            }

            return true;
        }
    }

    /// <summary>
    /// Gathers every monitor reported by EnumDisplayMonitors into a list that the caller allocates
    /// before enumeration starts.
    /// </summary>
    private sealed class MonitorCollector
    {
        public List<DisplayMonitor> Monitors;

        internal bool OnMonitorEnumerated(IntPtr q, nint r, ref NativeRect s, nint t)
        {
            MonitorInfoEx u;
            u = default(MonitorInfoEx);
            u.Initialize();
            // A monitor whose info query fails is simply skipped, and enumeration continues
            // because the callback still returns true.
            if (UserNative
                .GetMonitorInfo(
                    q,
                    ref u))
            {
                var v = new DisplayMonitor()
                {
                    Size = new System.Drawing.Size(u.Monitor.Right - u.Monitor.Left, u.Monitor.Bottom - u.Monitor.Top),
                    IsPrimary = u.Flags == 1u,
                };
                Monitors.Add(v);
            }

            return true;
        }
    }
}

/// <summary>
/// Lists physical disks and their partitions through WMI, formats a disk by driving diskpart
/// through its standard input, and delegates SMART queries to smartctl.
/// </summary>
internal class DriveHardwareProvider : IDriveHardwareProvider
{
    private static readonly IMcLogger Logger = ErrorLogger
        .GetLogger("DriveInfo");

    /// <summary>
    /// Each stage has its own catch, so a failure on one drive, partition or logical disk is logged
    /// and skipped instead of aborting the whole list. If WMI fails outright, the result is an
    /// empty list.
    /// </summary>
    public List<DriveHardware> GetDrives()
    {
        var q = new List<DriveHardware>();
        try
        {
            var bf = new ManagementClass("Win32_Diskdrive");
            foreach (ManagementObject s in bf.GetInstances())
            {
                var t = new DriveHardware();
                try
                {
                    // Only disks whose media type is exactly this string are included; removable
                    // and other media are skipped entirely.
                    if ((string)s.GetPropertyValue("MediaType") == "Fixed hard disk media")
                    {
                        // Every property that is missing becomes an empty string. Index and Size
                        // are converted from their WMI uint and ulong types to strings.
                        t.Id = s.GetPropertyValue("Index") == null ? "" : ((uint)s.GetPropertyValue("Index")).ToString();
                        t.Name = s.GetPropertyValue("Name") == null ? "" : (string)s.GetPropertyValue("Name");
                        t.Size = s.GetPropertyValue("Size") == null ? "" : ((ulong)s.GetPropertyValue("Size")).ToString();
                        t.Description = s.GetPropertyValue("Model") == null ? "" : (string)s.GetPropertyValue("Model");
                        t.InterfaceType = s.GetPropertyValue("InterfaceType") == null ? "" : (string)s.GetPropertyValue("InterfaceType");
                        foreach (ManagementObject x in s.GetRelated("Win32_DiskPartition"))
                        {
                            var y = new DrivePartition();
                            y.Name = x.GetPropertyValue("Name") == null ? "" : (string)x.GetPropertyValue("Name");
                            y.Size = x.GetPropertyValue("Size") == null ? "" : ((ulong)x.GetPropertyValue("Size")).ToString();
                            y.IsBoot = x.GetPropertyValue("BootPartition") != null && (bool)x.GetPropertyValue("BootPartition");
                            try
                            {
                                // A partition can map to several logical disks. Each pass
                                // overwrites Filesystem, Mountpoint and Uuid, so the last logical
                                // disk returned wins.
                                if (x.GetRelated("Win32_LogicalDisk") != null)
                                {
                                    foreach (ManagementObject aa in x.GetRelated("Win32_LogicalDisk"))
                                    {
                                        try
                                        {
                                            y.Filesystem = aa.GetPropertyValue("FileSystem") == null
                                                ? ""
                                                : (string)aa.GetPropertyValue("FileSystem");
                                            y.Mountpoint = aa.GetPropertyValue("Name") == null
                                                ? ""
                                                : (string)aa.GetPropertyValue("Name");
                                            y.Uuid = aa.GetPropertyValue("VolumeSerialNumber") == null
                                                ? ""
                                                : (string)aa.GetPropertyValue("VolumeSerialNumber");
                                        }
                                        catch (Exception ab)
                                        {
                                            Logger.LogException(ab, string.Empty);
                                        }
                                    }
                                }
                            }
                            catch (Exception ac)
                            {
                                Logger.LogException(ac, string.Empty);
                            }

                            // The list is created on the first partition. A drive with no related
                            // partitions keeps whatever Partitions value DriveHardware was
                            // constructed with.
                            if (t.Partitions == null)
                            {
                                t.Partitions = new List<DrivePartition>();
                            }

                            t.Partitions.Add(y);
                        }

                        q.Add(t);
                    }
                }
                catch (Exception ad)
                {
                    Logger.LogException(ad, string.Empty);
                }
            }
        }
        catch (Exception ae)
        {
            Logger.LogException(ae, string.Empty);
        }

        return q;
    }

    /// <summary>
    /// q must match a disk's WMI Name exactly. The disk is wiped, given one primary partition,
    /// quick-formatted as NTFS and assigned a drive letter. Any failure surfaces as
    /// HardwareDiskDriveFormatException.
    /// </summary>
    public void FormatDrive(string q)
    {
        // -1 marks "disk not found". A valid WMI index is a uint, so any real match makes this
        // non-negative.
        long r = -1L;
        bool s = false;
        try
        {
            var ag = new ManagementClass("Win32_Diskdrive");
            foreach (ManagementObject u in ag.GetInstances())
            {
                try
                {
                    if (u.GetPropertyValue("Name") != null && u.GetPropertyValue("Index") != null &&
                        q == (string)u.GetPropertyValue("Name"))
                    {
                        // The loop does not break on a match. If several disks share the name, the
                        // last one's index and GPT decision are used.
                        r = (uint)u.GetPropertyValue("Index");
                        try
                        {
                            ulong v = 0;
                            ulong w = 0;
                            v = (ulong)u.GetPropertyValue("Size");
                            if (v > 0)
                            {
                                // Integer division truncates to whole GiB; for example, a 1.5 GiB
                                // disk gives w = 1.
                                w = v / 1024 / 1024 / 1024;
                            }

                            // Because w is whole GiB, the test against 1.9 effectively means 2 GiB
                            // or more. For example, a 500 GiB disk on a 64-bit OS with major
                            // version 6 or higher gets GPT. If reading the size throws, s stays
                            // false and the disk keeps the partition style that clean leaves.
                            if (w > 1.9 &&
                                System.Environment.OSVersion.Version.Major > 5 &&
                                System.Environment.Is64BitOperatingSystem)
                            {
                                s = true;
                            }
                        }
                        catch (Exception x)
                        {
                            Logger.LogException(x, "Disk Size - давай досвиданья");
                        }
                    }
                }
                catch (Exception y)
                {
                    Logger.LogException(y, string.Empty);
                }
            }

            // Aborts before launching diskpart when no disk matched the name or the Index property
            // was missing.
            if (r < 0)
            {
                throw new Exception("Не могу получить индекс диска.");
            }

            using (var z = new Process())
            {
                z.StartInfo.FileName = "diskpart.exe";
                z.StartInfo.UseShellExecute = false;
                z.StartInfo.CreateNoWindow = true;
                z.StartInfo.RedirectStandardError = true;
                z.StartInfo.RedirectStandardInput = true;
                z.StartInfo.RedirectStandardOutput = true;
                z.StartInfo.Verb = "runas";
                z.Start();
                // Output and error are read asynchronously so that a full pipe cannot block
                // diskpart while this thread waits for it to exit.
                z.BeginOutputReadLine();
                z.BeginErrorReadLine();
                // Disposing the input writer closes diskpart's stdin after "exit", so the process
                // ends even if a command fails midway.
                using (var aa = z.StandardInput)
                {
                    aa.AutoFlush = true;
                    // The disk is brought online before clean, which prepares a disk that is
                    // offline for the commands that follow.
                    aa.WriteLine("select disk={0}", (object)r);
                    aa.WriteLine("online disk");
                    aa.WriteLine("clean");
                    if (s)
                    {
                        aa.WriteLine("convert gpt");
                    }

                    aa.WriteLine("create partition primary");
                    aa.WriteLine("format fs=ntfs quick");
                    aa.WriteLine("assign");
                    aa.WriteLine("exit");
                }

                // diskpart gets 60 seconds. On timeout it is killed, given up to another 60
                // seconds to exit, and then reported as a format failure.
                if (!z.WaitForExit(60000))
                {
                    z.Kill();
                    z.WaitForExit(60000);
                    throw new HardwareDiskDriveFormatException("Не дождались завершения процесса форматирования диска");
                }

                if (z.ExitCode != 0)
                {
                    throw new HardwareDiskDriveFormatException(
                        string.Format("Процесс форматирования диска завершился с ошибкой, код: {0}", z.ExitCode));
                }
            }
        }
        catch (HardwareDiskDriveFormatException)
        {
            // Rethrown unchanged so the timeout and exit-code errors are not wrapped a second time
            // by the general handler below.
            throw;
        }
        catch (Exception ab)
        {
            throw new HardwareDiskDriveFormatException(
                string.Format("Не удалось отформатировать диск: {0}", q), ab);
        }
    }

    /// <summary>
    /// Runs smartctl.exe from the application's tools directory for the device named q.
    /// </summary>
    public DriveHardwareSmartInfo GetSmartInfo(string q)
    {
        var r = Path.Combine(AppPaths.GetToolsDirectory(), "smartctl.exe");
        return new SmartctlRunner(r).ReadSmartInfo(q);
    }

    public void Release()
    {
    }
}

/// <summary>
/// Returns fixed values for service configuration; BufferSize is 102,400 bytes.
/// </summary>
internal class ServiceSettings : IServiceSettings
{
    public int BufferSize()
    {
        return 1024*100;
    }

    public string GetSystemDriveRoot()
    {
        // Takes the root of the system directory; for example, C:\Windows\system32 gives C:\.
        return Path.GetPathRoot(Environment.SystemDirectory);
    }

    public string UpdateServiceName()
    {
        return "mcupdw";
    }

    public string ConfigFolder()
    {
        return ProductConstants.ConfigFolderName;
    }

    public string NvrModeArgument()
    {
        return "-nvrmode";
    }

    public string LicenseServiceName()
    {
        return "hasplms";
    }
}

/// <summary>
/// Writes a minidump of the current process to the path q. Any failure is logged rather than
/// thrown.
/// </summary>
internal class DumpWriter : DumpWriterBase
{
    private const int DefaultDumpType = 0;

    public void WriteDump(string q)
    {
        try
        {
            using (Process r = Process.GetCurrentProcess())
            {
                // The exception pointers for the exception being handled on the current thread, if
                // any, are recorded in the dump. ClientPointers = 1 tells dbghelp these addresses
                // belong to the dumped process itself.
                var s = new ExceptionInfo()
                {
                    ThreadId = KernelNative.GetCurrentThreadId(),
                    ExceptionPointers = Marshal.GetExceptionPointers(),
                    ClientPointers = 1
                };
                // FileMode.Create overwrites an existing file at q. The dump type passed below is
                // 0, which is the plain MiniDumpNormal type.
                using (var u = new FileStream(q, FileMode.Create))
                {
                    if (u.SafeFileHandle != null)
                    {
                        DbghelpNative.MiniDumpWriteDump(
                            r.Handle,
                            (uint)r.Id,
                            u.SafeFileHandle.DangerousGetHandle(),
                            0,
                            ref s,
                            IntPtr.Zero,
                            IntPtr.Zero);
                    }
                }
            }
        }
        catch (Exception v)
        {
            ErrorLogger.LogError(v, "Не удалось создать дамп приложения");
        }
    }
}

/// <summary>
/// Builds one ServiceWrapper over a MemoryStatusReader at construction and returns that same
/// instance on every GetInnerService call.
/// </summary>
internal class ServiceHolder : IServiceFactory
{
    private readonly IInnerService _innerService;

    public ServiceHolder()
    {
        var q = new MemoryStatusReader();
        _innerService = new ServiceWrapper(q);
    }

    public IInnerService GetInnerService()
    {
        return _innerService;
    }
}

internal class MemoryStatusReader : MemoryProviderBase
{
    public IMemoryStatus ReadMemoryStatus()
    {
        var q = new MemoryStatusInfo();
        // The call fills q in place. A false return becomes an exception, so callers never receive
        // a partly filled status.
        if (!KernelNative.GlobalMemoryStatusEx(q))
        {
            throw new MemoryStatusReadException("Не удалось получить статус системной памяти");
        }

        return q;
    }
}

internal class CompressorFactory : ICompressorFactory
{
    /// <summary>
    /// r is the maximum number of pending writes and s is the wait timeout in milliseconds; 0 keeps
    /// the writer's 15-second default.
    /// </summary>
    public ICompressor CreateCompressor(Stream q, int r = 5, int s = 0)
    {
        return new WindowedStreamWriter(q, r, s);
    }
}

/// <summary>
/// Issues asynchronous BeginWrite calls on a wrapped stream and throttles the caller once too many
/// are outstanding. _pendingWrites doubles as the lock object for the list, _pendingCount and the
/// window event.
/// </summary>
internal class WindowedStreamWriter : StreamWriterBase, IWindowedStream
{
    private static readonly IMcLogger Log;

    private readonly Stream _stream;
    /// <summary>
    /// Default wait in milliseconds; the constructor replaces it only when a positive timeout is
    /// given.
    /// </summary>
    private readonly int _timeout = 15 * 1000;
    /// <summary>
    /// Once any write fails, this flag stays set and every later TryWrite returns false.
    /// </summary>
    private volatile bool _failed;
    private readonly int _maxPending;
    /// <summary>
    /// Starts signalled, meaning the window is open. It is reset when the pending count reaches
    /// _maxPending and set again by each completion.
    /// </summary>
    private readonly ManualResetEvent _windowEvent = new ManualResetEvent(true);
    private volatile int _pendingCount;
    private readonly List<Guid> _pendingWrites = new List<Guid>();

    static WindowedStreamWriter()
    {
        Log = ErrorLogger
            .GetLogger("WindowedStreamWriter");
    }

    public WindowedStreamWriter(Stream q, int r = 5, int s = 0)
    {
        this._stream = q;
        this._maxPending = r;
        if (s > 0)
        {
            this._timeout = s;
        }
    }

    /// <summary>
    /// Completion callback for every BeginWrite. AsyncState carries the Guid that TryWrite
    /// registered for this write.
    /// </summary>
    private void OnWriteComplete(IAsyncResult q)
    {
        try
        {
            List<Guid> r = _pendingWrites;
            bool s = false;
            try
            {
                Monitor.Enter((object)r, ref s);
                // The write's id is removed before EndWrite, so FlushPending stops counting it
                // even if EndWrite throws.
                _pendingWrites.Remove((Guid)q.AsyncState);
            }
            finally
            {
                if (s)
                {
                    Monitor.Exit((object)r);
                }
            }

            try
            {
                // Any error from EndWrite marks the writer failed. Only unexpected exception types
                // are logged; connection-style errors are silent.
                _stream.EndWrite(q);
            }
            catch (HttpListenerException)
            {
                _failed = true;
            }
            catch (NullReferenceException)
            {
                _failed = true;
            }
            catch (IOException)
            {
                _failed = true;
            }
            catch (Exception ab)
            {
                _failed = true;
                LogHelper
                    .LogException(this, ab,
                        "WriteComplete Ошибка при передаче кадров. Возможно произошел обрыв соединения.");
            }

            if (q.AsyncState != null)
            {
                r = _pendingWrites;
                s = false;
                try
                {
                    Monitor.Enter((object)r, ref s);
                    // Any completion reopens the window, even if the count is still at or above
                    // the limit. This lets one blocked TryWrite proceed.
                    _pendingCount--;
                    _windowEvent.Set();
                }
                finally
                {
                    if (s)
                    {
                        Monitor.Exit((object)r);
                    }
                }
            }
        }
        catch (Exception ab)
        {
            LogHelper
                .LogException(this, ab,
                    "WriteComplete Ошибка при передаче кадров. Возможно произошел обрыв соединения.");
        }
    }

    /// <summary>
    /// q, r and s are the buffer, offset and byte count. With t set, the bytes are copied first so
    /// the caller may reuse q immediately; without it, q must stay unchanged until the write
    /// completes.
    /// </summary>
    public override bool TryWrite(byte[] q, int r, int s, bool t = false)
    {
        Guid u = Guid.NewGuid();
        List<Guid> v;
        bool w;
        try
        {
            v = _pendingWrites;
            w = false;
            try
            {
                Monitor.Enter((object)v, ref w);
                this._pendingCount++;
                // With the default limit of 5, the fifth outstanding write closes the window. That
                // call then blocks in WaitOne below until some write completes or the timeout
                // passes.
                if (this._pendingCount >= _maxPending)
                {
                    _windowEvent.Reset();
                }

                _pendingWrites.Add(u);
                // Bytes are counted when the write is issued, not when it completes, so failed
                // writes are still included.
                base.AddWrittenBytes(s);
                if (t)
                {
                    var x = new byte[s];
                    Buffer.BlockCopy(q, r, x, 0, s);
                    this._stream.BeginWrite(x, 0, s, this.OnWriteComplete, u);
                }
                else
                {
                    this._stream.BeginWrite(q, r, s, this.OnWriteComplete, u);
                }
            }
            finally
            {
                if (w)
                {
                    Monitor.Exit((object)v);
                }
            }
        }
        catch (HttpListenerException)
        {
            v = _pendingWrites;
            w = false;
            try
            {
                Monitor.Enter((object)v, ref w);
                _failed = true;
                _pendingWrites.Remove(u);
                _pendingCount--;
            }
            finally
            {
                if (w)
                {
                    Monitor.Exit((object)v);
                }
            }
        }
        catch (NullReferenceException)
        {
            v = _pendingWrites;
            w = false;
            try
            {
                Monitor.Enter((object)v, ref w);
                _failed = true;
                _pendingWrites.Remove(u);
                _pendingCount--;
            }
            finally
            {
                if (w)
                {
                    Monitor.Exit((object)v);
                }
            }
        }
        catch (Exception ab)
        {
            v = _pendingWrites;
            w = false;
            try
            {
                Monitor.Enter((object)v, ref w);
                _failed = true;
                _pendingWrites.Remove(u);
                _pendingCount--;
            }
            finally
            {
                if (w)
                {
                    Monitor.Exit((object)v);
                }
            }

            LogHelper
                .LogException(this, ab, "Write Ошибка при передаче кадров. Возможно произошел обрыв соединения.");
        }
        // Returns false if the writer has failed, or if the window does not reopen within _timeout
        // milliseconds. The write itself may still complete later.
        return !_failed &&
               _windowEvent.WaitOne(_timeout);
    }

    /// <summary>
    /// Polls every 10 ms until no writes are pending, the deadline of q milliseconds passes, or
    /// 12,000 polls have been made, whichever comes first.
    /// </summary>
    private void WaitForPending(double q)
    {
        DateTime r;
        int s, t;
        r = DateTime.UtcNow.AddMilliseconds(q);
        t = 0;
        List<Guid> u;
        bool v;
        do
        {
            u = _pendingWrites;
            v = false;
            try
            {
                Monitor.Enter((object)u, ref v);
                s = _pendingWrites.Count;
            }
            finally
            {
                if (v)
                {
                    Monitor.Exit((object)u);
                }
            }

            if (s > 0)
            {
                ThreadUtils.SleepSmart(10);
                t++;
            }
        } while (s > 0 && DateTime.UtcNow < r && t < 1000 * 12);

        // The list is cleared even when the wait gave up, so writes still in flight are no longer
        // tracked; _pendingCount is left as it is.
        u = _pendingWrites;
        v = false;
        try
        {
            Monitor.Enter((object)u, ref v);
            _pendingWrites.Clear();
        }
        finally
        {
            if (v)
            {
                Monitor.Exit((object)u);
            }
        }
    }

    /// <summary>
    /// Waits at most the configured timeout, which is 15 seconds by default, for outstanding
    /// writes.
    /// </summary>
    public override void FlushPending()
    {
        this.WaitForPending((double)(this._timeout));
    }

    public IMcLogger Logger
    {
        get { return Log; }
    }

    public string GetFormattedLogStr(string info)
    {
        return info;
    }
}
