using System;

class ArchiveTimer : IPathRegistry
{
    public static int DefaultThreshold;

    private int _lastTick;

    private readonly int _delayTime;

    private const int _defaultChasm = 1500;

    /// <summary>
    /// When a nonzero DefaultThreshold is set, it replaces only the default 1500 ms. An explicitly
    /// passed value is kept even if it equals 1500.
    /// </summary>
    public ArchiveTimer(int chasm = _defaultChasm)
    {
        if (DefaultThreshold == 0)
        {
            _delayTime = chasm;
        }
        else
        {
            _delayTime = chasm == _defaultChasm ? DefaultThreshold : chasm;
        }
    }

    public void RegisterPath(string locationName = "")
    {
        _lastTick = Environment.TickCount;
    }

    /// <summary>
    /// Logs only when elapsed time since RegisterPath exceeds the threshold. TickCount subtraction
    /// stays correct across its wraparound for intervals under about 24.8 days.
    /// </summary>
    public void UnregisterPath(string locationName)
    {
        var delay = Environment.TickCount - _lastTick;
        if (delay > _delayTime)
        {
            LoggerFactory.GetLogger("DelayArchive").LogDebug($"{locationName} {delay} ms.");
        }
    }
}
