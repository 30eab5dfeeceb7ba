using System;

namespace Gardalor.Util
{
    /// <summary>
    /// Smooths the times of a frame flow of a known rate (RtpClock, the FLV and HLS timestamp makers): a time that
    /// falls within half a frame interval of the next expected one is moved onto it, so network and scheduling
    /// jitter does not show in the timestamps; a larger gap (a pause, a rate change) is taken as it is. The
    /// corrected times never go back.
    /// </summary>
    public class FlowTimeCorrector
    {
        readonly TimeSpan _interval;
        DateTime? _last;

        public FlowTimeCorrector(double framesPerSecond)
        {
            if (framesPerSecond <= 0)
                throw new ArgumentOutOfRangeException("framesPerSecond");
            _interval = TimeSpan.FromTicks((long)(TimeSpan.TicksPerSecond / framesPerSecond));
        }

        public DateTime CorrecTime(DateTime time)
        {
            if (!_last.HasValue)
            {
                _last = time;
                return time;
            }
            var expected = _last.Value + _interval;
            var corrected = Math.Abs((time - expected).Ticks) <= _interval.Ticks / 2 ? expected : time;
            if (corrected < _last.Value)
                corrected = _last.Value;
            _last = corrected;
            return corrected;
        }
    }
}
