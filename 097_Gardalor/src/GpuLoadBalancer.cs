/*
 * Decides one step of moving decoding subscribers between CPU and GPU. The constructor snapshots
 * channel counts, MPS figures and delay from the gate and registry, so one instance reflects the
 * load at that moment; fresh figures need a new instance. The delay thresholds UpperDelayMs and
 * LowerDelayMs are read from the gate live, not from the snapshot. BuildPlan tries the cases in
 * order and returns the first that applies: GPU disabled, released GPU subscribers, GPU overload,
 * spare GPU capacity. If none applies, it returns a plan of type None with an empty list.
 */
using Gardalor;
using QuabeTec.DecodingServer.ClientSide.Dxva;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Анализ информации о загруженности системы и принятие решения о переносе обработки видео потоков между CPU и GPU.
/// </summary>
internal class GpuLoadBalancer
{
    /// <summary>
    /// Параметры загруженности двигателя видеокарты.
    /// </summary>
    private readonly IMediaGate _gate;

    /// <summary>
    /// Подключения подписчиков по прибору.
    /// </summary>
    private readonly ChannelRegistry _registry;

    private readonly IFrameSizeProvider _frameSizeProvider;
    private readonly bool _isGpuDisabled;
    /// <summary>
    /// Snapshot of the gate's closed state; it only blocks CPU to GPU moves.
    /// </summary>
    private readonly bool _isGpuEngineOverloaded;
    private readonly double _maxDecodingChannels;
    private readonly double _upperMpsLimit;
    private readonly double _lowerMpsLimit;
    private readonly int _busyCount;
    private readonly double _busyMps;
    private readonly double _delayMs;
    private readonly Gardalor.IMcLogger _logger;

    /// <summary>
    /// Конструктор.
    /// </summary>
    public GpuLoadBalancer(
        IMediaGate gate,
        ChannelRegistry registry,
        IFrameSizeProvider frameSizeProvider,
        bool isGpuDisabled)
    {
        _logger = ErrorLog.GetLogger("HwAccelerationBalancerInfo");

        _gate = gate;
        _registry = registry;
        _frameSizeProvider = frameSizeProvider;
        _isGpuDisabled = isGpuDisabled;

        // All figures below are captured once and reused by every later decision.
        _isGpuEngineOverloaded = _gate.IsClosed();
        _maxDecodingChannels = _gate.MaxDecodingChannels;
        _upperMpsLimit = _gate.UpperMpsLimit;
        _lowerMpsLimit = _gate.LowerMpsLimit;
        _busyCount = _registry.GetBusyCount();
        _busyMps = _registry.GetBusyMps();
        _delayMs = _registry.GetDelayMs();
    }

    /// <summary>
    /// Вернуть информацию о рекомендуемом балансе декодирования.
    /// </summary>
    public BalancePlan BuildPlan()
    {
        // With the GPU disabled, every GPU subscriber is sent to the CPU and no other case is
        // tried.
        if (_isGpuDisabled)
        {
            var gpuSubscribers = _registry.GetGpuSubscribers();
            if (TryMoveToCpu(gpuSubscribers, out var disabledPlan))
            {
                return disabledPlan;
            }

            return new BalancePlan(QuabeTec.DecodingServer.ClientSide.Dxva.BalanceType.None, new List<Subscriber>());
        }

        // Released GPU subscribers are moved back before any load check.
        var releasedSubscribers = _registry.GetReleasedGpuSubscribers();

        if (TryMoveToCpu(releasedSubscribers, out var plan))
        {
            return plan;
        }

        // Relief comes before loading, so an overloaded GPU never receives new subscribers in the
        // same pass.
        if (TryRelieveGpu(out plan))
        {
            return plan;
        }

        // The return value is ignored because plan already holds a None plan when nothing
        // qualifies.
        TryLoadGpu(out plan);
        return plan;
    }

    /// <summary>
    /// Проверить, что есть кандидаты на перенос и вернуть их.
    /// </summary>
    private bool TryMoveToCpu(List<Subscriber> list, out BalancePlan recommend)
    {
        // Set before the check so callers always get a non-null plan, even on false.
        recommend = new BalancePlan(QuabeTec.DecodingServer.ClientSide.Dxva.BalanceType.None, new List<Subscriber>());
        if (!list.Any())
        {
            return false;
        }

        recommend = new BalancePlan(QuabeTec.DecodingServer.ClientSide.Dxva.BalanceType.GpuToCpu, list);
        return true;
    }

    /// <summary>
    /// Проверить условия, при которых необходимо перенести подписчиков с Gpu на Cpu и 
    /// выбрать какой подписчик будет перенесен.
    /// </summary>
    private bool TryRelieveGpu(out BalancePlan recommend)
    {
        recommend = new BalancePlan(QuabeTec.DecodingServer.ClientSide.Dxva.BalanceType.None, new List<Subscriber>());

        // Any one limit exceeded triggers relief; for example, busyCount 6 with
        // maxDecodingChannels 5.
        if (_busyCount <= _maxDecodingChannels &&
            _busyMps <= _upperMpsLimit &&
            _delayMs <= _gate.UpperDelayMs)
        {
            return false;
        }

        var gpuSubscribers = _registry.GetGpuSubscribers();

        // Returns true with a None plan, which stops BuildPlan from trying to load the GPU while
        // it is overloaded.
        if (!gpuSubscribers.Any())
        {
            return true;
        }

        // Only one subscriber moves per pass, so relief is gradual.
        var subscriber = gpuSubscribers.First();
        var movedSubscribers = new List<Subscriber> { subscriber };

        _logger.LogDebug($"В системе обнаружена нехватка ресурсов видеокарты: перенос подписчика ({subscriber.Id}) Gpu -> Cpu. {DescribeLoad()}");

        recommend = new BalancePlan(QuabeTec.DecodingServer.ClientSide.Dxva.BalanceType.GpuToCpu, movedSubscribers);
        return true;
    }

    /// <summary>
    /// Проверить условия, при которых необходимо перенести подписчиков с Cpu на Gpu и 
    /// выбрать всех подходящих по критериям подписчиков.
    /// </summary>
    private bool TryLoadGpu(out BalancePlan recommend)
    {
        recommend = new BalancePlan(QuabeTec.DecodingServer.ClientSide.Dxva.BalanceType.None, new List<Subscriber>());

        // The +1 demands room for at least one more channel; for example, busyCount 4 and max 5
        // passes, while busyCount 5 does not.
        if (_busyCount + 1 > _maxDecodingChannels ||
            _busyMps > _lowerMpsLimit ||
            _delayMs > _gate.LowerDelayMs ||
            _isGpuEngineOverloaded)
        {
            return false;
        }

        // Each candidate is tested alone against the snapshot totals.
        var candidates = _registry.GetCpuSubscribers()
            .Where(subscriber =>
                CanMoveToGpu(_frameSizeProvider, subscriber))
            .ToList();

        if (!candidates.Any())
        {
            return false;
        }

        _logger.LogDebug($"В системе достаточно ресурсов для переноса ({candidates.Count}) подписчиков Cpu -> Gpu. {DescribeLoad()}");

        recommend = new BalancePlan(QuabeTec.DecodingServer.ClientSide.Dxva.BalanceType.CpuToGpu, candidates);
        return true;
    }

    private bool CanMoveToGpu(IFrameSizeProvider frameSizeProvider, Subscriber subscriber)
    {
        var frameSize = frameSizeProvider.GetFrameSize(subscriber.Source.Stream);

        // A frame size that the gate accepts excludes the subscriber from the move.
        if (_gate.Accept(frameSize))
        {
            return false;
        }

        // Assumes 25 fps, so 1920x1080 adds 51.84 MPS.
        var load = new MegapixelLoad(frameSize, 25);

        // For example, busyMps 10 plus 51.84 is 61.84, which stays within a lower limit of 70.
        return _busyCount + 1 <= _maxDecodingChannels &&
               _busyMps + load.LoadMps <= _lowerMpsLimit;
    }

    /// <summary>
    /// Получить информацию о параметрах загруженности системы.
    /// </summary>
    private string DescribeLoad()
    {
        // Prints the snapshot values, so the log shows the figures the decision was based on.
        return $"busyCount={_busyCount}; " +
               $"busyMps={_busyMps}; " +
               $"delayMs={_delayMs}; " +
               $"isGpuEngineOverloaded={_isGpuEngineOverloaded}; " +
               $"maxDecodingChannels={_maxDecodingChannels}; " +
               $"maxDecodeDelayMsWhenGpuDisable={_upperMpsLimit}; " +
               $"maxDecodingMpsWhenGpuEnable={_lowerMpsLimit}; ";
    }
}
