using System;

namespace Gardalor.Util
{
	public static partial class TimeHelper
	{
		/// <summary>
		/// For work done at most once an interval (the RTSP session's handle refresh, the RTSP source's channel
		/// check): true when more than intervalMs has passed since lastTick (an Environment.TickCount value), and then
		/// lastTick is moved to now. TickCount wrapping is taken by unsigned difference.
		/// </summary>
		public static bool IsTimeElapsed(ref int lastTick, double intervalMs)
		{
			var now = Environment.TickCount;
			if (unchecked((uint)(now - lastTick)) <= intervalMs)
				return false;
			lastTick = now;
			return true;
		}
	}
}
