/*
 * Timestamps from Environment.TickCount: milliseconds since construction, ignoring the frame time
 * passed in. Composition time is the tick gap since the previous call, or since construction on
 * the first call.
 */
using System;

namespace SymeZo.Flv
{
    class TickCountTimestampCalculator : TimestampCalculator
    {
        int _lastFrameTime = Environment.TickCount;
        readonly int _initialTickcount = Environment.TickCount;
        int _lastCompTime;
 
        public override int CalcTimestamp(DateTime frameTimestamp)
        {
            var curT = Environment.TickCount;

            _lastCompTime = curT - _lastFrameTime;
            _lastFrameTime = curT;

            return curT - _initialTickcount;
        }

        public override int CalcCompositionTime()
        {
            return _lastCompTime;
        }
    }
}
