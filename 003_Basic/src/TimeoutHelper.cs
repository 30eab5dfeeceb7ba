using System;

/// <summary>
/// Методы расширения, предназначенные продолжительности времени
/// </summary>
public static class TimeoutHelper
{
    /// <summary>
    /// Проверяет, закончился ли временной интервал
    /// </summary>
    /// <param name="timeStamp">Временная метка начала прошедший продолжительности времени</param>
    /// <param name="timePeriod">Временной интервал, по прохождении которого, наступает событие таймаута</param>
    /// <returns>Признак окончания временного интервала</returns>
    public static bool IsTimeout(int timeStamp, double timePeriod)
    {
        // Environment.TickCount wraps after about 24.9 days. A negative duration is therefore
        // treated as a timeout, not as time still remaining.
        var tick_count = Environment.TickCount;

        var duration = tick_count - timeStamp;

        var timeOut = duration > timePeriod || duration < 0;

        return timeOut;
    }

    /// <summary>
    /// Проверяет, закончился ли временной интервал, если таймаут наступил, обновляет метку времени начала, чтобы при следующем вызове не наступило событие таймаута
    /// </summary>
    /// <param name="timeStamp">Временная метка начала прошедший продолжительности времени</param>
    /// <param name="timePeriod">Временной интервал, по прохождении которого, наступает событие таймаута</param>
    /// <param name="justPass">Признак, при котором, первое обращение к процедуре это сразу таймаут или нет</param>
    /// <returns>Признак окончания временного интервала</returns>
    public static bool TryExpire(ref int? timeStamp, double timePeriod, bool justPass = false)
    {
        // When timeStamp is null, it is set to now and justPass is returned, so the first call can
        // optionally fire straight away.
        var now = Environment.TickCount;

        if (!timeStamp.HasValue)
        {
            timeStamp = now;
            return justPass;
        }

        var duration = now - timeStamp.Value;

        var timeOut = duration > timePeriod || duration < 0;

        // The start point is reset only on timeout, so the next period is counted from this
        // moment.
        if (timeOut)
            timeStamp = now;

        return timeOut;
    }

    // The 006 drivers' IntervalTimer.HasTimedOut (36 calls; the name is joined to this class in
    // 006_MideDor/src/Gardalor/IntervalTimer.cs): the same arguments and work as TryExpire.
    public static bool HasTimedOut(ref int? timeStamp, double timePeriod, bool justPass = false) => TryExpire(ref timeStamp, timePeriod, justPass);
    /// <summary>Whether more than the period (ms) passed from the start to now; if so the start becomes now (081's
    /// analytics-server camera command waits for the configuration so).</summary>
    public static bool IsTimeoutExpired(DateTime now, ref DateTime start, double timePeriod)
    {
        if ((now - start).TotalMilliseconds <= timePeriod)
            return false;
        start = now;
        return true;
    }

    /// <summary>Whether the period passed since the time stamp (a tick count); if so the stamp becomes now.</summary>
    public static bool ShouldISendDummySound(ref int timeStamp, double timePeriod)
    {
        if (!IsTimeout(timeStamp, timePeriod))
            return false;
        timeStamp = Environment.TickCount;
        return true;
    }
}
