/*
 * Produces frame timestamps from a frame counter and a fixed interval, ignoring the frame time it
 * is given; composition time is the gap from the last returned timestamp to the next one.
 */
using System;
 
namespace SymeZo.Flv
{
    class ConstDiffTimestampCalculator : TimestampCalculator
    {
        readonly double _frameInterval;
        int _prevTimestamp;
        int _frameCnt = 1;

        public ConstDiffTimestampCalculator(double frameInterval)
        {
            _frameInterval = frameInterval;
        }

        public override int CalcTimestamp(DateTime frameTimestamp)
        {
            var badValue = GetTimestamp();

            _prevTimestamp = badValue;
            _frameCnt++;

            return badValue;
        }

        int GetTimestamp()
        {
            // With an interval of 40 the calls return 40, 80, 120, because the count starts at 1;
            // the product is truncated toward zero.
            return (int) (_frameCnt * _frameInterval);
        }

        public override int CalcCompositionTime()
        {
            return GetTimestamp()- _prevTimestamp;
        }
    }
}
