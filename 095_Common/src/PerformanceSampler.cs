/*
 * Samples CPU, memory and per-network-interface load once a second on a background thread and
 * publishes the latest snapshot through the Load, SystemLoad and InterfaceStats properties. The
 * constructor starts that thread unless a debug setting disables performance counters, in which
 * case the properties keep their default values. Each cycle takes process load, CPU usage and
 * memory, then send and receive rates for the network interfaces that match a counter instance. It
 * then assigns all three fields one after another. Dispose only requests cancellation, and the
 * loop stops at its next check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Gardalor;

/// <summary>
/// Класс-провайдер системных (общих) счетчиков системы
/// </summary>
internal class PerformanceSampler : IDisposable, IMonitor
{
    #region Fileds

    private CpuLoad _load;
    private SystemLoad _systemLoad;
    private readonly HostProvider _hostProvider;
    private readonly CounterSource _counterSource;
    /// <summary>
    /// Volatile so that the Cancel issued by Dispose on another thread is seen by the sampling
    /// thread's loop checks.
    /// </summary>
    private volatile CancellationTokenSource _cancellationTokenSource;

    #endregion

    #region .ctor

    public PerformanceSampler(HostProvider hostProvider, CounterSource counterSource)
    {
        _hostProvider = hostProvider;
        _counterSource = counterSource;
        // Created before the debug check so that Dispose still works when no sampling thread was
        // started.
        _cancellationTokenSource = new CancellationTokenSource();

        if (DebugParams.Instance.DebugServerParams.DisablePerformanceCounters)
        {
            return;
        }

        var thread = new Thread(CounterUpdate)
                     {
                         IsBackground = true,
                         Name = "PerformanceProvider Thread",
                         Priority = ThreadPriority.BelowNormal
                     };
        thread.Start();
    }

    #endregion

    #region Methods

    public void Dispose()
    {
        // Does not wait for the thread: it can sleep up to about a second before it sees the
        // cancellation and exits.
        _cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Цикл обновления значений счетчиков
    /// </summary>
    private void CounterUpdate()
    {
        // счетчик плохо работает без начальной задержки
        // интервал обновления — 1 секунда
        var errCount = 0;
        // The outer loop rebuilds both samplers after any failure, while the inner loop keeps
        // reusing them as long as sampling succeeds.
        while(!_cancellationTokenSource.IsCancellationRequested)
        {
            try
            {
                using(var cpuCounterSampler = new CpuCounterSampler())
                using(var processResourceSampler = new ProcessResourceSampler())
                {
                    Thread.Sleep(100);

                    while(!_cancellationTokenSource.IsCancellationRequested)
                    {
                        var load = processResourceSampler.Sample();

                        var cpuUsage = cpuCounterSampler.ReadUsage();

                        var memoryStatus = _hostProvider.GetMemoryStatus();

                        var systemLoad = new SystemLoad(
                            cpuUsage,
                            memoryStatus.UsedRamInMb,
                            memoryStatus.TotalRamInMb);

                        var netInterfacesInfoDictionary =
                            new Dictionary<NetworkInterface, InterfaceStats>();

                        // получаем данные о сети
                        var netInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                        // имена экземпляров счетчиков сетевых интерфейсов
                        var instanceNames = new PerformanceCounterCategory("Network Interface").GetInstanceNames();

                        // Rebuilt every cycle, so adapters added or removed since the last second
                        // are seen; NetworkNameMatcher lowers each name again, so matching ignores
                        // case.
                        var netInterFaceNamesHash =
                            new System.Collections.Generic.HashSet<string>(
                                instanceNames.Select(x => x.ToUpperInvariant()));

                        // заполняем словарь только активными интерфейсами
                        foreach(var netInterface in netInterfaces)
                        {
                            var counterName = GetInterfaceCounterName(netInterface, netInterFaceNamesHash);

                            // An interface is kept only when a counter instance matched it, it is
                            // not Down and it is not loopback; all others are left out of the
                            // dictionary entirely.
                            if(counterName == null ||
                                netInterface.OperationalStatus == OperationalStatus.Down ||
                                netInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                            {
                                continue;
                            }

                            var sendRate = _counterSource.GetSendRate(netInterface);
                            var receiveRate = _counterSource.GetReceiveRate(netInterface);

                            var interfaceLoadInfo =
                                new InterfaceStats(sendRate, receiveRate);

                            // A new dictionary is built each cycle and never touched after it is
                            // published, so a caller holding an earlier one keeps a stable set.
                            netInterfacesInfoDictionary.Add(netInterface, interfaceLoadInfo);
                        }

                        // Assigned without a lock, so a reader running during these lines can get
                        // a Load from a newer cycle than the InterfaceStats it reads.
                        _load = load;
                        _systemLoad = systemLoad;
                        _interfaceStats = netInterfacesInfoDictionary;

                        Thread.Sleep(1000);
                    }
                }
            }
            catch(OperationCanceledException)
            {
                // Cancellation ends the thread without being counted or logged as an error.
                break;
            }
            catch(Exception ex)
            {
                errCount++; // 3 min log once
                // errCount is never reset, so logging happens on failures 1, 181, 361 and so on;
                // with the one-second sleep per failure that is about once every three minutes of
                // repeated errors.
                if(errCount % 180 == 1)
                {
                    AppLog.Error(ex, string.Format("Ошибка при получении общей загрузки ЦП ({0})", errCount));
                }
                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>
    /// Returns the first counter instance name accepted by the matcher, or null when none matches;
    /// the caller only checks it for null.
    /// </summary>
    private string GetInterfaceCounterName(NetworkInterface netInterface, System.Collections.Generic.HashSet<string> counterNamesHash)
    {
        if(counterNamesHash == null)
        {
            return null; // не можем идентифицировать
        }

        var interfaceNamesProvider = new NetworkNameMatcher();
        interfaceNamesProvider.name = netInterface.Name.ToLowerInvariant();
        interfaceNamesProvider.description = netInterface.Description.ToLowerInvariant();

        return counterNamesHash.FirstOrDefault(interfaceNamesProvider.MatchesInterface);
    }

    private sealed class NetworkNameMatcher
    {
        public string description;
        public string name;

        /// <summary>
        /// Matches when the adapter description contains the instance name or the instance name
        /// contains the adapter name. For example, instance "wi-fi adapter" contains the adapter
        /// name "wi-fi", so it matches.
        /// </summary>
        internal bool MatchesInterface(string instanceName)
        {
            var loweredIndexName = instanceName.ToLowerInvariant();
            var res1 = description.Contains(loweredIndexName);
            var res2 = loweredIndexName.Contains(name);
            return res1 || res2;
        }
    }
    #endregion

    #region Properties

    public CpuLoad Load
    {
        get
        {
            return _load;
        }
    }

    public SystemLoad SystemLoad
    {
        get
        {
            return _systemLoad;
        }
    }

    private Dictionary<NetworkInterface, InterfaceStats> _interfaceStats;

    /// <summary>
    /// Null until the first sampling cycle finishes, and it stays null when counters are disabled.
    /// </summary>
    public Dictionary<NetworkInterface, InterfaceStats> InterfaceStats
    {
        get
        {
            return _interfaceStats;
        }
    }

    #endregion
}
