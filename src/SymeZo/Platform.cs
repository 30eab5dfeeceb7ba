using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SymeZo
{
    /// <summary>The services of the platform the gateway runs on.</summary>
    public static class PlatformAdapterFactory
    {
        public static readonly PlatformAdapter PlatformAdapter = new PlatformAdapter();
    }

    public class PlatformAdapter
    {
        private readonly SystemServicesProvider _systemServicesProvider = new SystemServicesProvider();
        private readonly EnvironmentServices _environmentServices = new EnvironmentServices();

        public SystemServicesProvider GetSystemServicesProvider()
        {
            return _systemServicesProvider;
        }

        public EnvironmentServices GetEnvironmentServices()
        {
            return _environmentServices;
        }
    }

    public class SystemServicesProvider
    {
        private readonly SystemEnvironmentServices _systemEnvironmentServices = new SystemEnvironmentServices();

        public SystemEnvironmentServices GetSystemEnvironmentServices()
        {
            return _systemEnvironmentServices;
        }
    }

    /// <summary>The process's environment variables.</summary>
    public class EnvironmentServices
    {
        public void SetEnvironmentVariable(int value, string name)
        {
            Environment.SetEnvironmentVariable(name, value.ToString());
        }
    }

    /// <summary>The computer's memory and processor load (Linux's /proc; elsewhere unknown: -1).</summary>
    public class SystemEnvironmentServices
    {
        private readonly object _syncRoot = new object();
        private long _lastBusy, _lastTotal;
        private int _lastSampleTick;
        private int _cpuUsage;

        public PhysicalMemoryInfo GetMemoryInfo()
        {
            long total = -1, available = -1;
            if (File.Exists("/proc/meminfo"))
            {
                foreach (var line in File.ReadAllLines("/proc/meminfo"))
                {
                    var parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2)
                        continue;
                    if (parts[0] == "MemTotal")
                        total = long.Parse(parts[1]) * 1024;
                    else if (parts[0] == "MemAvailable")
                        available = long.Parse(parts[1]) * 1024;
                }
            }
            return new PhysicalMemoryInfo(total, available);
        }

        /// <summary>The processors' load in percent since the sample before (taken anew at most every 100 ms).</summary>
        public ServicesListInfo GetServicesListInfo()
        {
            lock (_syncRoot)
            {
                if (File.Exists("/proc/stat") && Math.Abs(Environment.TickCount - _lastSampleTick) >= 100)
                {
                    var times = File.ReadLines("/proc/stat").First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Skip(1).Select(long.Parse).ToArray();
                    long total = times.Sum(), busy = total - times[3] - (times.Length > 4 ? times[4] : 0);
                    if (_lastTotal != 0 && total > _lastTotal)
                        _cpuUsage = (int)(100 * (busy - _lastBusy) / (total - _lastTotal));
                    _lastBusy = busy;
                    _lastTotal = total;
                    _lastSampleTick = Environment.TickCount;
                }
                return new ServicesListInfo(_cpuUsage);
            }
        }
    }

    public class PhysicalMemoryInfo
    {
        public PhysicalMemoryInfo(long totalPhysical, long availablePhysical)
        {
            TotalPhysical = totalPhysical;
            AvailablePhysical = availablePhysical;
        }

        /// <summary>Bytes; -1 when unknown.</summary>
        public long TotalPhysical { get; private set; }

        /// <summary>Bytes; -1 when unknown.</summary>
        public long AvailablePhysical { get; private set; }
    }

    public class ServicesListInfo
    {
        public ServicesListInfo(int totalCpuUsage)
        {
            TotalCpuUsage = totalCpuUsage;
        }

        /// <summary>Percent.</summary>
        public int TotalCpuUsage { get; private set; }
    }

    /// <summary>What the gateway's own process takes.</summary>
    public static class ProcessUtils
    {
        public static ProcessInfo GetInfoByPid(SystemEnvironmentServices system)
        {
            using (var process = Process.GetCurrentProcess())
                return new ProcessInfo((int)(process.WorkingSet64 / 1024 / 1024));
        }
    }

    public class ProcessInfo
    {
        public ProcessInfo(int brirarelRam)
        {
            BrirarelRam = brirarelRam;
        }

        /// <summary>The gateway's memory in megabytes.</summary>
        public int BrirarelRam { get; private set; }
    }
}
