/*
 * Decides one balancing step for hardware-accelerated decoding: move some subscribers from GPU to
 * CPU, move some from CPU to GPU, or do nothing. The constructor takes one snapshot of the limits
 * from the params provider, and of the busy count, busy rate and decode delay from the CPU
 * resources pool. Every decision is judged against that snapshot, while the subscriber lists are
 * still read live from the pool. GetBalanceDecision tries the options in a fixed order and returns
 * the first that applies.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using QuabeTec.DecodingServer.ClientSide.Dxva;
internal class DxvaBalanceEvaluator
{
    private readonly IMcLogger logger = ErrorLogger.GetLogger("HwAccelerationBalancerInfo");
    private readonly IDxvaControllerParamsProvider decoderChannel;
    private readonly CpuResourcesPool loadMonitor;
    private readonly IFrameSizeProvider frameSizeProvider;
    private readonly bool forceCpu;
    private readonly bool isGpuEngineOverloaded;
    private readonly bool isGpuOverloaded;
    private readonly double maxDecodingChannels;
    private readonly double maxDecodingMps;
    private readonly double maxDecodingMpsWhenGpuEnable;
    private readonly int busyCount;
    private readonly double busyMps;
    private readonly double delayMs;
    public DxvaBalanceEvaluator(IDxvaControllerParamsProvider channel,
        CpuResourcesPool monitor,
        IFrameSizeProvider sizeProvider,
        bool cpuOnly)
    {
        decoderChannel = channel;
        loadMonitor = monitor;
        frameSizeProvider = sizeProvider;
        forceCpu = cpuOnly;
        // Both flags are read once here. Either one being true blocks every move to GPU in
        // TryMoveToGpu.
        isGpuEngineOverloaded = decoderChannel.SupportsInterlacing();
        isGpuOverloaded = decoderChannel.SupportsScaling();
        maxDecodingChannels = decoderChannel.MaxDecodingChannels;
        maxDecodingMps = decoderChannel.MaxDecodingMps;
        maxDecodingMpsWhenGpuEnable = decoderChannel.MaxDecodingMpsWhenGpuEnable;
        busyCount = loadMonitor.GetBusyCount();
        busyMps = loadMonitor.GetBusyMegapixelsPerSecond();
        delayMs = loadMonitor.GetDecodeDelayMs();
    }
    public BalanceGroup GetBalanceDecision()
    {
        // With forceCpu set, every GPU subscriber is moved to CPU and a move to GPU is never
        // proposed. An empty GPU list gives a None group.
        if (forceCpu)
        {
            List<DxvaSubscriber> gpuSubscribers = loadMonitor.GetGpuSubscribers();
            BalanceGroup forced;
            if (TryMoveAllToCpu(gpuSubscribers, out forced)) return forced;
            return new BalanceGroup(BalanceType.None, new List<DxvaSubscriber>());
        }
        // The order of checks is: subscribers the pool marks for moving, then a single move caused
        // by overload, and only then a move to GPU.
        List<DxvaSubscriber> toMove = loadMonitor.GetGpuSubscribersToMove();
        BalanceGroup moved;
        if (TryMoveAllToCpu(toMove, out moved)) return moved;
        BalanceGroup result;
        if (TryMoveOneToCpu(out result)) return result;
        TryMoveToGpu(out result);
        return result;
    }
    private bool TryMoveAllToCpu(List<DxvaSubscriber> subscribers, out BalanceGroup group)
    {
        // The group is set to None first because an out parameter must be assigned on every return
        // path.
        group = new BalanceGroup(BalanceType.None, new List<DxvaSubscriber>());
        if (!subscribers.Any()) return false;
        group = new BalanceGroup(BalanceType.GpuToCpu, subscribers);
        return true;
    }
    private bool TryMoveOneToCpu(out BalanceGroup group)
    {
        group = new BalanceGroup(BalanceType.None, new List<DxvaSubscriber>());
        // Overload means any one of busy channels, busy rate or decode delay is above its limit.
        // For example, 11 busy channels against a limit of 10 triggers a move even if rate and
        // delay are within bounds.
        if (busyCount <= maxDecodingChannels && busyMps <= maxDecodingMps && delayMs <= decoderChannel.MaxDecodeDelayMs) return false;
        List<DxvaSubscriber> gpuSubscribers = loadMonitor.GetGpuSubscribers();
        // When nothing runs on GPU, this returns true with a None group. That stops
        // GetBalanceDecision before it reaches TryMoveToGpu while the system is overloaded.
        if (!gpuSubscribers.Any()) return true;
        // Only the first GPU subscriber in the pool's order is moved per step.
        DxvaSubscriber first = gpuSubscribers.First();
        List<DxvaSubscriber> selected = new List<DxvaSubscriber> { first };
        logger.LogDebug(string.Format("В системе обнаружена нехватка ресурсов видеокарты: перенос подписчика ({0}) Gpu -> Cpu. {1}", first.
        SubscriberId, DescribeState()));
        group = new BalanceGroup(BalanceType.GpuToCpu, selected);
        return true;
    }
    private bool TryMoveToGpu(out BalanceGroup group)
    {
        group = new BalanceGroup(BalanceType.None, new List<DxvaSubscriber>());
        // There must be room for one more channel: with a limit of 10, 9 busy passes and 10 busy
        // fails. Rate and delay are checked against the GPU-enabled limits.
        if (busyCount + 1 > maxDecodingChannels || busyMps > maxDecodingMpsWhenGpuEnable || delayMs > decoderChannel.MaxDecodeDelayMsWhenGpuEnable || isGpuEngineOverloaded || isGpuOverloaded) return false;
        // Each CPU subscriber is checked alone against the same snapshot. The rates of several
        // candidates are not added together.
        List<DxvaSubscriber> candidates = loadMonitor.GetCpuSubscribers().Where(IsGpuCandidate).ToList();
        if (!candidates.Any()) return false;
        logger.LogDebug(string.Format("В системе достаточно ресурсов для переноса ({0}) подписчиков Cpu -> Gpu. {1}", candidates.Count, DescribeState()));
        group = new BalanceGroup(BalanceType.CpuToGpu, candidates);
        return true;
    }
    private bool CanMoveToGpu(IFrameSizeProvider provider,
        DxvaSubscriber subscriber)
    {
        Gardalor.Int32Size frameSize = provider.GetFrameSize(subscriber.ChannelSize.Channel);
        if (decoderChannel.IsResolutionSupported(frameSize)) return false;
        // The rate assumes 25 frames per second. For example, a 1920x1080 frame gives 2,073,600 ×
        // 25 / 1,000,000 = 51.84 megapixels per second.
        double megapixels = new MegapixelRate(frameSize, 25).
        Megapixels;
        return busyCount + 1 <= maxDecodingChannels && busyMps + megapixels <= maxDecodingMpsWhenGpuEnable;
    }
    private string DescribeState()
    {
        return string.Format("busyCount={0}; busyMps={1}; delayMs={2}; ", busyCount, busyMps, delayMs) + string.Format("isGpuOverloaded={0}; ", isGpuOverloaded) + string.Format("isGpuEngineOverloaded={0}; ", isGpuEngineOverloaded) + string.Format("maxDecodingChannels={0}; ", maxDecodingChannels) + string.Format("maxDecodeDelayMsWhenGpuDisable={0}; ", maxDecodingMps) + string.Format("maxDecodingMpsWhenGpuEnable={0}; ", maxDecodingMpsWhenGpuEnable);
    }
    /// <summary>
    /// Used as a method group in the Where filter of TryMoveToGpu. It binds the frame size provider
    /// given at construction.
    /// </summary>
    private bool IsGpuCandidate(DxvaSubscriber subscriber)
    {
        return CanMoveToGpu(frameSizeProvider, subscriber);
    }
}
