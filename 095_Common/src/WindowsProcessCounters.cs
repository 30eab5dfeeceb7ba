using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Gardalor.PlatformDependent.PerfomanceCounters.Exceptions;
using CommonTools;

/// <summary>
/// Счетчики производительности процесса.
/// </summary>
class ProcessResourceSampler : IDisposable
{
	/// <summary>
	/// Обьект интерфейса к информации о процессе.
	/// </summary>
	private readonly Process _process;

	/// <summary>
	/// Всего процессорного времени использовал процесс с момента последнего замера.
	/// </summary>
	private TimeSpan _totalProcessorTime;

	/// <summary>
	/// Время последнего замера.
	/// </summary>
	private DateTime _startTime;


	/// <summary>
	/// Конструктор.
	/// </summary>
	public ProcessResourceSampler()
	{
		// Dispose releases this handle.
		_process = Process.GetCurrentProcess();

		// Baseline for the first Sample, which therefore measures the interval since construction.
		_totalProcessorTime = _process.TotalProcessorTime;
		_startTime = DateTime.UtcNow;
	}


	/// <summary>
	/// Освобождает ресурсы, связанные с объектом.
	/// </summary>
	public void Dispose()
	{
		_process.Dispose();
	}

	/// <summary>
	/// Метод возвращает счетчики производительности текущего процесса.
	/// </summary>
	public CpuLoad Sample()
	{
		// Discards cached process info, so the memory size and thread count read below are current
		// rather than those from an earlier call.
		_process.Refresh();

		var currentTotalProcessorTime = _process.TotalProcessorTime;
		var currentTime = DateTime.UtcNow;

		// процессорное время рассчитывается как процент от времени, затраченного на процессор за последние несколько тактов
		var processor = (currentTotalProcessorTime - _totalProcessorTime).TotalMilliseconds / (currentTime - _startTime).TotalMilliseconds * 100 / Environment.ProcessorCount;

		// Moving the baseline makes the next call cover only the time since this one.
		_totalProcessorTime = currentTotalProcessorTime;
		_startTime = currentTime;

		// Из-за сложностей подсчета загрузки CPU процессом имеются ситуации, когда загрузка отрицательна или больше 100%.
		processor = MathComparableUtils<double>.Clamp(processor, 0, 100);

		// Example: 209715200 bytes gives 200.0.
		var memory = _process.PrivateMemorySize64 / 1048576.0; // из расчета Bytes to Mbytes = 1024 * 1024 
		var threads = _process.Threads.Count;

		return new CpuLoad(processor, memory, threads);
	}
}


/// <summary>
/// Счетчики производительности системы.
/// </summary>
class CpuCounterSampler : IDisposable
{
	/// <summary>
	/// Счетчик производительности процессора.
	/// </summary>
	private readonly PerformanceCounter _processorCounter;

	/// <summary>
	/// Текущий срез загрузки процессора.
	/// </summary>
	private CounterSample _currentProcessorValue;


	/// <summary>
	/// Конструктор.
	/// </summary>
	public CpuCounterSampler()
	{
		// Счетчик производительности процессора.
		_processorCounter = new PerformanceCounter
		{
			CategoryName = "Processor",
			CounterName = "% Processor Time",
			InstanceName = "_Total",
			ReadOnly = true
		};

		// Сохраняем первый срез загрузки процессора для дальнейших расчетов.
		_currentProcessorValue = _processorCounter.NextSample();
	}


	/// <summary>
	/// Освобождает ресурсы, связанные с объектом.
	/// </summary>
	public void Dispose()
	{
		_processorCounter.Dispose();
	}

	/// <summary>
	/// Метод возвращает загрузку процессора в процентах.
	/// </summary>
	public double ReadUsage()
	{
		// A calculated percentage needs two samples; the first comes from the constructor, later
		// ones from the previous call.
		var nextSample = _processorCounter.NextSample();

		var processorValue = CounterSample.Calculate(_currentProcessorValue, nextSample);
		_currentProcessorValue = nextSample;

		return MathComparableUtils<double>.Clamp(processorValue, 0, 100);
	}
}


/// <summary>
/// Counters are keyed by NetworkInterface.Id and filled by Initialize; until then, or for an
/// adapter that was not matched, the getters use fallbacks.
/// </summary>
class NetworkAdapterMonitor : CounterSource
{
	private const string LOOPBACK_DESCRIPTION_PART = "lo";
	private readonly Dictionary<string, PerformanceCounter> _totalBytesCounters = new Dictionary<string, PerformanceCounter>();
	private readonly Dictionary<string, PerformanceCounter> _currentBandwidthCounters = new Dictionary<string, PerformanceCounter>();
	private readonly object _countersLock = new object();

	/// <inheritdoc />
	public double GetTotalBandwidth(NetworkInterface networkInterface)
	{
		double bps;
		lock (_countersLock)
		{
			if (_currentBandwidthCounters.TryGetValue(networkInterface.Id, out var performanceCounter))
			{
				bps = performanceCounter.NextValue();
			}
			else
			{
				// Fallback when no counter matched this adapter. Speed is in bits per second, so
				// 1000000000 gives 953.67.
				bps = networkInterface.Speed;
			}
		}

		return Math.Round(bps / 1024 / 1024, 2);
	}

	/// <inheritdoc />
	public double GetBandwidthUsageInMBits(NetworkInterface networkInterface)
	{
		double result = 0;
		lock (_countersLock)
		{
			if (_totalBytesCounters.TryGetValue(networkInterface.Id, out var performanceCounter))
			{
				// Bytes Total/sec times 8 gives bits; 1310720 bytes per second gives 10.0.
				result = Math.Round(performanceCounter.NextValue() * 8 / 1024 / 1024, 2);
			}
		}

		return result;
	}

	/// <inheritdoc />
	public void Initialize()
	{
		try
		{
			InitNetworkInterfaceCounters();
		}
		catch (Exception ex)
		{
			AppLog.LogException(ex, "Непредвиденная ошибка при инициализации списка сетевых адаптеров.");
		}
	}

	private void InitNetworkInterfaceCounters()
	{
		// Cleared so that calling Initialize again rebuilds the maps instead of mixing old and new
		// counters.
		lock (_countersLock)
		{
			foreach (var counter in _totalBytesCounters.Values.Concat(_currentBandwidthCounters.Values))
				counter.Dispose();
			_totalBytesCounters.Clear();
			_currentBandwidthCounters.Clear();
		}

		var category = new PerformanceCounterCategory("Network Interface");
		var names = category.GetInstanceNames();

		foreach (var pcInstanceName in names)
		{
			// Exact match only: an instance named "lo" is skipped, but longer names containing it
			// are kept.
			if (pcInstanceName.ToLowerInvariant() == LOOPBACK_DESCRIPTION_PART)
				continue;

			var currentBandwidthCounter = new PerformanceCounter
			{
				CategoryName = "Network Interface",
				CounterName = "Current Bandwidth",
				InstanceName = pcInstanceName
			};

			var totalBytesCounter = new PerformanceCounter
			{
				CategoryName = "Network Interface",
				CounterName = "Bytes Total/sec",
				InstanceName = pcInstanceName
			};

			var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

			// Substring match on description or name. The first adapter that matches wins, and
			// counters for instance names with no matching adapter are dropped.
			var ni = GetNetworkInterfaceByCounterInstancebyName(totalBytesCounter.InstanceName, networkInterfaces);

			if (ni != null)
			{
				// Indexer assignment: if two instances match the same adapter, the later one
				// replaces the earlier.
				lock (_countersLock)
				{
					_totalBytesCounters[ni.Id] = totalBytesCounter;
					_currentBandwidthCounters[ni.Id] = currentBandwidthCounter;
				}
			}
			else
			{
				totalBytesCounter.Dispose();
				currentBandwidthCounter.Dispose();
			}
		}
	}

	private NetworkInterface GetNetworkInterfaceByCounterInstancebyName(string s, IEnumerable<NetworkInterface> networkInterfaces)
	{
		if (networkInterfaces == null)
			return null;

		string adapterName = s.ToLowerInvariant();

		return networkInterfaces.FirstOrDefault(_ => _.Description.ToLowerInvariant().Contains(adapterName) || _.Name.ToLowerInvariant().Contains(adapterName));
	}
}


internal class MonitoringService : IMonitoringService
{
	private readonly IMonitor _monitor;

	public MonitoringService()
	{
		var memoryStatusReader = new MemoryStatusReader();
		var netCounter = new NetworkAdapterMonitor();

		// LongRunning gives the blocking work its own thread instead of a pool thread. The
		// constructor does not wait for it, so the monitor can be read while the maps are still
		// empty.
		var task = new Task(() =>
		{        
			// при наличии процессов, которые создают и уничтожают адаптеры, 
			// создание счетчиков может быть блокирующим (OFDEV-4279)
			netCounter.Initialize();
		}, TaskCreationOptions.LongRunning);
		task.Start();

		_monitor = new PerformanceSampler(memoryStatusReader, netCounter);
	}

	/// <inheritdoc />
	public IMonitor GetMonitor()
	{
		return _monitor;
	}
}

internal class MemoryStatusReader : HostProvider
{
	public MemoryStatus GetMemoryStatusCounter()
	{
		var memoryStatus = new MemoryStatusBuffer();

		// Any false return from the native call becomes an exception, so callers never get a
		// partly filled buffer.
		if (!DumpProcessHelper.GlobalMemoryStatusEx(memoryStatus))
			throw new MemoryStatusReadException("Не удалось получить статус системной памяти");

		return memoryStatus;
	}
}
