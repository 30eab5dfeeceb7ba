using System;
using System.Collections.Generic;
using System.Linq;

using QuabeTec.DecodingServer.ClientSide.Dxva;

/// <summary>
/// The DXVA balancer's account of where each subscriber decodes (DxvaBalancer, DxvaBalanceEvaluator): the CPU and GPU
/// subscribers, the GPU places reserved for channels (MatchesSubscriber), the channels sent back to the CPU (kept for
/// the given time) and the GPU subscribers whose other codec went over its limit.
/// </summary>
internal class CpuResourcesPool
{
	private readonly double _cpuResourceLifetimeMs;
	private readonly List<DxvaSubscriber> _cpuSubscribers = new List<DxvaSubscriber>();
	private readonly Dictionary<DxvaSubscriber, MegapixelRate> _gpuSubscribers = new Dictionary<DxvaSubscriber, MegapixelRate>();
	private readonly Dictionary<ChannelStreamKey, MegapixelRate> _gpuReservations = new Dictionary<ChannelStreamKey, MegapixelRate>();
	private readonly Dictionary<ChannelStreamKey, DateTime> _cpuResourceTimes = new Dictionary<ChannelStreamKey, DateTime>();
	private readonly HashSet<ChannelSizeKey> _overloaded = new HashSet<ChannelSizeKey>();

	public CpuResourcesPool(double cpuResourceLifetimeMs)
	{
		_cpuResourceLifetimeMs = cpuResourceLifetimeMs;
	}

	/// <summary>The channel was sent to the CPU within the lifetime, so it stays there.</summary>
	public bool ResourceAlreadyCreated(ChannelStreamKey channel)
	{
		return _cpuResourceTimes.ContainsKey(channel);
	}

	public bool ResourceAlreadyCreatedForH265(ChannelStreamKey channel)
	{
		return _gpuReservations.ContainsKey(channel);
	}

	public void CreateResourceForH265(ChannelStreamKey channel, MegapixelRate rate)
	{
		_gpuReservations[channel] = rate;
	}

	public void SpawnNewCpuResources(ChannelStreamKey channel)
	{
		_gpuReservations.Remove(channel);
		_cpuResourceTimes[channel] = DateTime.UtcNow;
	}

	public void ClearOldCpuResourcesTimes()
	{
		DateTime now = DateTime.UtcNow;
		foreach (var channel in _cpuResourceTimes.Where(pair => (now - pair.Value).TotalMilliseconds > _cpuResourceLifetimeMs).Select(pair => pair.Key).ToList())
			_cpuResourceTimes.Remove(channel);
	}

	public int GetNumberOfActiveGpuSubscribers()
	{
		return GpuChannels().Count();
	}

	/// <summary>Megapixels per second decoded on the GPU: its subscribers and the places reserved for channels.</summary>
	public double GetNumberOfActiveGpuSubscribersForH265()
	{
		return GpuRates().Sum(rate => rate.Megapixels);
	}

	/// <summary>Megapixels per second of the GPU subscribers themselves.</summary>
	public double GetSizeOfActiveGpuSubscribers()
	{
		return _gpuSubscribers.Values.Sum(rate => rate.Megapixels);
	}

	public void AddCpuSubscriber(DxvaSubscriber subscriber)
	{
		if (!_cpuSubscribers.Contains(subscriber))
			_cpuSubscribers.Add(subscriber);
	}

	public void RemoveCpuSubscriber(DxvaSubscriber subscriber)
	{
		_cpuSubscribers.Remove(subscriber);
	}

	/// <summary>A GPU subscriber takes the place reserved for its channel.</summary>
	public void AddGpuSubscriber(DxvaSubscriber subscriber, MegapixelRate rate)
	{
		_gpuReservations.Remove(subscriber.ChannelSize.Channel);
		_gpuSubscribers[subscriber] = rate;
	}

	public void RemoveGpuSubscriber(DxvaSubscriber subscriber)
	{
		_gpuSubscribers.Remove(subscriber);
		_overloaded.Remove(subscriber.ChannelSize);
	}

	/// <summary>A GPU stream whose other codec decodes more than its threshold is to move to the CPU.</summary>
	public void CheckAnotherCodecCapacity(ChannelSizeKey channel, double capacityThreshold, double capacity)
	{
		if (capacity > capacityThreshold)
			_overloaded.Add(channel);
		else
			_overloaded.Remove(channel);
	}

	/// <summary>Moves the subscriber between the CPU and the GPU; a channel moved to the CPU stays there for the lifetime.</summary>
	public void AssingCpuSubscriberMode(DxvaSubscriber subscriber, BalanceType mode)
	{
		if (mode == BalanceType.CpuToGpu && _cpuSubscribers.Remove(subscriber))
		{
			_gpuSubscribers[subscriber] = new MegapixelRate(subscriber.ChannelSize.Size, DxvaBalancer.MaxCapacity);
		}
		else if (mode == BalanceType.GpuToCpu && _gpuSubscribers.Remove(subscriber))
		{
			_overloaded.Remove(subscriber.ChannelSize);
			_cpuSubscribers.Add(subscriber);
			_cpuResourceTimes[subscriber.ChannelSize.Channel] = DateTime.UtcNow;
		}
	}

	public int GetBusyCount()
	{
		return GetNumberOfActiveGpuSubscribers();
	}

	public double GetBusyMegapixelsPerSecond()
	{
		return GetNumberOfActiveGpuSubscribersForH265();
	}

	/// <summary>How long the oldest GPU subscriber has been decoding past the lifetime, in ms; 0 while none has.</summary>
	public double GetDecodeDelayMs()
	{
		DateTime now = DateTime.UtcNow;
		return _gpuSubscribers.Values.Select(rate => (now - rate.CreatedUtc).TotalMilliseconds - _cpuResourceLifetimeMs).DefaultIfEmpty(0).Max();
	}

	public List<DxvaSubscriber> GetGpuSubscribers()
	{
		return _gpuSubscribers.Keys.ToList();
	}

	public List<DxvaSubscriber> GetGpuSubscribersToMove()
	{
		return _gpuSubscribers.Keys.Where(subscriber => _overloaded.Contains(subscriber.ChannelSize)).ToList();
	}

	public List<DxvaSubscriber> GetCpuSubscribers()
	{
		return _cpuSubscribers.ToList();
	}

	private IEnumerable<ChannelStreamKey> GpuChannels()
	{
		return _gpuSubscribers.Keys.Select(subscriber => subscriber.ChannelSize.Channel).Concat(_gpuReservations.Keys).Distinct();
	}

	private IEnumerable<MegapixelRate> GpuRates()
	{
		return _gpuSubscribers.Values.Concat(_gpuReservations.Values);
	}
}
