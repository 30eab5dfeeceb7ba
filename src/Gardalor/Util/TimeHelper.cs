using System;

namespace Gardalor.Util
{
	/// <summary>
	/// Timeouts measured between two moments.
	/// </summary>
	public static partial class TimeHelper
	{
		/// <summary>
		/// True when more than timeoutMs has passed from since to now; with absolute, a since later than now (the
		/// clock was put back) counts by its distance too.
		/// </summary>
		public static bool HasTimeoutOccured(DateTime now, DateTime since, double timeoutMs, bool absolute)
		{
			var elapsedMs = (now - since).TotalMilliseconds;
			return (absolute ? Math.Abs(elapsedMs) : elapsedMs) > timeoutMs;
		}

		/// <summary>
		/// True when more than intervalMs has passed since startTick (an Environment.TickCount value); TickCount
		/// wrapping is taken by unsigned difference.
		/// </summary>
		public static bool IsElapsed(int startTick, double intervalMs)
		{
			return unchecked((uint)(Environment.TickCount - startTick)) > intervalMs;
		}

		/// <summary>
		/// True when more than timeoutMs has passed since startTick (PtzRequestProcessor's limit of its whole wait, so the
		/// stamp is left as it is).
		/// </summary>
		public static bool IsTimeoutElapsed(ref int startTick, int timeoutMs)
		{
			return IsElapsed(startTick, timeoutMs);
		}
	}
}
