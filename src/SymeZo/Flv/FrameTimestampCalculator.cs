/*
 * Returns each frame's millisecond offset from the first frame time seen, plus 10. The gap to the
 * previous frame time is kept as the composition time, taken as 20 ms for the first frame.
 */
using System;

namespace SymeZo.Flv
{
	// http://wiki.multimedia.cx/index.php?title=FLV
	class FrameTimestampCalculator : TimestampCalculator
	{
		DateTime? _firstSoundFrameTime;
		DateTime? _lastFrameTime;
		int _lastCompTime;

        public override int CalcTimestamp(DateTime frameTimestamp)
        {
            if (!_firstSoundFrameTime.HasValue)
            {
                _firstSoundFrameTime = frameTimestamp;
            }

            if (!_lastFrameTime.HasValue)
            {
                _lastFrameTime = frameTimestamp.AddMilliseconds(-20);
            }

            _lastCompTime = (int)(frameTimestamp - _lastFrameTime.Value).TotalMilliseconds;
            _lastFrameTime = frameTimestamp;

            // The first frame gives 10, and a frame 40 ms later gives 50.
            return (int)(frameTimestamp - _firstSoundFrameTime.Value).TotalMilliseconds + 10;
        }


		public override int CalcCompositionTime()
		{
			return _lastCompTime;
		}
	}
}
