using System;
using Gardalor.Util;

/// <summary>
/// Генератор меток времени с заданной частотой
/// Метки времени плавно увеличиваются с каждым вызовом <see cref="NextTimestamp"/> в зависимости от затраченного на вычисления времени
/// </summary>
public class RtpClock
{
    private DateTime? _lastTime;
    private uint _timestamp;
    private readonly double _frequency;
    private readonly FlowTimeCorrector _flowTimeCorrector;

    public RtpClock(double frequency = 90000.0)
    {
        _frequency = frequency;

        var rnd = new Random(Guid.NewGuid().GetHashCode());

        _timestamp = (uint)rnd.Next(0, int.MaxValue);

        _flowTimeCorrector = new FlowTimeCorrector(30.0);
    }

    public uint NextTimestamp()
    {
        DateTime now = _flowTimeCorrector.CorrecTime(DateTime.UtcNow);
        double deltaTimeInSeconds;

        // The first call measures zero elapsed time, so it returns the random starting value.
        if (!_lastTime.HasValue)
            _lastTime = now;
        deltaTimeInSeconds = (now - _lastTime.Value).TotalSeconds;
        _lastTime = now;

        // The uint sum wraps past 4294967295. At 90000 Hz, a step of 1/30 s adds 3000.
        _timestamp += (uint)(deltaTimeInSeconds * _frequency);

        return _timestamp;
    }
}
