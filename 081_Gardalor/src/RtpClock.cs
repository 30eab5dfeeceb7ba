/*
 * Produces RTP timestamps. The start value is random or taken from the caller, and it is advanced
 * by the time between successive packets, scaled by the clock rate.
 */
using System;
using Gardalor.Util;

public class RtpClock
{
    #region Fields

    uint _currentClockValue;
    readonly double _kBitsPerSecond;
    readonly double _jProgClock;

    readonly FlowTimeCorrector _flowTimeCorrector;

    DateTime? _lastPacketTimestamp;

    #endregion

    #region Constructors

    public RtpClock(double kBitsPerSecond, uint? initialTimestamp, double progClock = 90000)
    {
        _jProgClock = progClock;
        _kBitsPerSecond = kBitsPerSecond;
        var random = new Random(Guid.NewGuid().GetHashCode());

        // A given start is moved on by 3600 ticks.
        if(initialTimestamp != null)
            _currentClockValue = initialTimestamp.Value + 3600;
        else _currentClockValue = (uint)random.Next(0, int.MaxValue);

        _flowTimeCorrector = new FlowTimeCorrector(30);
    }

    #endregion

    #region Public methods

    public uint GetTimestamp()
    {
        return _currentClockValue;
    }

    public uint AdvanceTimestamp(DateTime time)
    {
        var fixedTime = _flowTimeCorrector.CorrecTime(time);

        // The first call sets the reference time, so it adds nothing.
        if (!_lastPacketTimestamp.HasValue)
            _lastPacketTimestamp = fixedTime;

        var timeUpdate = fixedTime - _lastPacketTimestamp.Value;
        var seconds = Math.Abs(timeUpdate.TotalSeconds);
        _lastPacketTimestamp = fixedTime;

        // Backward time steps count as forward because of Math.Abs. Example: 0.04 s at 90000 with
        // kBitsPerSecond 1 adds 3600.
        var updatedClock = (uint)(seconds * _jProgClock / _kBitsPerSecond);
        _currentClockValue += updatedClock;

        return _currentClockValue;
    }

    #endregion
}
