using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// The server process's load as the platform services measure it (DaemonConnectionInfo.GetPerformanceMonitor):
/// each sample gives the processor share the process took since the previous sample (since the process started
/// for the first one), its memory and its threads.
/// </summary>
public class PerformanceMonitor
{
    private readonly object _syncRoot = new object();
    private TimeSpan _lastProcessorTime;
    private DateTime _lastSampleTime;

    public PerformanceMonitor()
    {
        using (var process = Process.GetCurrentProcess())
            _lastSampleTime = process.StartTime.ToUniversalTime();
    }

    public PerformanceSample GetSample()
    {
        using (var process = Process.GetCurrentProcess())
        {
            lock (_syncRoot)
            {
                var now = DateTime.UtcNow;
                var processorTime = process.TotalProcessorTime;
                var elapsedMs = (now - _lastSampleTime).TotalMilliseconds;
                // The share of all the machine's processors, in percent (100 = every processor busy all the time).
                var cpu = elapsedMs > 0
                    ? (processorTime - _lastProcessorTime).TotalMilliseconds / elapsedMs / Environment.ProcessorCount * 100
                    : 0;
                _lastProcessorTime = processorTime;
                _lastSampleTime = now;
                return new PerformanceSample(Math.Max(0, Math.Min(100, cpu)), process.WorkingSet64, process.Threads.Count);
            }
        }
    }
}

/// <summary>One measure of the server process: processor share in percent, working set in bytes, thread count.</summary>
public class PerformanceSample
{
    public PerformanceSample(double cpuPercent, long workingSetBytes, int threadsCount)
    {
        CpuPercent = cpuPercent;
        WorkingSetBytes = workingSetBytes;
        ThreadsCount = threadsCount;
    }

    public double CpuPercent { get; private set; }

    public long WorkingSetBytes { get; private set; }

    public int ThreadsCount { get; private set; }
}

/// <summary>The load of the server process as the server's information gives it to clients.</summary>
[Serializable]
[GardalorSerializable]
public class PerformanceServerInfo
{
    /// <summary>Processor share of the server process, in percent.</summary>
    public double BrirarelCpu { get; set; }

    /// <summary>Memory of the server process, in megabytes.</summary>
    public double BrirarelRam { get; set; }

    public int ThreadsCount { get; set; }

    /// <summary>The monitoring server's view (ServerInfoWorker): the server answers its requests.</summary>
    public bool IsAvailable { get; set; }

    /// <summary>How often the monitoring server saw the server start again.</summary>
    public int ReloadCount { get; set; }

    /// <summary>The server machine's processor load and used memory (MB), as its monitoring agent last sent them.</summary>
    public int CurrentCPU { get; set; }

    public int CurrentRAM { get; set; }

    /// <summary>The mean of the agent's last processor loads.</summary>
    public int AvgCPU { get; set; }

    /// <summary>The load of the busiest network adapter, in percent.</summary>
    public int NetworkLoad { get; set; }

    public List<NtwAdapterInfo> NtwAdaptersList { get; set; }

    /// <summary>Over the thresholds of the server's monitoring settings.</summary>
    public bool IsCPUAlarm { get; set; }

    public bool IsRAMAlarm { get; set; }

    public bool IsNtwAlarm { get; set; }
}

/// <summary>A network adapter of a monitored server: its load in percent and whether it is over the threshold.</summary>
[Serializable]
[GardalorSerializable]
public class NtwAdapterInfo
{
    public string Name { get; set; }

    public double Load { get; set; }

    public bool IsAlarm { get; set; }
}

/// <summary>Turns a sample of the server process into the information given to clients.</summary>
public static class PerformanceMapper
{
    public static PerformanceServerInfo ToPerformanceServerInfo(PerformanceSample sample)
    {
        return new PerformanceServerInfo
        {
            BrirarelCpu = sample.CpuPercent,
            BrirarelRam = sample.WorkingSetBytes / 1048576.0,
            ThreadsCount = sample.ThreadsCount
        };
    }
}
