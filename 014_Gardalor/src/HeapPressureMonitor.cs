/*
 * When a file named pingserver.txt exists in the working directory at construction, Tick allocates
 * a new byte array at most once per hour and keeps it in a list, so the memory held grows with
 * each allocation and is never released.
 */
using System;
using System.Collections.Generic;
using Gardalor.Util;

class HeapPressureMonitor
{
    private const double MinMb = 3584d;
    private readonly bool _enabled;
    private readonly List<byte[]> _eatCatchMem;
    private readonly double _megabytesForPing;

    private readonly TimeSpan _pingIntervalFast;
    private DateTime _lastPingTime;
    private readonly TimeSpan _pingInterval = new TimeSpan(1,0,0);
    
    public HeapPressureMonitor()
    {
        _enabled = System.IO.File.Exists("pingserver.txt");
        _megabytesForPing = MinMb;
        _pingIntervalFast = _pingInterval;

        _eatCatchMem = new List<byte[]>();

        _lastPingTime = DateTime.MinValue;
    }

    public void Tick()
    {
        if (!_enabled)
            return;

        var currentTime = DateTime.Now;
        // _lastPingTime starts at DateTime.MinValue, so the first Tick allocates at once.
        if (_lastPingTime + _pingIntervalFast <= currentTime)
        {
            Ping();
            _lastPingTime = currentTime;
        }
    }

    private void Ping()
    {
        byte[] bytes = GetNewBytes();
        _eatCatchMem.Add(bytes);
    }

    private byte[] GetNewBytes()
    {
        var megabytesToEat = _megabytesForPing;

        // 3584 × 1024 gives 3,670,016 bytes per allocation.
        var bytesToEat = (int) Math.Round(megabytesToEat*1024.0);

        return new byte[bytesToEat];
    }
}
