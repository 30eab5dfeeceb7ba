/*
 * Picks frames so the processed rate nears a target fps. CountFrame advances a counter, then
 * ShouldProcessFrame keeps every N-th frame, where N is the measured fps divided by the target and
 * truncated, with a minimum of 1.
 */
using System;
using Gardalor.Util;

/// <summary>
/// Пропускает кадры так, чтобы они обрабатывались с частотой, близкой к оптимальной.
/// </summary>
internal class FrameSampler
{
    private readonly int _optimalFps; // optimal fps
    private readonly DateTimeFlowStatistics _statistic;
    private int _frameCounter = -1;

    internal FrameSampler(DateTimeFlowStatistics stat, int optFps)
    {
        _statistic = stat;
        _optimalFps = optFps;
    }

    internal void CountFrame()
    {
        // Wraps to -1 so the increment gives 0 instead of overflowing; the -1 start likewise makes
        // the first counted frame 0, which is processed.
        if (_frameCounter == int.MaxValue) _frameCounter = -1;
        _frameCounter++;
    }

    internal bool ShouldProcessFrame()
    {
        var vIterInterval = 1;
        if (_statistic == null) return (_frameCounter % vIterInterval) == 0;

        var vfps = _statistic.Fps;
        var vRatio = vfps/_optimalFps;
        // Example: 25 fps measured with a target of 10 gives 2.5, which truncates to 2, so every
        // second frame is processed.
        vIterInterval = (int)Math.Truncate(vRatio);

        if (vIterInterval == 0) vIterInterval = 1;

        return (_frameCounter % vIterInterval) == 0;
    }
}
