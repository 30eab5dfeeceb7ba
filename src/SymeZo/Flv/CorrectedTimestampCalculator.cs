/*
 * Turns frame times into millisecond offsets from the first time returned by FlowTimeCorrector. An
 * offset of zero or less is replaced by the previous offset plus 30 ms, and that previous offset
 * is then added to every later positive offset. The first frame always takes that branch and gets
 * 30. Composition time is the gap between the last two corrected times, or 20 ms for the first
 * frame.
 */
using System;
using Gardalor.Util;

namespace SymeZo.Flv
{
    public class CorrectedTimestampCalculator : TimestampCalculator
    {
        readonly FlowTimeCorrector _timeCorrector;

        DateTime? _firstTimestamp;
        TimeSpan _prevDiff;
        TimeSpan _lapDiff;

        int _lastCompTime;
        DateTime? _lastFrameTime;

        public CorrectedTimestampCalculator(double fps)
        {
            _timeCorrector = new FlowTimeCorrector(fps);
        }

        public override int CalcTimestamp(DateTime frameTimestamp)
        {
            var corrected = _timeCorrector.CorrecTime(frameTimestamp);

            if (!_firstTimestamp.HasValue)
            {
                _firstTimestamp = corrected;
            }

            var diff = corrected - _firstTimestamp.Value;

            // Player don't render frames if timestamp is less than previous one.
            if (diff <= TimeSpan.Zero)
            {
                // Example: previous offset 500, new raw offset 0, so 530 is returned; a later raw
                // offset of 40 then gives 540.
                _lapDiff = _prevDiff;
                diff = _prevDiff.Add(new TimeSpan(0, 0, 0, 0, 30));
            }
            else
            {
                diff += _lapDiff;
            }

            if (!_lastFrameTime.HasValue)
            {
                _lastFrameTime = corrected.AddMilliseconds(-20);
            }

            _lastCompTime = (int)(corrected - _lastFrameTime.Value).TotalMilliseconds;
            _lastFrameTime = corrected;

            _prevDiff = diff;

            return (int)diff.TotalMilliseconds;
        }

        public override int CalcCompositionTime()
        {
            return _lastCompTime;
        }
    }
}
