/*
 * Timestamps from a frame counter at the mean frame rate, starting at 0 and ignoring frame times;
 * composition time is one interval.
 */
using System;
using SymeZo.Flv;

namespace SymeZo.Flv.Timestamps
{
    internal class FlvTimestampCalculator : TimestampCalculator
    {
        double _meanFps;
        private double _interval;
        ulong _frameCount = 0;
        public FlvTimestampCalculator(double meanFps)
        {
            _meanFps = meanFps;
            _interval = 1000d / _meanFps;
        }

        public override int CalcTimestamp(DateTime frameTimestamp)
        {
            // At 25 fps the interval is 40 ms, giving 0, 40, 80. Convert.ToInt32 rounds, so 30 fps
            // gives 0, 33, 67.
            var timestamp = Convert.ToInt32(_interval*_frameCount);
            _frameCount++;
            return timestamp;
        }

        public override int CalcCompositionTime()
        {
            return Convert.ToInt32(_interval);
        }
    }
}
