/*
 * Samples CPU, RAM and per-adapter network load on two timers and publishes each result to a
 * MonitoringState. A 60-second task rebuilds the performance counter lists and the per-adapter
 * value map from the Windows "Network Interface" category. A 300 ms task reads CPU and RAM,
 * refreshes the adapter values from those counters and hands a new ComputerInfo copy to the state.
 * Both tasks do nothing while the current config has monitoring disabled on the server, and both
 * hold the lock on _bytesCounters around the shared lists, so a rebuild and a sample never
 * interleave. Nothing runs until Start is called.
 */
using SylaFen.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Gardalor.Monitoring;
using Gardalor.Wmi;


class MonitoringCollector
{

    /// <summary>
    /// Receives a separate ComputerInfo object from each sample.
    /// </summary>
    readonly MonitoringState _state = null;

    readonly PeriodicTask _computerInfoTask = null;
    readonly PeriodicTask _networkListTask = null;

    readonly ConfigCache _configCache = null;

    readonly SystemSampler _sampler = null;

    /// <summary>
    /// Working object that each sample overwrites; only copies built from it are handed to _state.
    /// </summary>
    readonly ComputerInfo _computerInfo = new ComputerInfo();

    readonly int _computerInfoIntervalMs = 300;
    /// <summary>
    /// "Bytes Total/sec" counters, one per interface instance, rebuilt together with
    /// _bandwidthCounters. This list is also the lock that guards both counter lists, _adapterSpans
    /// and _computerInfo.Adapters.
    /// </summary>
    readonly List<System.Diagnostics.PerformanceCounter> _bytesCounters = new List<System.Diagnostics.PerformanceCounter>();
    readonly List<System.Diagnostics.PerformanceCounter> _bandwidthCounters = new List<System.Diagnostics.PerformanceCounter>(); // network bandwith counters
    /// <summary>
    /// Latest values per interface instance name; an entry is kept across a rebuild while its
    /// instance name still exists.
    /// </summary>
    readonly Dictionary<string, Span> _adapterSpans = new Dictionary<string, Span>();

    public MonitoringCollector(MonitoringState state, SamplerHost hostInfoAccessor, ConfigCache hostInstance)
    {
        this._sampler = hostInfoAccessor.GetWmi().CreateSystemSampler();
        // Sampling runs every _computerInfoIntervalMs milliseconds, and the adapter list is
        // rebuilt every 60 000 ms.
        this._computerInfoTask = new PeriodicTask(UpdateComputerInfoAsync, this._computerInfoIntervalMs);
        this._networkListTask = new PeriodicTask(UpdateNetworkListAsync, (int)TimeSpan.FromSeconds(60).TotalMilliseconds);
        this._state = state;
        this._configCache = hostInstance;
    }

    public void Start()
    {
        // Both periodic tasks are created by the constructor but run only once started here.
        this._computerInfoTask.StartAsync();
        this._networkListTask.StartAsync();
    }

    Task UpdateComputerInfoAsync()
    {
        // Task.Run moves the work to the thread pool, and the Safe wrapper logs any exception, so
        // none reaches PeriodicTask.
        return Task.Run(UpdateComputerInfoSafe);
    }

    Task UpdateNetworkListAsync()
    {
        return Task.Run(UpdateNetworkListSafe);
    }

    void UpdateNetworkList()
    {
        var conf = this._configCache.GetConfig();

        // When monitoring is disabled, the counters and values from the last rebuild stay as they
        // are.
        if (!ConfigCache.MonitoringEnableOnServer(conf))
        {
            return;
        }

        lock (this._bytesCounters)
        {
            // Old counters are disposed before the lists are cleared, so their handles are
            // released before new ones are opened.
            foreach (var oldCounter in this._bandwidthCounters)
            {
                oldCounter.Dispose();
            }
            this._bandwidthCounters.Clear();
            foreach (var oldCounter in this._bytesCounters)
            {
                oldCounter.Dispose();
            }
            this._bytesCounters.Clear();  
            
            // The copy is taken before Clear, so values for instance names that still exist can be
            // carried into the new map.
            var _saveLast = this._adapterSpans.ToDictionary(_ => _.Key, _ => _.Value);

            this._adapterSpans.Clear();

            System.Diagnostics.PerformanceCounterCategory test = new System.Diagnostics.PerformanceCounterCategory("Network Interface");
            // Instance names are read again on each rebuild, so adapters that appear or disappear
            // are picked up within 60 seconds.
            var interfaces = test.GetInstanceNames();

            foreach (var itf in interfaces)
            {
                if (itf == null)
                {
                    continue;
                }

                if (string.Equals(itf.ToLowerInvariant(), "lo"))
                {
                    continue;
                }

                var itfCounter = new System.Diagnostics.PerformanceCounter
                {
                    CategoryName = "Network Interface",
                    CounterName = "Current Bandwidth",
                    InstanceName = itf
                };

                this._bandwidthCounters.Add(itfCounter); 

                var speedCounter = new System.Diagnostics.PerformanceCounter
                {
                    CategoryName = "Network Interface",
                    CounterName = "Bytes Total/sec",
                    InstanceName = itf
                };

                // A rate counter returns 0 on its first read, so take that read here.
                speedCounter.NextValue();

                this._bytesCounters.Add(speedCounter);

                Span last;

                // An instance seen before keeps its last values until the next sample replaces
                // them.
                if (!_saveLast.TryGetValue(itf, out last))
                {
                    // A new instance starts with 800 * 1000 * 1000 as its first value and 0 as its
                    // second until SetNetworkList writes real readings.
                    last = new Span(800 * 1000 * 1000, 0);
                }

                // Add throws on a repeated instance name, which ends the rebuild with the lists
                // partly filled and is logged by UpdateNetworkListSafe.
                this._adapterSpans.Add(itf, last);
            }
        }
    }
    
    void UpdateComputerInfo()
    {
        var conf = this._configCache.GetConfig();

        if (!ConfigCache.MonitoringEnableOnServer(conf))
        {
            return;
        }

        var cpu = this._sampler.GetCpuRamSnapshot();

        this._computerInfo.Cpu = cpu.Cpu;

        var allocatedAsLong = cpu.TotalRamBytes;
        var availableAsLong = cpu.AvailableRamBytes;

        // Used RAM is total minus available: 8 589 934 592 total and 2 147 483 648 available give
        // 6 442 450 944 bytes, which is 6144 MB.
        var used = allocatedAsLong - availableAsLong;

        this._computerInfo.RamMb = used / 1024.0 / 1024.0;
        this._computerInfo.TotalRamMb = cpu.TotalRamBytes / 1024.0 / 1024.0;

        try
        {
            // A failure here is only logged, so CPU and RAM are still published together with the
            // previous adapter list.
            this.SetNetworkList();
        } catch(Exception ex)
        {
            ErrorLogger.LogException(ex, "Ошибка SetNetworkList.");
        }

        // The lock stops SetNetworkList from replacing Adapters during the copy, and ToList gives
        // the state its own list.
        lock (this._bytesCounters)
        {
            SylaFen.Json.ComputerInfo ci = new SylaFen.Json.ComputerInfo
            {
                TotalRamMb = this._computerInfo.TotalRamMb,
                Adapters = this._computerInfo.Adapters.ToList(),
                RamMb = this._computerInfo.RamMb,
                Cpu = this._computerInfo.Cpu
            };

            this._state.SetComputerInfo(ci);
        }
    }

    /// <summary>
    /// Pairs each bytes counter with the bandwidth counter of the same instance name and turns them
    /// into two rounded figures per adapter in _adapterSpans. It then rebuilds
    /// _computerInfo.Adapters from the whole map, which includes entries carried over from the last
    /// rebuild.
    /// </summary>
    void SetNetworkList()
    {
        lock (this._bytesCounters)
        {
            foreach (var cS in this._bytesCounters)
            {
                foreach (var cB in this._bandwidthCounters)
                {
                    if (cS.InstanceName == cB.InstanceName)
                    {
                        // bytesperSec holds the "Current Bandwidth" reading, which the fallback
                        // below may replace.
                        float bytesperSec = cB.NextValue();

                        if (bytesperSec <= 0)
                        {
                            // When the counter gives 0 or less, the speed of the NetworkInterface
                            // whose Id matches the instance name, ignoring case, is used instead.
                            // If that also fails, 800 * 1000 * 1000 is used.
                            try
                            {
                                var ni1 = NetworkInterface.GetAllNetworkInterfaces();
                                foreach (var ni in ni1)
                                {
                                    if (ni.Id != null && cB.InstanceName != null)
                                    {
                                        if (ni.Id.ToUpperInvariant() == cB.InstanceName.ToUpperInvariant())
                                        {
                                            bytesperSec = ni.Speed;
                                            break;
                                        }
                                    }
                                }

                                if (bytesperSec <= 0)
                                {
                                    bytesperSec = 800 * 1000 * 1000;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogger.LogException(ex, "Ошибка при обновлении NetworkList.");
                            }
                        }

                        // Bytes per second times 8, divided by 1024 twice. 1 310 720 bytes/s gives
                        // 10 485 760, then 10.0. The cast to long drops the fraction before the
                        // multiplication.
                        double sent = Math.Round(((long)cS.NextValue() * 8.0) / 1024 / 1024, 2);
                        // 100 000 000 gives 95.37, and the 800 * 1000 * 1000 default gives 762.94.
                        double total = Math.Round(bytesperSec / 1024.0 / 1024.0, 2);
                        // The indexer adds a key or replaces an existing one, so this never throws
                        // on a known instance.
                        this._adapterSpans[cS.InstanceName] = new Span(total, sent);
                    }
                }
            }

            this._computerInfo.Adapters = new List<NetworkAdapterInfo>();

            foreach (var kv in this._adapterSpans)
            {
                NetworkAdapterInfo ai = new NetworkAdapterInfo(kv.Key, kv.Value.Minimum, kv.Value.Maximum);
                this._computerInfo.Adapters.Add(ai);
            }
        }
    }

    /// <summary>
    /// Logs and swallows every exception, so a failed sample leaves the last published ComputerInfo
    /// in place.
    /// </summary>
    void UpdateComputerInfoSafe()
    {
        try
        {
            this.UpdateComputerInfo();
        }
        catch(Exception ex)
        {
            ErrorLogger.LogException(ex, "Непредвиденная ошибка при обновлении информации о компьютере.");
        }
    }

    /// <summary>
    /// Logs and swallows every exception from a rebuild, whether it fails before or during the
    /// rebuild.
    /// </summary>
    void UpdateNetworkListSafe()
    {
        try
        {
            this.UpdateNetworkList();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Непредвиденная ошибка при обновлении списка сетевых адаптеров.");
        }
    }
}
