/*
 * Decides which decode channels get GPU-backed sessions and keeps a shared CpuResourcesPool
 * informed as subscribers move between CPU and GPU decoding. CreateChannel hands out tracked
 * DxvaChannel proxies only when GPU rendering and hardware acceleration apply; otherwise it
 * returns a plain EventSubscription. MatchesSubscriber and Rebalance make their pool decisions
 * between BeforeUpdate and AfterUpdate, with AfterUpdate raised in a finally block. The add,
 * remove and failure methods update the pool and then notify every proxy for the affected channel
 * through RequireDropping, outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.ClientSide.Dxva;

public class DxvaBalancer : ISubscriptionMatcher
{
	/// <summary>
	/// Passed as the second argument to every MegapixelRate built here.
	/// </summary>
	public const double MaxCapacity = 25.0;

	private readonly IFrameSizeProvider m_DxvaFrameSizeProvider;
	private readonly IDxvaControllerParamsProvider m_DxvaControllerParamsProvider;
	private readonly VideoRenderParams m_VideoRenderParams;
	/// <summary>
	/// Proxies handed out by CreateChannel; an entry is removed when the proxy raises Disposed and
	/// is read by RequireDropping.
	/// </summary>
	private readonly List<DxvaChannel> m_GpuSubscribers = new List<DxvaChannel>();
	/// <summary>
	/// Guards the proxy list and the pool checks in MatchesSubscriber, GetBalanceState and
	/// Rebalance.
	/// </summary>
	private readonly object m_SubscribersSyncRoot = new object();
	private readonly Gardalor.IMcLogger m_log = ErrorLogger.GetLogger("HwAccelerationInfo");
	private readonly CpuResourcesPool m_CpuResourcesPool = new CpuResourcesPool(60000d);

	public DxvaBalancer(IFrameSizeProvider dxvaFrameSizeProvider, IDxvaControllerParamsProvider dxvaControllerParamsProvider, VideoRenderParams videoRenderParams)
	{
		if (dxvaFrameSizeProvider == null)
		{
			throw new ArgumentNullException("dxvaFrameSizeProvider");
		}

		if (dxvaControllerParamsProvider == null)
		{
			throw new ArgumentNullException("dxvaControllerParamsProvider");
		}

		if ((object)videoRenderParams == null)
		{
			throw new ArgumentNullException("videoRenderParams");
		}

		m_DxvaFrameSizeProvider = dxvaFrameSizeProvider;
		m_DxvaControllerParamsProvider = dxvaControllerParamsProvider;
		m_VideoRenderParams = videoRenderParams;
	}

	/// <summary>
	/// BeforeUpdate is raised before a pool decision and AfterUpdate after it, so listeners can
	/// pause around the change; AfterUpdate also fires when the decision throws or returns early.
	/// </summary>
	public event Action BeforeUpdate;

	public event Action AfterUpdate;

	public IDecodeSession CreateChannel(Guid id, bool hasCurrentDisplayedImageChangedSubscribers)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return new EventSubscription(id);
		}

		if (!hasCurrentDisplayedImageChangedSubscribers || !m_DxvaControllerParamsProvider.IsHardwareAccelerated())
		{
			return new EventSubscription(id);
		}

		lock (m_SubscribersSyncRoot)
		{
			DxvaChannel proxy = new DxvaChannel(id, this);
			// Subscribing before the entry is added means disposal always removes it, so
			// RequireDropping never notifies a disposed proxy.
			proxy.Disposed += this.OnGpuSubscriberChannelClosing;
			m_GpuSubscribers.Add(proxy);
			return proxy;
		}
	}

	/// <summary>
	/// Returns true only when the pool already holds an H265 resource for this channel and stream
	/// key, or when one is created below. The rejections before DisableBalancing raise neither
	/// event.
	/// </summary>
	bool ISubscriptionMatcher.MatchesSubscriber(Guid id, DecodeRequest subscriberParams)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return false;
		}

		if (subscriberParams.IsFullscreenChannel)
		{
			return false;
		}

		if (subscriberParams.VideoStreamFormat != VideoStreamFormats.H264)
		{
			return false;
		}

		if (m_DxvaControllerParamsProvider.SupportsCodec())
		{
			return false;
		}

		var channelKey = new ChannelStreamKey(id, subscriberParams.StreamType);

		Int32Size liveVideoDirectiveSize = m_DxvaFrameSizeProvider.GetFrameSize(channelKey);

		if (m_DxvaControllerParamsProvider.IsResolutionSupported(liveVideoDirectiveSize))
		{
			return false;
		}

		DisableBalancing();

		bool gpuOnlyMode = m_DxvaControllerParamsProvider.SupportsInterlacing();
		bool gpuOnlyModeH265 = m_DxvaControllerParamsProvider.SupportsScaling();

		double capacityThresholdForGpu = m_DxvaControllerParamsProvider.MaximumCapacityFor536870912Resolution;
		double capacityThresholdForGpuH265 = m_DxvaControllerParamsProvider.MaximumCapacityFor536870912ResolutionH265;
		double capacityThresholdForCpu = m_DxvaControllerParamsProvider.MaximumCapacityFor320x240Resolution;

		try
		{
		lock (m_SubscribersSyncRoot)
		{
			// A CPU resource is checked first, so it wins even if an H265 resource also exists. A
			// repeated match for the same key returns true without creating a second resource.
			if (m_CpuResourcesPool.ResourceAlreadyCreated(channelKey))
			{
				return false;
			}

			if (m_CpuResourcesPool.ResourceAlreadyCreatedForH265(channelKey))
			{
				return true;
			}

			// The frame size is converted to megapixels; this value is both checked against the
			// H265 threshold and stored with the new resource.
			var cpuCapacityMeasurer = new MegapixelRate(liveVideoDirectiveSize, MaxCapacity);

			double maximumCapacityFor536870912Resolution = cpuCapacityMeasurer.Megapixels;

			int numberOfActiveGpuSubscribers = m_CpuResourcesPool.GetNumberOfActiveGpuSubscribers();
			double numberOfActiveGpuSubscribersForH265 = m_CpuResourcesPool.GetNumberOfActiveGpuSubscribersForH265();
			double sizeOfActiveGpuSubscribers = m_CpuResourcesPool.GetSizeOfActiveGpuSubscribers();
			// The request is rejected when either mode flag is set or any threshold would be
			// exceeded. For example, with a count threshold of 4, three active subscribers pass (3
			// + 1 <= 4) and four are rejected (5 > 4). The negated form also rejects a NaN
			// threshold, because every comparison with NaN is false.
			if (gpuOnlyMode || gpuOnlyModeH265 ||
				!(numberOfActiveGpuSubscribers + 1 <= capacityThresholdForGpu) ||
				!(numberOfActiveGpuSubscribersForH265 + maximumCapacityFor536870912Resolution <= capacityThresholdForGpuH265) ||
				!(sizeOfActiveGpuSubscribers <= capacityThresholdForCpu))
			{
				return false;
			}

			m_CpuResourcesPool.CreateResourceForH265(channelKey, cpuCapacityMeasurer);
		}
		}
		finally
		{
			EnablingBalancingIfPossible();
		}

		return true;
	}

	/// <summary>
	/// The first out value receives the H265 figure and the second the active subscriber count;
	/// both are zero when GPU rendering is not required.
	/// </summary>
	public void GetBalanceState(out double maximumCapacityFor536870912Resolution, out int capacityThresholdFor536870912Resolution)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			maximumCapacityFor536870912Resolution = 0;
			capacityThresholdFor536870912Resolution = 0;
			return;
		}

		lock (m_SubscribersSyncRoot)
		{
			maximumCapacityFor536870912Resolution = m_CpuResourcesPool.GetNumberOfActiveGpuSubscribersForH265();
			capacityThresholdFor536870912Resolution = m_CpuResourcesPool.GetNumberOfActiveGpuSubscribers();
		}
	}

	public void Rebalance()
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return;
		}

		if (!m_VideoRenderParams.IsEnabledGlobalBalancing())
		{
			return;
		}

		DisableBalancing();

		BalanceGroup balanceGroup;

		try
		{
		lock (m_SubscribersSyncRoot)
		{
			// Old timing records are cleared before the evaluator reads the pool.
			m_CpuResourcesPool.ClearOldCpuResourcesTimes();

			bool gpuOnlyMode = m_DxvaControllerParamsProvider.SupportsCodec();
			var balanceDetector = new DxvaBalanceEvaluator(m_DxvaControllerParamsProvider, m_CpuResourcesPool, m_DxvaFrameSizeProvider, gpuOnlyMode);

			balanceGroup = balanceDetector.GetBalanceDecision();

			// With no decision the method returns after AfterUpdate, and no channel is notified.
			if (balanceGroup.Mode == BalanceType.None)
			{
				return;
			}

			if (balanceGroup.Mode == BalanceType.CpuToGpu)
			{
				balanceGroup.Channels.ForEach(MoveToGpu);
			}
			else if (balanceGroup.Mode == BalanceType.GpuToCpu)
			{
				balanceGroup.Channels.ForEach(MoveToCpu);
			}
		}
		}
		finally
		{
			EnablingBalancingIfPossible();
		}
		// Notifications run after the lock is released and after AfterUpdate. Distinct means a
		// channel with several subscribers in the group is notified once.
		foreach (var channelId in balanceGroup.Channels.Select(source => source.ChannelSize.Channel).Distinct())
		{
			RequireDropping(channelId);
		}
	}

	/// <summary>Добавление нового CPU-подписчика в пул ресурсов.</summary>
	public void AddCpuSubscriber(DxvaSubscriber cpuSubscriber)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return;
		}

		m_log.LogInfo(string.Format("Создаём CPU-подписчика. {0}", cpuSubscriber));
		// The pool is changed here without taking m_SubscribersSyncRoot.
		m_CpuResourcesPool.AddCpuSubscriber(cpuSubscriber);
		RequireDropping(cpuSubscriber.ChannelSize.Channel);
	}

	public void RemoveCpuSubscriber(DxvaSubscriber cpuSubscriber)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return;
		}

		m_log.LogInfo(string.Format("Удаляем CPU-подписчика. {0}", cpuSubscriber));
		m_CpuResourcesPool.RemoveCpuSubscriber(cpuSubscriber);
		RequireDropping(cpuSubscriber.ChannelSize.Channel);
	}

	public void AddGpuSubscriber(DxvaSubscriber gpuSubscriber)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return;
		}

		m_log.LogInfo(string.Format("Создаём GPU-подписчика. {0}", gpuSubscriber));
		// The channel's frame size is measured in megapixels so the pool can account for the GPU
		// load.
		var frameSizeOfCpuSubscriber = new MegapixelRate(m_DxvaFrameSizeProvider.GetFrameSize(gpuSubscriber.ChannelSize.Channel), MaxCapacity);
		m_CpuResourcesPool.AddGpuSubscriber(gpuSubscriber, frameSizeOfCpuSubscriber);
		RequireDropping(gpuSubscriber.ChannelSize.Channel);
	}

	public void RemoveGpuSubscriber(DxvaSubscriber gpuSubscriber)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return;
		}

		m_log.LogInfo(string.Format("Удаляем GPU-подписчика. {0}", gpuSubscriber));
		m_CpuResourcesPool.RemoveGpuSubscriber(gpuSubscriber);
		RequireDropping(gpuSubscriber.ChannelSize.Channel);
	}

	public void OnGpuSubscriberFailed(ChannelSizeKey gpuSubscriber)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return;
		}

		m_log.LogInfo(string.Format("Неудачная попытка создания GPU-подписчика. {0}", gpuSubscriber));

		// The pool creates CPU resources for the channel before its proxies are told to update.
		m_CpuResourcesPool.SpawnNewCpuResources(gpuSubscriber.Channel);
		RequireDropping(gpuSubscriber.Channel);
	}

	public void UpdateLoad(ChannelSizeKey channelId, double anotherCodecCapacity, Int32Size anotherCodecFrameSize, double anotherCodecCapacityThreshold)
	{
		if (!m_VideoRenderParams.VideoRendererMustUseGpu())
		{
			return;
		}

		// Only the pool is updated here; no proxy is notified.
		m_CpuResourcesPool.CheckAnotherCodecCapacity(channelId, anotherCodecCapacityThreshold, anotherCodecCapacity);
	}

	/// <summary>
	/// The list is copied under the lock and the proxies are notified outside it. A handler that
	/// disposes a proxy therefore removes it without altering the list being iterated. Matching is
	/// by ChannelId alone, so proxies for every stream of the channel are notified.
	/// </summary>
	private void RequireDropping(ChannelStreamKey channelId)
	{
		List<DxvaChannel> subscribers;
		lock (m_SubscribersSyncRoot)
		{
			subscribers = m_GpuSubscribers.Where(subscriber => subscriber.ChannelId == channelId.ChannelId).ToList();
		}

		foreach (var subscriber in subscribers)
		{
			subscriber.RaiseChannelUpdated();
		}
	}

	/// <summary>Окончание жизни канала.</summary>
	private void OnGpuSubscriberChannelClosing(DxvaChannel gpuSubscriberProxy)
	{
		lock (m_SubscribersSyncRoot)
		{
			m_GpuSubscribers.Remove(gpuSubscriberProxy);
		}
	}

	private void DisableBalancing()
	{
		// Copying the handler to a local variable keeps a concurrent unsubscribe between the null
		// check and the call from causing a null invocation.
		var temp = BeforeUpdate;
		if(temp != null)
			temp();
	}

	private void EnablingBalancingIfPossible()
	{
		var temp = AfterUpdate;
		if (temp != null)
			temp();
	}

	private void MoveToGpu(DxvaSubscriber cpuSubscriber)
	{
		// Both moves use the same pool call and differ only in the BalanceType passed.
		m_CpuResourcesPool.AssingCpuSubscriberMode(cpuSubscriber, BalanceType.CpuToGpu);
	}

	private void MoveToCpu(DxvaSubscriber gpuSubscriber)
	{
		m_CpuResourcesPool.AssingCpuSubscriberMode(gpuSubscriber, BalanceType.GpuToCpu);
	}
}
